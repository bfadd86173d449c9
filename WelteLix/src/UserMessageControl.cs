/*
 * Shows user messages from the shared UserMessageManager one at a time, with back and next buttons
 * to page through them. Load and every UserMessageAddedOrRemoved event call ReloadMessages, which
 * replaces the whole list, resets to the first message and calls ShowMessage. ShowMessage clamps
 * the shared index, fills the labels and sets which links and buttons show, and picks the panel
 * colour and icon from the message priority. Deleting a message only asks the manager to delete
 * it; the view changes only if the manager then raises the event. The custom link opens a dialog
 * or help topic chosen by the message type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ElvaTor;
using CyveNix;
using static CyveNix.UserSettings;
using System.Globalization;
using System.Reflection;

namespace WelteLix
{
    public partial class UserMessageControl : BaseConsoleControl
    {
        /// <summary>
        /// Snapshot taken from the manager on each reload; it is replaced, never edited in place.
        /// </summary>
        private List<UserMessage> _messages;
        /// <summary>
        /// Zero-based position in _messages; reset to 0 on reload, and the next and back handlers
        /// may push it out of range before ShowMessage clamps it.
        /// </summary>
        private int _currentMessageIndex;
        /// <summary>
        /// Passed to the backup index export and import dialogs; it stays null until
        /// SetZalmeliaControl is called.
        /// </summary>
        private IZalmeliaControl _zalmeliaControl;

        public UserMessageControl()
        {
            InitializeComponent();
            // Replaces the designer's title font with the bold font from user settings.
            labelTitle.Font = UserSettings.Settings.FontNormalBold;
            if (!DesignMode)
            {
                // The subscription is skipped when DesignMode is true, so the designer never
                // touches the live message manager.
                UserSettings.Settings.UserMessageManager.UserMessageAddedOrRemoved += new UserMessageAddedOrRemovedEventHandler(UserMessageManager_UserMessageAddedOrRemoved);
            }
        }

        public void SetZalmeliaControl(IZalmeliaControl zalmeliaControl)
        {
            _zalmeliaControl = zalmeliaControl;
        }

        private void ReloadMessages()
        {
            // In design mode _messages stays null; every path that uses it goes through here or
            // the event handlers first.
            if (!DesignMode)
            {
                // Fields are set on the calling thread, and ShowMessage marshals only the label
                // updates to the UI thread.
                _messages = UserSettings.Settings.UserMessageManager.GetMessageList();
                _currentMessageIndex = 0;
                ShowMessage();
            }
        }

        private void ShowMessage()
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the call on the UI thread and returns at once, so the event
                // raiser is not blocked.
                BeginInvoke(new MethodInvoker(ShowMessage));
                return;
            }
            // With no message the designer's "No messages" stays.
            if (_messages.Count == 0)
                return;
            // Clamping makes the next and back handlers safe at the ends: going back from index 0
            // gives -1, which becomes 0 again.
            if (_currentMessageIndex < 0)
            {
                _currentMessageIndex = 0;
            }
            if (_currentMessageIndex >= _messages.Count)
            {
                _currentMessageIndex = _messages.Count - 1;
            }
            labelTitle.Text = _messages[_currentMessageIndex].Title;
            labelMessage.Text = _messages[_currentMessageIndex].Message;
            // Shows a one-based position, so index 2 of 5 messages is formatted with 3 and 5.
            labelPage.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.UserMessageControl_MessagePos, _currentMessageIndex + 1, _messages.Count);
            DateTime date = _messages[_currentMessageIndex].Created;
            // Compares the calendar day only, so a message created earlier today uses the "today"
            // format and one from yesterday uses the short "g" date-time.
            if (date.Year == DateTime.Now.Year && date.Month == DateTime.Now.Month && date.Day == DateTime.Now.Day)
            {
                labelCreated.Text = string.Format(CultureInfo.CurrentCulture,Properties.Resources.UserMessageControl_DateToday, date);
            }
            else
            {
                labelCreated.Text = date.ToString("g", CultureInfo.CurrentCulture);
            }

            if (_messages[_currentMessageIndex].CanBeDeleted)
            {
                linkDeleteMessage.Enabled = true;
            }
            else
            {
                linkDeleteMessage.Enabled = false;
            }
            if (_messages[_currentMessageIndex].HasFileLink)
            {
                linkCustom.Visible = true;
                linkCustom.Enabled = true;
                linkCustom.Text = _messages[_currentMessageIndex].FileLinkText;
                labelLinkSep1.Visible = true;
            }
            else
            {
                linkCustom.Visible = false;
                labelLinkSep1.Visible = false;
            }
            // With a single message neither arrow shows, whatever the index.
            if (_messages.Count == 1)
            {
                consoleButtonBack.Visible = false;
                consoleButtonBack.Enabled = false;
                consoleButtonNext.Visible = false;
                consoleButtonNext.Enabled = false;
                // A lone message of type Initialize is shown as position 0 of 0 with no creation
                // date.
                if (_messages[0].Type == UserMessageType.Initialize)
                {
                    labelPage.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.UserMessageControl_MessagePos, 0, 0);
                    labelCreated.Text = string.Empty;
                }
            }
            else
            {
                // The back arrow is hidden on the first message and the next arrow on the last, so
                // paging never leaves the list.
                if (_currentMessageIndex == 0)
                {
                    consoleButtonBack.Visible = false;
                    consoleButtonBack.Enabled = false;
                }
                else
                {
                    consoleButtonBack.Visible = true;
                    consoleButtonBack.Enabled = true;
                }
                if (_currentMessageIndex == _messages.Count - 1)
                {
                    consoleButtonNext.Visible = false;
                    consoleButtonNext.Enabled = false;
                }
                else
                {
                    consoleButtonNext.Visible = true;
                    consoleButtonNext.Enabled = true;
                }
            }
            // High priority gives the red panel and error icon, Medium the yellow panel and
            // warning icon, and any other value the plain panel and information icon.
            switch (_messages[_currentMessageIndex].Priority)
            {
                case UserMessagePriority.High:
                    PanelBackground = WelteLix.Properties.Resources._3_panel_red;
                    pictureBoxStatusIcon.Image = WelteLix.Properties.Resources.error;
                    break;
                case UserMessagePriority.Medium:
                    PanelBackground = WelteLix.Properties.Resources._3_panel_yellow;
                    pictureBoxStatusIcon.Image = WelteLix.Properties.Resources.warning;
                    break;
                default:
                    PanelBackground = WelteLix.Properties.Resources._3_panel;
                    pictureBoxStatusIcon.Image = WelteLix.Properties.Resources.information;
                    break;
            }
            InvalidateParentRect();
        }

        private void UserMessageControl_Load(object sender, EventArgs e)
        {
            ReloadMessages();
        }

        private void UserMessageManager_UserMessageAddedOrRemoved(object sender, EventArgs e)
        {
            ReloadMessages();
        }

        private void linkDeleteMessage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Only the manager is asked to delete; _messages and the labels refresh through
            // UserMessageManager_UserMessageAddedOrRemoved if the manager raises it.
            UserSettings.Settings.UserMessageManager.DeleteMessage(_messages[_currentMessageIndex].Id);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void linkCustom_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Message types not listed here do nothing when the link is clicked.
                switch (_messages[_currentMessageIndex].Type)
                {
                    case UserMessageType.BackupIndexExport:
                        using (BackupIndexExportDialog dialog = new BackupIndexExportDialog(_zalmeliaControl))
                        {
                            dialog.ShowDialog(this);
                        }
                        break;
                    case UserMessageType.BackupIndexImport:
                        using (BackupIndexDialog dialog = new BackupIndexDialog(_zalmeliaControl))
                        {
                            // OK saves every settings item; any other result calls Reload with
                            // PersistItems.Everything instead.
                            if (dialog.ShowDialog(this) == DialogResult.OK)
                            {
                                UserSettings.Settings.Save(PersistItems.Everything);
                            }
                            else
                            {
                                UserSettings.Settings.Reload(PersistItems.Everything);
                            }
                        }
                        break;
                    case UserMessageType.DownloadBackupIndex:
                        using (RemoteIndexRepairDialog dialog = new RemoteIndexRepairDialog(_messages[_currentMessageIndex].PartnerId))
                        {
                            dialog.ShowDialog(this);
                        }
                        break;
                    case UserMessageType.BackupLog:
                        using (ViewLogDialog dialog = new ViewLogDialog(ViewLogDialogType.BackupLog))
                        {
                            dialog.ShowDialog(this);
                        }
                        break;
                    case UserMessageType.RestoreLog:
                        using (ViewLogDialog dialog = new ViewLogDialog(ViewLogDialogType.RestoreLog))
                        {
                            dialog.ShowDialog(this);
                        }
                        break;
                    case UserMessageType.RemoteBackupLog:
                        using (ViewLogDialog dialog = new ViewLogDialog(ViewLogDialogType.RemoteBackupLog, _messages[_currentMessageIndex].PartnerId))
                        {
                            dialog.ShowDialog(this);
                        }
                        break;
                    case UserMessageType.VerifyLog:
                        using (ViewLogDialog dialog = new ViewLogDialog(ViewLogDialogType.VerifyLog))
                        {
                            dialog.ShowDialog(this);
                        }
                        break;
                    case UserMessageType.PurgeLog:
                        using (ViewLogDialog dialog = new ViewLogDialog(ViewLogDialogType.PurgeLog))
                        {
                            dialog.ShowDialog(this);
                        }
                        break;
                    case UserMessageType.ServerInfo:
                    case UserMessageType.ReleaseNotes:
                        HelpTopic topic;
                        try
                        {
                            // The message's FilePath holds a HelpTopic name, matched ignoring
                            // case; Enum.Parse throws for a null, empty or unknown name, which
                            // falls back to HelpTopic.Unknown.
                            topic = (HelpTopic)Enum.Parse(typeof(HelpTopic), _messages[_currentMessageIndex].FilePath, true);
                        }
                        catch
                        {
                            topic = HelpTopic.Unknown;
                        }
                        HelpLauncher.ShowTopic(topic);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening a dialog or help topic is logged as a warning and goes
                // no further than this handler.
                DiagHelper.LogException(DiagSeverity.Warning, "linkCustom_LinkClicked failed", ex);
            }
        }

        private void consoleButtonNext_Click(object sender, EventArgs e)
        {
            // Moves the index without a range check; ShowMessage clamps it.
            _currentMessageIndex++;
            ShowMessage();
        }

        private void consoleButtonBack_Click(object sender, EventArgs e)
        {
            _currentMessageIndex--;
            ShowMessage();
        }
    }
}

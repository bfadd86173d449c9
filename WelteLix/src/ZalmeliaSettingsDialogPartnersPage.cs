/*
 * Runs a settings page where the user turns remote and squatter backup on or off, sets two other
 * comms options, and manages backup partners shown in a list with each partner's online status.
 * The first activation loads the saved flags into the checkboxes, builds the list columns and
 * status icons, and subscribes to partner updates. Closing unsubscribes and writes the checkboxes
 * back only when the dialog result is OK. UpdateButtonStates is the central step: checkbox
 * changes, selection changes, partner-update events, the add, edit and connect dialogs, and the
 * refresh worker all call it to recompute which controls are enabled, rebuild the list and set the
 * current-partner label. The Refresh button runs periodic tasks on a thread-pool thread, then hops
 * back to the UI thread to re-enable itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

namespace WelteLix
{
    public class ZalmeliaSettingsDialogPartnersPage : ZalmeliaSettingsBasePage
    {
        #region Private Members
        /// <summary>
        /// Column widths in pixels, passed to Columns.Add when the list columns are created on
        /// first activation.
        /// </summary>
        private const int ColumnNameSize = 160;
        private const int ColumnStatusSize = 200;

        /// <summary>
        /// Stays true until the first SettingsPageActivated call. It gates the one-time setup, and
        /// SettingsClosing also checks it, so a page that was never shown cannot overwrite the
        /// settings with unloaded checkbox values.
        /// </summary>
        private bool _firstActivated = true;
        /// <summary>
        /// Limits the not-connected prompt to once per page instance. It is set after the prompt
        /// whether the user answered Yes or No.
        /// </summary>
        private bool _skypeWarningShown;
        /// <summary>
        /// Maps a contact handle to that contact's online status. It is rebuilt from scratch on
        /// each PopulateListView call and used to pick each row's icon.
        /// </summary>
        private Dictionary<string, SKYPE4COMLib.TOnlineStatus> _statusDictionary;
        /// <summary>
        /// Kept only to hand to SkypeAddContactDialog when the Add button is clicked.
        /// </summary>
        private IZalmeliaControl _zalmeliaControl;

        /// <summary>
        /// The <see cref="IContainer"/> for the page's components.
        /// </summary>
        private IContainer components;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new ZalmeliaSettingsDialogPartnersPage object.
        /// </summary>
        public ZalmeliaSettingsDialogPartnersPage(IZalmeliaControl zalmeliaControl)
        {
            // This must run before the font assignments below, because it creates the labels they
            // use.
            InitializeComponent();

            _zalmeliaControl = zalmeliaControl;

            // Fonts
            labelTitle.Font = CyveNix.UserSettings.Settings.FontWizardHeadline;
            labelRemoteSettings.Font = CyveNix.UserSettings.Settings.FontNormalBold;
            labelPartners.Font = CyveNix.UserSettings.Settings.FontNormalBold;

            _statusDictionary = new Dictionary<string, SKYPE4COMLib.TOnlineStatus>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Called when the partners page is activated.
        /// </summary>
        /// <param name="settingsFromCA">A flag indicating whether the settigns are being set
        /// via a CA or for normal display/saving.</param>
        public override void SettingsPageActivated(bool settingsFromCA)
        {
            // Columns, icons and the event subscription are added only once, so repeated
            // activations do not duplicate them; later activations only refresh the state.
            if (_firstActivated)
            {
                _firstActivated = false;

                //
                // Set the checkboxes.
                //
                checkBoxRemoteEnabled.Checked = CyveNix.UserSettings.Settings.RemoteBackupEnabled;
                checkBoxSquatterEnabled.Checked = CyveNix.UserSettings.Settings.SquatterBackupEnabled;
                checkBoxWaitForIdle.Checked = CyveNix.UserSettings.Settings.CommsWaitsForIdle;
                checkBoxPreventSleep.Checked = CyveNix.UserSettings.Settings.PreventSleep;

                // The columns are added here rather than in the designer, so the first-activation
                // guard is what stops a second set of columns from appearing.
                listView.Columns.Add(Properties.Resources.PartnersPage_ColumnNameName, ColumnNameSize);
                listView.Columns.Add(Properties.Resources.PartnersPage_ColumnNameStatus, ColumnStatusSize);

                // Restore location (only works if this form is a ZalmeliaBaseForm)
                ZalmeliaBaseForm parentForm = this.Parent as ZalmeliaBaseForm;
                if (parentForm != null)
                {
                    parentForm.LoadListViewPosition(listView);
                }

                // Add the status icons to the imagelist
                smallImageList.Images.Add(SKYPE4COMLib.TOnlineStatus.olsAway.ToString(), Properties.Resources.StatusAway_16x16);
                smallImageList.Images.Add(SKYPE4COMLib.TOnlineStatus.olsDoNotDisturb.ToString(), Properties.Resources.StatusDoNotDisturb_16x16);
                smallImageList.Images.Add(SKYPE4COMLib.TOnlineStatus.olsNotAvailable.ToString(), Properties.Resources.StatusNotAvailable_16x16);
                smallImageList.Images.Add(SKYPE4COMLib.TOnlineStatus.olsOffline.ToString(), Properties.Resources.StatusOffline_16x16);
                smallImageList.Images.Add(SKYPE4COMLib.TOnlineStatus.olsOnline.ToString(), Properties.Resources.StatusOnline_16x16);
                smallImageList.Images.Add(SKYPE4COMLib.TOnlineStatus.olsSkypeMe.ToString(), Properties.Resources.StatusSkypeMe_16x16);
                smallImageList.Images.Add(SKYPE4COMLib.TOnlineStatus.olsUnknown.ToString(), Properties.Resources.StatusPending_16x16);

                // Set up the current partner error icon
                errorProviderCurrentPartner.SetIconAlignment(labelCurrentPartner, System.Windows.Forms.ErrorIconAlignment.MiddleRight);
                errorProviderCurrentPartner.SetIconPadding(labelCurrentPartner, 3);

                // This subscription is made once; SettingsClosing removes it.
                CyveNix.UserSettings.Settings.BackupPartnerManager.PartnerUpdates += BackupPartnerManager_PartnerUpdates;
            }

            // Every activation rebuilds the list and controls. EnableRefresh then re-enables the
            // Refresh button and, when the page is visible, updates the states a second time.
            UpdateButtonStates(true);
            EnableRefresh();
        }

        /// <summary>
        /// Called when the settings dialog is closing.
        /// </summary>
        /// <param name="dialogResult">The <see cref="DialogResult"/> for the dialog.</param>
        public override void SettingsClosing(DialogResult dialogResult)
        {
            // Removed for every dialog result, so the partner manager stops calling into this page
            // once the dialog is closing.
            CyveNix.UserSettings.Settings.BackupPartnerManager.PartnerUpdates -= BackupPartnerManager_PartnerUpdates;

            // Only save if we want to save and if the page has actually been populated.
            if (dialogResult == DialogResult.OK && _firstActivated == false)
            {
                //
                // Save the checkbox values.
                //
                CyveNix.UserSettings.Settings.RemoteBackupEnabled = checkBoxRemoteEnabled.Checked;
                CyveNix.UserSettings.Settings.SquatterBackupEnabled = checkBoxSquatterEnabled.Checked;
                CyveNix.UserSettings.Settings.CommsWaitsForIdle = checkBoxWaitForIdle.Checked;
                CyveNix.UserSettings.Settings.PreventSleep = checkBoxPreventSleep.Checked;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Prompts only when all three hold: no earlier prompt, no API attachment, and at least one
        /// backup checkbox ticked. It runs at the end of every UpdateButtonStates call, so ticking
        /// a backup box while disconnected brings up the prompt.
        /// </summary>
        private void CheckSkypeWarning()
        {
            if (!_skypeWarningShown && !CyveNix.UserSettings.Settings.IsSkypeAPIAttached())
            {
                if (checkBoxRemoteEnabled.Checked || checkBoxSquatterEnabled.Checked)
                {
                    if (ZalmeliaMessageBox.Show(this, Properties.Resources.PartnersPage_NoSkypeMBTitle, Properties.Resources.PartnersPage_NoSkypeMBMessage,
                        ZalmeliaMessageBoxButtons.YesNo, ZalmeliaMessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        DoConnectToSkype();
                    }
                    _skypeWarningShown = true;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void UpdateStatusDictionary()
        {
            // Cleared first so entries from an earlier build cannot survive into this one.
            _statusDictionary.Clear();

            try
            {
                if (CyveNix.UserSettings.Settings.IsSkypeAPIAttached())
                {
                    // Skips SkypeOut contacts and the echo handle named in the application
                    // settings. The handle comparison ignores case.
                    foreach (SKYPE4COMLib.User u in CyveNix.UserSettings.Settings.Skype.Friends)
                    {
                        if (!u.IsSkypeOutContact
                            && (string.Compare(u.Handle, WelteLix.Properties.Settings.Default.SkypeEchoHandle,
                                StringComparison.InvariantCultureIgnoreCase) != 0))
                        {
                            // Dictionary.Add throws on a duplicate handle. The catch then empties
                            // the dictionary, so every row falls back to the unknown icon.
                            _statusDictionary.Add(u.Handle, u.OnlineStatus);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Cleared again so a partly filled map is never used after a failure; callers see
                // an empty map instead.
                _statusDictionary.Clear();
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "UpdateStatusDictionary failed", exc);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        private void PopulateListView()
        {
            // Clear the view.
            listView.Items.Clear();
            // BeginUpdate and EndUpdate stop the list from repainting while rows are added one at
            // a time.
            listView.BeginUpdate();

            // First we need to build a dictionary of friends vs status.
            UpdateStatusDictionary();

            // When not attached the list is left empty, because partners are looked up by the
            // current user's handle.
            if (CyveNix.UserSettings.Settings.IsSkypeAPIAttached())
            {
                // Now get the partners.
                List<CyveNix.BackupPartner> partners =
                    CyveNix.UserSettings.Settings.BackupPartnerManager.GetPartners(
                        CyveNix.LocalCommsType.Skype,
                        CyveNix.UserSettings.Settings.Skype.CurrentUser.Handle);

                foreach (CyveNix.BackupPartner partner in partners)
                {
                    ListViewItem item = new ListViewItem(partner.DisplayName);
                    item.SubItems.Add(partner.RelationshipDisplayString());
                    // A partner with no entry here gets the olsUnknown key, which maps to the
                    // pending icon. This covers a handle that is not a friend, one that was
                    // filtered out above, or an empty map after an error.
                    if (_statusDictionary.ContainsKey(partner.Handle))
                    {
                        item.ImageKey = _statusDictionary[partner.Handle].ToString();
                    }
                    else
                    {
                        item.ImageKey = SKYPE4COMLib.TOnlineStatus.olsUnknown.ToString();
                    }
                    // The partner object is stored in Tag so EditPartner can cast it back from the
                    // selected row.
                    item.Tag = partner;
                    listView.Items.Add(item);
                }
            }

            listView.EndUpdate();
        }

        /// <summary>
        /// Pass includeListView as false when only the selection changed; rebuilding the list there
        /// would clear the very selection being handled.
        /// </summary>
        private void UpdateButtonStates(bool includeListView)
        {
            // Deal with visibility of the Connect to Skype link.
            if (CyveNix.UserSettings.Settings.IsSkypeAPIAttached())
            {
                linkLabelConnectToSkype.Visible = false;
            }
            else
            {
                linkLabelConnectToSkype.Visible = true;
            }

            // Deal with the buttons.
            if (checkBoxRemoteEnabled.Checked || checkBoxSquatterEnabled.Checked)
            {
                listView.Enabled = true;
                labelCurrentPartner.Enabled = true;

                // If one partner is selected, enable the Edit button
                if (listView.SelectedItems.Count == 1)
                {
                    buttonEdit.Enabled = true;
                }
                else
                {
                    buttonEdit.Enabled = false;
                }

                // If we are connected to Skype, enable the Add button
                if (CyveNix.UserSettings.Settings.IsSkypeAPIAttached())
                {
                    buttonAdd.Enabled = true;
                }
                else
                {
                    buttonAdd.Enabled = false;
                }
            }
            else
            {
                listView.Enabled = false;
                buttonAdd.Enabled = false;
                buttonEdit.Enabled = false;
                labelCurrentPartner.Enabled = false;
            }

            // This second block sets the list contents and the current-partner label under the
            // same two-checkbox condition as the block above.
            if (checkBoxRemoteEnabled.Checked || checkBoxSquatterEnabled.Checked)
            {
                //
                // Populate the lists.
                //
                if (includeListView)
                {
                    PopulateListView();
                }

                //
                // Set the active partner label.
                //
                if (CyveNix.UserSettings.Settings.IsSkypeAPIAttached())
                {
                    // With no active partner, the label reads the "none" text and the error
                    // provider shows its icon beside the label.
                    if (CyveNix.UserSettings.Settings.BackupPartnerManager.GetActivePartners(CyveNix.LocalCommsType.Skype,
                        CyveNix.UserSettings.Settings.Skype.CurrentUser.Handle).Count == 0)
                    {
                        labelCurrentPartner.Text = String.Format(System.Globalization.CultureInfo.CurrentCulture,
                            Properties.Resources.PartnersPage_CurrentPartner, Properties.Resources.PartnersPage_CurrentPartnerNone);
                        errorProviderCurrentPartner.SetError(labelCurrentPartner, Properties.Resources.PartnersPage_CurrentPartnerError);
                    }
                    else
                    {
                        // Don't show the current partner for Pro users as they don't get site-to-site backups.
                        if (CyveNix.UserSettings.Settings.IsPro)
                        {
                            labelCurrentPartner.Text = string.Empty;
                        }
                        else
                        {
                            // When there are several active partners, only the first one, at index
                            // 0, is named in the label.
                            labelCurrentPartner.Text = String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                Properties.Resources.PartnersPage_CurrentPartner, CyveNix.UserSettings.Settings.BackupPartnerManager.GetActivePartners(CyveNix.LocalCommsType.Skype,
                                CyveNix.UserSettings.Settings.Skype.CurrentUser.Handle)[0].DisplayName);
                        }
                        errorProviderCurrentPartner.SetError(labelCurrentPartner, string.Empty);
                    }

                }
                else
                {
                    labelCurrentPartner.Text = string.Empty;
                    errorProviderCurrentPartner.SetError(labelCurrentPartner, string.Empty);
                }
            }
            else
            {
                // When backup is off, rows are cleared only if the caller asked for a list update,
                // and the label shows the comms-disabled text with no error icon.
                if (includeListView)
                {
                    listView.Items.Clear();
                }
                labelCurrentPartner.Text = String.Format(System.Globalization.CultureInfo.CurrentCulture,
                        Properties.Resources.PartnersPage_CurrentPartner, Properties.Resources.PartnersPage_CurrentPartnerCommsDisabled);
                errorProviderCurrentPartner.SetError(labelCurrentPartner, string.Empty);
            }

            CheckSkypeWarning();
        }

        /// <summary>
        /// Does nothing unless exactly one row is selected. After an OK edit, it rebuilds the list
        /// and then persists the partner list.
        /// </summary>
        private void EditPartner()
        {
            if (listView.SelectedItems.Count == 1)
            {
                CyveNix.BackupPartner partner = (CyveNix.BackupPartner)listView.SelectedItems[0].Tag;

                using (SkypeEditContactDialog editContact = new SkypeEditContactDialog(partner))
                {
                    if (editContact.ShowDialog(this) == DialogResult.OK)
                    {
                        UpdateButtonStates(true);
                        CyveNix.UserSettings.Settings.Save(CyveNix.PersistItems.BackupPartners);
                    }
                }
            }
        }

        /// <summary>
        /// Updates are ignored while the page is hidden. When raised off the UI thread, BeginInvoke
        /// queues the refresh without blocking the caller.
        /// </summary>
        private void BackupPartnerManager_PartnerUpdates(object sender, EventArgs e)
        {
            if (Visible)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new MethodInvoker(CanBeInvokedUpdateButtonStates));
                }
                else
                {
                    CanBeInvokedUpdateButtonStates();
                }
            }
        }

        /// <summary>
        /// The queued call can run after the page has been disposed, so it checks IsDisposed before
        /// touching any control.
        /// </summary>
        private void CanBeInvokedUpdateButtonStates()
        {
            if (IsDisposed)
            {
                return;
            }

            UpdateButtonStates(true);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void DoConnectToSkype()
        {
            // When already attached, the dialog is skipped but the states are still refreshed
            // below.
            if (!CyveNix.UserSettings.Settings.IsSkypeAPIAttached())
            {
                try
                {
                    using (SkypeConnectDialog skypeConnectDialog = new SkypeConnectDialog(CyveNix.UserSettings.Settings.Skype))
                    {
                        skypeConnectDialog.ShowDialog(this.Parent);
                    }
                }
                catch (Exception e)
                {
                    // Any failure while creating or showing the connect dialog is logged and then
                    // reported in an error dialog owned by the parent.
                    ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "Failed to create SkypeConnectDialog (PartnersPage)", e);

                    using (ZalmeliaErrorDialog errorDialog = new ZalmeliaErrorDialog(CyveNix.ZalmeliaErrorNumber.FailedToConnectToSkype, e))
                    {
                        errorDialog.ShowDialog(this.Parent);
                    }
                }
            }

            UpdateButtonStates(true);
        }
        #endregion

        #region Event Handlers
        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtonStates(false);
        }

        private void listView_DoubleClick(object sender, EventArgs e)
        {
            EditPartner();
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            bool goAhead = true;
            // With no API attached the click does nothing; UpdateButtonStates keeps Add disabled
            // in that state anyway.
            if (CyveNix.UserSettings.Settings.IsSkypeAPIAttached())
            {
                //
                // Warn the user if adding the partner will remove an existing partner.
                //
                if (!CyveNix.UserSettings.Settings.IsPro && CyveNix.UserSettings.Settings.BackupPartnerManager.GetActivePartners(CyveNix.LocalCommsType.Skype,
                    CyveNix.UserSettings.Settings.Skype.CurrentUser.Handle).Count > 0)
                {
                    if (ZalmeliaMessageBox.Show(Parent, Properties.Resources.SettingsPage_AddWarningMBTitle,
                        Properties.Resources.SettingsPage_AddWarningMBMessage, ZalmeliaMessageBoxButtons.YesNo,
                        ZalmeliaMessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        goAhead = false;
                    }
                }

                if (goAhead)
                {
                    using (SkypeAddContactDialog addContact = new SkypeAddContactDialog(_zalmeliaControl))
                    {
                        if (addContact.ShowDialog(this) == DialogResult.OK)
                        {
                            // The list is rebuilt before saving, so the page reflects the new
                            // contact even if the save fails.
                            UpdateButtonStates(true);
                            CyveNix.UserSettings.Settings.Save(CyveNix.PersistItems.BackupPartners);
                        }
                    }
                }
            }
        }

        private void buttonEdit_Click(object sender, EventArgs e)
        {
            EditPartner();
        }

        private void checkBoxRemoteEnabled_CheckedChanged(object sender, EventArgs e)
        {
            UpdateButtonStates(true);
        }

        private void checkBoxSquatterEnabled_CheckedChanged(object sender, EventArgs e)
        {
            UpdateButtonStates(true);
        }

        private void linkLabelConnectToSkype_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DoConnectToSkype();
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // Refresh is disabled until RefreshThread finishes. The re-enable call sits in a
            // finally block, so it runs even when the periodic tasks throw.
            System.Threading.ThreadPool.QueueUserWorkItem(
                new System.Threading.WaitCallback(RefreshThread));
            buttonRefresh.Enabled = false;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RefreshThread(object unused)
        {
            try
            {
                ElvaTor.DiagHelper.LogThreadStart(System.Threading.Thread.CurrentThread);
                ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Info, "PartnersPage RefreshThread running on ThreadPool thread");

                // Force update
                CyveNix.CwsHelper.RunPeriodicTasks(true);
            }
            catch (Exception e1)
            {
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "PartnersPage RefreshThread Failed", e1);
            }
            finally
            {
                EnableRefresh();
                ElvaTor.DiagHelper.LogThreadEnd(System.Threading.Thread.CurrentThread);
            }
        }

        /// <summary>
        /// When called from the worker, InvokeRequired is true, so the method re-posts itself to
        /// the UI thread and does the work there. If the page is hidden, nothing happens and the
        /// button stays disabled until the next activation calls this method again.
        /// </summary>
        private void EnableRefresh()
        {
            if (Visible)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new MethodInvoker(EnableRefresh));
                }
                else
                {
                    if (IsDisposed)
                    {
                        return;
                    }
                    if (!buttonRefresh.Enabled)
                    {
                        buttonRefresh.Enabled = true;
                    }

                    UpdateButtonStates(true);
                }
            }
        }
        #endregion

        #region Clean-up code
        /// <summary>
        /// The container holds the tooltip, image list and error provider created with it in
        /// InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmeliaSettingsDialogPartnersPage));
            this.labelTitle = new System.Windows.Forms.Label();
            this.toolTipPartnersPage = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxRemoteEnabled = new System.Windows.Forms.CheckBox();
            this.checkBoxSquatterEnabled = new System.Windows.Forms.CheckBox();
            this.checkBoxWaitForIdle = new System.Windows.Forms.CheckBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonEdit = new System.Windows.Forms.Button();
            this.checkBoxPreventSleep = new System.Windows.Forms.CheckBox();
            this.linkLabelConnectToSkype = new System.Windows.Forms.LinkLabel();
            this.listView = new System.Windows.Forms.ListView();
            this.smallImageList = new System.Windows.Forms.ImageList(this.components);
            this.labelRemoteSettings = new System.Windows.Forms.Label();
            this.labelPartners = new System.Windows.Forms.Label();
            this.labelCurrentPartner = new System.Windows.Forms.Label();
            this.errorProviderCurrentPartner = new System.Windows.Forms.ErrorProvider(this.components);
            this.buttonRefresh = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderCurrentPartner)).BeginInit();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // checkBoxRemoteEnabled
            // 
            resources.ApplyResources(this.checkBoxRemoteEnabled, "checkBoxRemoteEnabled");
            this.checkBoxRemoteEnabled.Name = "checkBoxRemoteEnabled";
            this.toolTipPartnersPage.SetToolTip(this.checkBoxRemoteEnabled, resources.GetString("checkBoxRemoteEnabled.ToolTip"));
            this.checkBoxRemoteEnabled.UseVisualStyleBackColor = true;
            this.checkBoxRemoteEnabled.CheckedChanged += new System.EventHandler(this.checkBoxRemoteEnabled_CheckedChanged);
            // 
            // checkBoxSquatterEnabled
            // 
            resources.ApplyResources(this.checkBoxSquatterEnabled, "checkBoxSquatterEnabled");
            this.checkBoxSquatterEnabled.Name = "checkBoxSquatterEnabled";
            this.toolTipPartnersPage.SetToolTip(this.checkBoxSquatterEnabled, resources.GetString("checkBoxSquatterEnabled.ToolTip"));
            this.checkBoxSquatterEnabled.UseVisualStyleBackColor = true;
            this.checkBoxSquatterEnabled.CheckedChanged += new System.EventHandler(this.checkBoxSquatterEnabled_CheckedChanged);
            // 
            // checkBoxWaitForIdle
            // 
            resources.ApplyResources(this.checkBoxWaitForIdle, "checkBoxWaitForIdle");
            this.checkBoxWaitForIdle.Name = "checkBoxWaitForIdle";
            this.toolTipPartnersPage.SetToolTip(this.checkBoxWaitForIdle, resources.GetString("checkBoxWaitForIdle.ToolTip"));
            this.checkBoxWaitForIdle.UseVisualStyleBackColor = true;
            // 
            // buttonAdd
            // 
            resources.ApplyResources(this.buttonAdd, "buttonAdd");
            this.buttonAdd.Name = "buttonAdd";
            this.toolTipPartnersPage.SetToolTip(this.buttonAdd, resources.GetString("buttonAdd.ToolTip"));
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonEdit
            // 
            resources.ApplyResources(this.buttonEdit, "buttonEdit");
            this.buttonEdit.Name = "buttonEdit";
            this.toolTipPartnersPage.SetToolTip(this.buttonEdit, resources.GetString("buttonEdit.ToolTip"));
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
            // 
            // checkBoxPreventSleep
            // 
            resources.ApplyResources(this.checkBoxPreventSleep, "checkBoxPreventSleep");
            this.checkBoxPreventSleep.Name = "checkBoxPreventSleep";
            this.toolTipPartnersPage.SetToolTip(this.checkBoxPreventSleep, resources.GetString("checkBoxPreventSleep.ToolTip"));
            this.checkBoxPreventSleep.UseVisualStyleBackColor = true;
            // 
            // linkLabelConnectToSkype
            // 
            resources.ApplyResources(this.linkLabelConnectToSkype, "linkLabelConnectToSkype");
            this.linkLabelConnectToSkype.Name = "linkLabelConnectToSkype";
            this.linkLabelConnectToSkype.TabStop = true;
            this.toolTipPartnersPage.SetToolTip(this.linkLabelConnectToSkype, resources.GetString("linkLabelConnectToSkype.ToolTip"));
            this.linkLabelConnectToSkype.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelConnectToSkype_LinkClicked);
            // 
            // listView
            // 
            this.listView.FullRowSelect = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView.HideSelection = false;
            resources.ApplyResources(this.listView, "listView");
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.SmallImageList = this.smallImageList;
            this.listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            this.listView.DoubleClick += new System.EventHandler(this.listView_DoubleClick);
            // 
            // smallImageList
            // 
            this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.smallImageList, "smallImageList");
            this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // labelRemoteSettings
            // 
            resources.ApplyResources(this.labelRemoteSettings, "labelRemoteSettings");
            this.labelRemoteSettings.Name = "labelRemoteSettings";
            // 
            // labelPartners
            // 
            resources.ApplyResources(this.labelPartners, "labelPartners");
            this.labelPartners.Name = "labelPartners";
            // 
            // labelCurrentPartner
            // 
            resources.ApplyResources(this.labelCurrentPartner, "labelCurrentPartner");
            this.labelCurrentPartner.Name = "labelCurrentPartner";
            // 
            // errorProviderCurrentPartner
            // 
            this.errorProviderCurrentPartner.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderCurrentPartner.ContainerControl = this;
            // 
            // buttonRefresh
            // 
            resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
            this.buttonRefresh.Name = "buttonRefresh";
            this.toolTipPartnersPage.SetToolTip(this.buttonRefresh, resources.GetString("buttonRefresh.ToolTip"));
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.linkLabelConnectToSkype);
            this.Controls.Add(this.checkBoxPreventSleep);
            this.Controls.Add(this.labelCurrentPartner);
            this.Controls.Add(this.labelPartners);
            this.Controls.Add(this.labelRemoteSettings);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.buttonEdit);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.checkBoxWaitForIdle);
            this.Controls.Add(this.checkBoxSquatterEnabled);
            this.Controls.Add(this.checkBoxRemoteEnabled);
            this.Controls.Add(this.labelTitle);
            this.DisplayName = "Partners";
            this.HelpTopic = CyveNix.HelpTopic.SettingsDialogPartnersTab;
            this.Name = "ZalmeliaSettingsDialogPartnersPage";
            this.PageImageActive = WelteLix.Properties.Resources.friends;
            this.PageImageInactive = WelteLix.Properties.Resources.friends_disabled;
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderCurrentPartner)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

}

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.ToolTip toolTipPartnersPage;
        private System.Windows.Forms.CheckBox checkBoxRemoteEnabled;
        private System.Windows.Forms.CheckBox checkBoxSquatterEnabled;
        private System.Windows.Forms.CheckBox checkBoxWaitForIdle;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonEdit;
        /// <summary>
        /// The designer sets single selection and ascending sort, so at most one row can be
        /// selected and rows are ordered by display name.
        /// </summary>
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.Label labelRemoteSettings;
        private System.Windows.Forms.Label labelPartners;
        /// <summary>
        /// Icons keyed by status name are added on first activation; rows refer to them through
        /// ImageKey.
        /// </summary>
        private System.Windows.Forms.ImageList smallImageList;
        private System.Windows.Forms.Label labelCurrentPartner;
        /// <summary>
        /// Shows an icon beside labelCurrentPartner only while there is no active partner; setting
        /// an empty error string hides it.
        /// </summary>
        private System.Windows.Forms.ErrorProvider errorProviderCurrentPartner;
        private System.Windows.Forms.CheckBox checkBoxPreventSleep;
        private System.Windows.Forms.LinkLabel linkLabelConnectToSkype;
        private System.Windows.Forms.Button buttonRefresh;
        #endregion
    }
}

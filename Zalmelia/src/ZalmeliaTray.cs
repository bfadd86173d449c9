using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;
using RalbeVel;
using RalbeVel.Properties;
using WelteLix;
using ZalmeliaControls;
using UserSettings = CyveNix.UserSettings;

namespace Zalmelia
{
    /// <summary>
    /// The program while it runs: the tray icon (state text, animated icon, balloons, menu
    /// Zalmelia / Pause for 10 minutes / Resume / Exit), the console window, and the screens the
    /// control layer asks for (GuiAction). Requests from a second start arrive through
    /// IOtherInstanceNotification.
    /// </summary>
    public sealed class ZalmeliaTray : ApplicationContext, IOtherInstanceNotification
    {
        private const int PauseMinutes = 10;
        private const int AnimationMS = 250;
        private const int BalloonMS = 5000;
        private const int ShutdownWaitMS = 90000;

        private readonly ZalmeliaControl _control;
        private readonly Control _invoker;
        private readonly NotifyIcon _notifyIcon;
        private readonly MenuItem _menuZalmelia, _menuPause, _menuResume, _menuExit;
        private readonly Timer _timer;
        private ZalmeliaConsole _console;
        private Icon[] _frames;
        private int _frame;
        private DateTime _resumeAt = DateTime.MaxValue;
        private bool _guiActionsRunning;
        private bool _exiting;

        public ZalmeliaTray(ZalmeliaControl control)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            _control = control;

            // A window handle on this thread for marshalling the control's events.
            _invoker = new Control();
            _invoker.CreateControl();

            _menuZalmelia = new MenuItem(Resources.MainTrayMenuZalmelia, menuZalmelia_Click);
            _menuZalmelia.DefaultItem = true;
            _menuPause = new MenuItem(Resources.MainTrayMenuPause, menuPause_Click);
            _menuResume = new MenuItem(Resources.MainTrayMenuResume, menuResume_Click);
            _menuExit = new MenuItem(Resources.MainTrayMenuExit, menuExit_Click);
            ContextMenu menu = new ContextMenu(new MenuItem[] { _menuZalmelia, new MenuItem("-"), _menuPause, _menuResume, new MenuItem("-"), _menuExit });
            menu.Popup += menu_Popup;

            _notifyIcon = new NotifyIcon();
            _notifyIcon.ContextMenu = menu;
            _notifyIcon.DoubleClick += menuZalmelia_Click;
            UpdateTray();
            _notifyIcon.Visible = true;

            _timer = new Timer();
            _timer.Interval = AnimationMS;
            _timer.Tick += timer_Tick;
            _timer.Start();

            _control.LocalStateChanged += control_LocalStateChanged;
            _control.LocalTaskComplete += control_LocalTaskComplete;
            _control.GuiRequest += control_GuiRequest;
            _control.ShutdownComplete += control_ShutdownComplete;
            UserSettings.Settings.ShutdownRequest += Settings_ShutdownRequest;

            ShowConsole();
            _control.GuiStartupComplete();
        }

        #region IOtherInstanceNotification

        public void OtherInstanceRequestsShowWindow()
        {
            _invoker.BeginInvoke(new MethodInvoker(ShowConsole));
        }

        public void CloseMessageReceived()
        {
            _invoker.BeginInvoke(new MethodInvoker(Exit));
        }

        #endregion

        #region Console

        private void ShowConsole()
        {
            if (_exiting)
                return;
            if (_console == null || _console.IsDisposed)
            {
                _console = new ZalmeliaConsole(_control);
                _console.FormClosed += console_FormClosed;
                _console.Show();
            }
            if (_console.WindowState == FormWindowState.Minimized)
                _console.WindowState = FormWindowState.Normal;
            _console.Activate();
            _console.BringToFront();
        }

        private void console_FormClosed(object sender, FormClosedEventArgs e)
        {
            _console = null;
            // The first close tells once that Zalmelia goes on in the tray.
            if (!_exiting && UserSettings.Settings.BalloonOnConsoleClose)
            {
                _notifyIcon.ShowBalloonTip(BalloonMS, Resources.BMConsoleClosedTitle, Resources.BMConsoleClosedMessage, ToolTipIcon.Info);
                UserSettings.Settings.BalloonOnConsoleClose = false;
                UserSettings.Settings.Save(PersistItems.UserSettings);
            }
        }

        #endregion

        #region Tray

        private void UpdateTray()
        {
            string text;
            Icon icon = Resources.idle;
            _frames = null;
            switch (_control.LocalState)
            {
                case ZalmeliaLocalState.LocalBackup:
                case ZalmeliaLocalState.LocalPurge:
                    text = Resources.TrayMessageBackup;
                    _frames = Frames("local_backup_");
                    break;
                case ZalmeliaLocalState.LocalVerify:
                    text = Resources.TrayMessageVerify;
                    _frames = Frames("local_backup_");
                    break;
                case ZalmeliaLocalState.LocalRestore:
                    text = Resources.TrayMessageRestore;
                    _frames = Frames("local_restore_");
                    break;
                case ZalmeliaLocalState.RemoteBackup:
                    text = Resources.TrayMessageNetworkBackup;
                    _frames = Frames("network_backup_");
                    break;
                case ZalmeliaLocalState.RemoteRestore:
                    text = Resources.TrayMessageNetworkRestore;
                    _frames = Frames("network_restore_");
                    break;
                case ZalmeliaLocalState.Paused:
                    TimeSpan left = _resumeAt == DateTime.MaxValue ? TimeSpan.Zero : _resumeAt - DateTime.Now;
                    text = String.Format(CultureInfo.CurrentCulture, Resources.TrayMessagePaused,
                        String.Format(CultureInfo.CurrentCulture, "{0}:{1:00}", (int)Math.Max(0, left.TotalMinutes), Math.Max(0, left.Seconds)));
                    icon = Resources.pause;
                    break;
                default:
                    text = Resources.TrayMessageDefault;
                    break;
            }
            _notifyIcon.Icon = _frames != null ? _frames[_frame % _frames.Length] : icon;
            // The tray tip is limited to 63 characters.
            _notifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
        }

        private static Icon[] Frames(string prefix)
        {
            Icon[] frames = new Icon[11];
            for (int i = 0; i < frames.Length; i++)
                frames[i] = (Icon)Resources.ResourceManager.GetObject(prefix + i.ToString(CultureInfo.InvariantCulture), Resources.Culture);
            return frames;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (_exiting)
            {
                // Under Mono a quit ends only the innermost message loop, and a dialog closed under another
                // keeps its loop waiting: each tick ends the innermost dialog, the last one the tray's loop.
                Form dialog = null;
                foreach (Form form in Application.OpenForms)
                    if (form.Modal)
                        dialog = form;
                if (dialog != null)
                    dialog.Dispose();
                else
                    Application.ExitThread();
                return;
            }
            if (_control.LocalState == ZalmeliaLocalState.Paused && DateTime.Now >= _resumeAt)
            {
                _resumeAt = DateTime.MaxValue;
                _control.RequestResume();
            }
            if (_frames != null)
            {
                _frame++;
                _notifyIcon.Icon = _frames[_frame % _frames.Length];
            }
            else if (_control.LocalState == ZalmeliaLocalState.Paused && _frame++ % 4 == 0)
            {
                UpdateTray();
            }
        }

        private void menu_Popup(object sender, EventArgs e)
        {
            _menuPause.Enabled = _control.PauseAvailable;
            _menuResume.Enabled = _control.ResumeAvailable;
        }

        private void menuZalmelia_Click(object sender, EventArgs e)
        {
            ShowConsole();
        }

        private void menuPause_Click(object sender, EventArgs e)
        {
            _resumeAt = DateTime.Now.AddMinutes(PauseMinutes);
            _control.RequestPause();
        }

        private void menuResume_Click(object sender, EventArgs e)
        {
            _resumeAt = DateTime.MaxValue;
            _control.RequestResume();
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Resources.AppExitMessage_Message, Resources.AppExitMessage_Title,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Exit();
            }
        }

        #endregion

        #region Control events

        private void control_LocalStateChanged(object sender, LocalStateChangedEventArgs e)
        {
            _invoker.BeginInvoke(new MethodInvoker(UpdateTray));
        }

        private void control_LocalTaskComplete(object sender, TaskCompleteEventArgs e)
        {
            if (e.Cancelled)
                return;
            string title = null, message = null;
            ToolTipIcon icon = ToolTipIcon.Info;
            if (e.AppState == ZalmeliaLocalState.LocalBackup)
            {
                title = e.Failed ? Resources.BMBackupFailedTitle : Resources.BMBackupCompleteTitle;
                message = e.Failed ? Resources.BMBackupFailedMessage : Resources.BMBackupCompleteMessage;
                icon = e.Failed ? ToolTipIcon.Error : ToolTipIcon.Info;
            }
            else if (e.AppState == ZalmeliaLocalState.RemoteBackup && !e.Failed)
            {
                title = Resources.BMRemoteBackupCompleteTitle;
                message = Resources.BMRemoteBackupCompleteMessage;
            }
            if (title != null)
                _invoker.BeginInvoke(new MethodInvoker(delegate { _notifyIcon.ShowBalloonTip(BalloonMS, title, message, icon); }));
        }

        private void control_GuiRequest(object sender, EventArgs e)
        {
            _invoker.BeginInvoke(new MethodInvoker(RunGuiActions));
        }

        private void control_ShutdownComplete(object sender, EventArgs e)
        {
            // Exit waits for the shutdown itself; this is for a shutdown asked for elsewhere.
            if (!_exiting)
                _invoker.BeginInvoke(new MethodInvoker(ExitThread));
        }

        private void Settings_ShutdownRequest(object sender, EventArgs e)
        {
            _invoker.BeginInvoke(new MethodInvoker(Exit));
        }

        #endregion

        #region Gui actions

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RunGuiActions()
        {
            // A screen shown below pumps messages, so a later request waits for this loop.
            if (_guiActionsRunning)
                return;
            _guiActionsRunning = true;
            try
            {
                GuiAction action;
                while (!_exiting && (action = _control.NextGuiAction()) != GuiAction.None)
                {
                    IWin32Window owner = _console != null && !_console.IsDisposed ? _console : null;
                    switch (action)
                    {
                        case GuiAction.ConfigurationAssistant:
                            try
                            {
                                using (ConfigurationAssistant assistant = new ConfigurationAssistant())
                                {
                                    if (assistant.ShowDialog(owner) == DialogResult.OK)
                                    {
                                        // The chosen items become the backup set, as the to-do list and the
                                        // settings do after their backup-set editors.
                                        UserSettings settings = UserSettings.Settings;
                                        settings.BackupItemManager.ConfigureLCFAndIndexes(settings.BackupLCFManager, settings.BackupIndexManager);
                                        settings.BackupItemPersistNeeded = true;
                                        settings.ConfigurationCompleted = true;
                                        settings.Save(PersistItems.LCF | PersistItems.CronusBackup | PersistItems.UserSettings);
                                        // "Backup" finishes the assistant when the first backup runs at once.
                                        if (settings.ContinuousFirstBackup)
                                            _control.RequestBackup();
                                    }
                                }
                            }
                            finally
                            {
                                _control.AllowTasks();
                            }
                            break;

                        case GuiAction.Login:
                            MessageBox.Show(Resources.MBLoginFailedMessage, Resources.MBLoginFailedTitle,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            using (LoginDialog login = new LoginDialog(_control))
                            {
                                login.ShowDialog(owner);
                            }
                            break;

                        case GuiAction.ServiceError:
                            MessageBox.Show(Resources.CLServiceConnectFailed.Trim('*', ' ', '\r', '\n'),
                                UserSettings.Settings.TitleRoot, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;

                        case GuiAction.SkypeConnect:
                            if (!UserSettings.Settings.CommsNeeded)
                                break;
                            try
                            {
                                using (SkypeConnectDialog dialog = new SkypeConnectDialog(UserSettings.Settings.Skype))
                                {
                                    dialog.ShowDialog(owner);
                                }
                            }
                            catch (Exception ex)
                            {
                                DiagHelper.LogException(DiagSeverity.Error, "Failed to create SkypeConnectDialog (ZalmeliaTray)", ex);
                            }
                            if (!UserSettings.Settings.IsSkypeAPIAttached())
                            {
                                _notifyIcon.ShowBalloonTip(BalloonMS, Resources.MBSkypeConnectFailed_Title,
                                    Resources.MBSkypeConnectFailed_Message, ToolTipIcon.Warning);
                            }
                            break;
                    }
                }
            }
            finally
            {
                _guiActionsRunning = false;
            }
        }

        #endregion

        #region Exit

        /// <summary>
        /// Closes the console, stops the control layer (its tasks are cancelled as at system
        /// shutdown) and ends the message loop once it has finished.
        /// </summary>
        private void Exit()
        {
            if (_exiting)
                return;
            _exiting = true;
            _timer.Stop();
            if (_console != null && !_console.IsDisposed)
                _console.Close();
            _notifyIcon.Visible = false;
            _control.RequestShutdown();

            DateTime end = DateTime.Now.AddMilliseconds(ShutdownWaitMS);
            while (!_control.IsShutdownComplete && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            // The timer ends the open dialogs and then the message loop.
            _timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UserSettings.Settings.ShutdownRequest -= Settings_ShutdownRequest;
                _control.LocalStateChanged -= control_LocalStateChanged;
                _control.LocalTaskComplete -= control_LocalTaskComplete;
                _control.GuiRequest -= control_GuiRequest;
                _control.ShutdownComplete -= control_ShutdownComplete;
                _timer.Dispose();
                _notifyIcon.Dispose();
                _invoker.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}

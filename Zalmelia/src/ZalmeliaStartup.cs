using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;
using RalbeVel;
using RalbeVel.Properties;
using WelteLix;
using ZalmeliaControls;

namespace Zalmelia
{
    /// <summary>
    /// The GUI sibling of RalbeVel.ZalmeliaCLStartup: the same start steps (guest check, single
    /// instance, settings, location startup, index upgrade), then the control layer, the tray icon
    /// and the console window. A second start hands over to the first instance and exits.
    /// </summary>
    public static class ZalmeliaStartup
    {
        private const string MainThreadName = "Zalmelia Main";

        /// <summary>
        /// Command-line switch an uninstaller starts the program with: it asks a running copy to
        /// close and reports whether the programs have exited (RestartDortaVik's UninstallCmdLine).
        /// </summary>
        private const string UninstallSwitch = "/uninstall";
        private const int UninstallWaitMS = 10000;

        private static UserSettings _settings;
        private static bool _invitationShown;

        /// <summary>
        /// The name shared with the command line's SingleInstanceMutex (the RalbeVel assembly), so the
        /// GUI and the command line never run at the same time.
        /// </summary>
        public static string InstanceName
        {
            get { return typeof(ZalmeliaCLStartup).Assembly.GetName().Name; }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static void ZalmeliaMain(string[] args)
        {
            Thread.CurrentThread.Name = MainThreadName;
            DiagHelper.LogThreadStart(Thread.CurrentThread);
            DiagHelper.LogAppStartup();

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;
            Win32Helper.DisableSystemDriveNotReadyErrors();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool uninstall = Array.Exists(args ?? new string[0],
                delegate(string arg) { return String.Equals(arg, UninstallSwitch, StringComparison.OrdinalIgnoreCase); });

            if (WindowsIdentity.GetCurrent().IsGuest)
            {
                MessageBox.Show(Resources.MBGuestAccountMessage, Resources.MBGuestAccountTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                SingleInstanceMutex singleInstance = new SingleInstanceMutex(InstanceName);
                try
                {
                    if (uninstall)
                    {
                        singleInstance = UninstallCheck(singleInstance);
                    }
                    else if (!singleInstance.FirstInstance)
                    {
                        // Bring the running copy forward. When nobody answers, the lock is held by the
                        // command line, which shows no window.
                        if (!OtherInstanceChannel.Send(InstanceName, OtherInstanceChannel.ShowMessage))
                            DiagHelper.LogMessage(DiagSeverity.Informational, "Zalmelia (command line) is already running");
                    }
                    else
                    {
                        Run();
                    }
                }
                finally
                {
                    if (singleInstance != null) singleInstance.Dispose();
                }
            }

            Application.ThreadException -= Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            DiagHelper.LogThreadEnd(Thread.CurrentThread);
            DiagHelper.LogAppExit(0);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void Run()
        {
            _settings = UserSettings.GetSettings();
            try
            {
                if (_settings.HasBackupIndexManager && _settings.BackupIndexManager.DoLocationStartup())
                    _settings.Save(PersistItems.BackupIndexManager);

                // Backup Index upgrade for version 2.0, tried once per user as the command line does.
                if (!_settings.Upgrade200Index)
                {
                    if (_settings.HasBackupIndexManager)
                    {
                        List<BackupIndexLocation> locations = _settings.BackupIndexManager.GetAllLocations();
                        if (locations.Count > 0)
                        {
                            try
                            {
                                _settings.BackupIndexManager.UpgradeIndexesFor200();
                            }
                            catch { }
                        }
                    }
                    _settings.Upgrade200Index = true;
                    _settings.Save(PersistItems.UserSettings);
                }

                ZalmeliaControl control = new ZalmeliaControl();
                using (ZalmeliaTray tray = new ZalmeliaTray(control))
                using (OtherInstanceChannel channel = OtherInstanceChannel.Listen(InstanceName, tray))
                using (Control invoker = new Control())
                {
                    // A window handle on this thread, as the tray's, for showing invitations on it.
                    invoker.CreateControl();
                    control.CheckPartnerUpdates += delegate { invoker.BeginInvoke(new MethodInvoker(ShowInvitations)); };
                    control.StartZalmelia();
                    Application.Run(tray);
                }
            }
            finally
            {
                try
                {
                    if (_settings.HasBackupIndexManager)
                        _settings.BackupIndexManager.UnloadAll();
                }
                catch { }
                finally
                {
                    _settings = null;
                    UserSettings.FreeSettings();
                }
            }
        }

        /// <summary>
        /// Asks about each partner whose invitation waits for an answer and whose NextResponse has
        /// passed (BackupPartnerManager.UpdateChanges), one dialog at a time; Later's NextResponse is saved.
        /// </summary>
        private static void ShowInvitations()
        {
            UserSettings settings = UserSettings.Settings;
            if (_invitationShown || !settings.IsSkypeAPIAttached())
                return;
            _invitationShown = true;
            try
            {
                foreach (BackupPartner partner in settings.BackupPartnerManager.GetPartners(LocalCommsType.Skype, settings.Skype.CurrentUser.Handle))
                {
                    if (partner.ReceivePermission == CommsPermission.InvitationPending && DateTime.Now >= partner.NextResponse)
                    {
                        using (InviteResponseDialog dialog = new InviteResponseDialog(partner))
                            dialog.ShowDialog();
                        settings.BackupPartnerManager.Save();
                    }
                }
            }
            finally
            {
                _invitationShown = false;
            }
        }

        /// <summary>
        /// With /uninstall: a running GUI is asked to close; the answer is whether every Zalmelia
        /// program has exited (the lock could be taken) before the wait ends.
        /// </summary>
        private static SingleInstanceMutex UninstallCheck(SingleInstanceMutex singleInstance)
        {
            if (singleInstance.FirstInstance)
                return singleInstance;

            bool guiAnswered = OtherInstanceChannel.Send(InstanceName, OtherInstanceChannel.CloseMessage);
            DateTime end = DateTime.Now.AddMilliseconds(UninstallWaitMS);
            while (!singleInstance.FirstInstance && DateTime.Now < end)
            {
                Thread.Sleep(500);
                singleInstance.Dispose();
                singleInstance = new SingleInstanceMutex(InstanceName);
            }

            if (!singleInstance.FirstInstance)
            {
                if (guiAnswered)
                    MessageBox.Show(Resources.MBUninstallZalmeliaRunningText, Resources.MBUninstallZalmeliaRunningTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    MessageBox.Show(Resources.MBCommandLineRunningText, Resources.MBCommandLineRunningTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return singleInstance;
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            DiagHelper.LogException(DiagSeverity.Error, "Application_ThreadException", e.Exception);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
                DiagHelper.LogException(DiagSeverity.Error, "CurrentDomain_UnhandledException", exception);
            else
                DiagHelper.LogMessage(DiagSeverity.Error, String.Format(CultureInfo.InvariantCulture,
                    "CurrentDomain_UnhandledException (no Exception): {0}", e.ExceptionObject));
        }
    }
}

/*
 * Reads two switch strings from application settings, checks the process command line for them,
 * and turns any matches into flags for the RestartDortaVik form. The uninstall switch also ends
 * startup early when MiscHelper.IsSetupRunning reports true.
 */
using System;
using System.Windows.Forms;
using CyveNix;

namespace RestartDortaVik {
    /// <summary>
    /// The main application class
    /// </summary>
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool exitAfterStop = false;
            bool norun = false;

            string uninstallCmdLine;
            string noServiceCmdLine;

            // Any exception replaces both values with the literal switches, even if the first read
            // succeeded.
            try {
                uninstallCmdLine = Properties.Settings.Default.UninstallCmdLine;
                noServiceCmdLine = Properties.Settings.Default.NoServiceCmdLine;
            }
            catch (Exception) {
                uninstallCmdLine = "/uninstall";
                noServiceCmdLine = "/noservice";
            }

            // The match is a case-insensitive substring search over the whole command line, so the
            // switch counts anywhere in it, including inside the executable path.
            if (Environment.CommandLine.IndexOf(uninstallCmdLine, StringComparison.InvariantCultureIgnoreCase) != -1) {
                // restart called by windows installer during uninstall
                exitAfterStop = true;

                if (MiscHelper.IsSetupRunning() == true) { return; }
            }

            if (Environment.CommandLine.IndexOf(noServiceCmdLine, StringComparison.InvariantCultureIgnoreCase) != -1) {
                // restart called by varios installers
                norun = true;
            }

            Application.SetCompatibleTextRenderingDefault(false);
            // Unhandled UI-thread exceptions propagate instead of reaching
            // Application.ThreadException handlers.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);

            if (System.Windows.Forms.OSFeature.Feature.IsPresent(System.Windows.Forms.OSFeature.Themes)) {
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.DoEvents();
            }

            // Run blocks until the form closes; both switches can apply together.
            Application.Run(new WelteLix.RestartDortaVik(true, exitAfterStop, norun));
        }
    }
}

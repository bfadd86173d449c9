/*
 * Starts the application by loading an interop assembly by name, then passing the command-line
 * arguments to the startup class; any exception that escapes is traced and shown to the user as an
 * error dialog.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using RalbeVel;

namespace Zalmelia
{
    /// <summary>
    /// Entry point only; all application logic lives in ZalmeliaStartup.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        static void Main(string[] args)
        {
            try
            {
                // A missing or unloadable assembly throws here, before startup runs, and leads to
                // the error dialog.
                Assembly.Load("ZalmeliaSkypeInterop");
                ZalmeliaStartup.ZalmeliaMain(args);
            }
            catch (Exception ex)
            {
                // Swallows any failure while reporting, so the handler cannot throw out of Main.
                try
                {
                    // Trace listeners get the full exception text; the dialog shows only a generic
                    // message.
                    Trace.WriteLine(ex.ToString());
                    System.Windows.Forms.MessageBox.Show(
                        "Could not load Zalmelia Backup. Please reinstall." + Environment.NewLine + Environment.NewLine
                        + "If reinstalling does not help contact Zalmelia Support" + Environment.NewLine
                        + "at http://www.backup-support.example/",
                        "Zalmelia Backup - Failed to load",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
                catch { }
            }
        }
    }
}

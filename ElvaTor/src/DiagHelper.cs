using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ElvaTor
{
    /// <summary>
    /// Diagnostic logging: every message goes to the trace listeners (console with /t, the trace file when enabled).
    /// </summary>
    public static class DiagHelper
    {
        private static void write(string severity, string text)
        {
            try
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}",
                    DateTime.Now, Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture), severity, text));
            }
            catch (Exception)
            {
                // Logging never stops the caller.
            }
        }

        public static void LogMessage(DiagSeverity severity, string message)
        {
            write(severity.ToString(), message);
        }

        public static void LogException(DiagSeverity severity, string message, Exception ex)
        {
            write(severity.ToString(), message + ": " + GetExceptionText(ex));
        }

        public static void LogMessageToSysEventLog(string message, EventLogEntryType type)
        {
            write("EventLog " + type, message);
        }

        public static void LogThreadStart(Thread thread)
        {
            write("Info", "Thread started: " + (thread == null ? "" : thread.Name));
        }

        public static void LogThreadEnd(Thread thread)
        {
            write("Info", "Thread ended: " + (thread == null ? "" : thread.Name));
        }

        public static void LogAppStartup()
        {
            write("Info", "Application started: " + Application.ProductName + " " + Application.ProductVersion + Environment.NewLine + GetEnvironmentInfo());
        }

        public static void LogAppExit(int exitCode)
        {
            write("Info", "Application exit: " + exitCode.ToString(CultureInfo.InvariantCulture));
        }

        public static void LogFormOpened(string name)
        {
            write("Info", "Form opened: " + name);
        }

        public static void LogFormClosed(string name, CloseReason reason, DialogResult result)
        {
            write("Info", "Form closed: " + name + " " + reason + " " + result);
        }

        public static string GetExceptionText(Exception ex)
        {
            StringBuilder text = new StringBuilder();
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                text.AppendLine(e.GetType().FullName + ": " + e.Message);
                if (e.StackTrace != null)
                    text.AppendLine(e.StackTrace);
            }
            return text.ToString();
        }

        public static string GetEnvironmentInfo()
        {
            return String.Format(CultureInfo.InvariantCulture, "OS: {0}; CLR: {1}; 64-bit: {2}; Machine: {3}; Culture: {4}",
                Environment.OSVersion, Environment.Version, Environment.Is64BitProcess, Environment.MachineName, CultureInfo.CurrentCulture.Name);
        }
    }
}

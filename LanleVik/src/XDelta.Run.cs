using ElvaTor;
using System;
using System.Globalization;

namespace LanleVik
{
    public partial class XDelta
    {
        /// <summary>
        /// Writes to differencePath the delta that turns originalPath into updatedPath.
        /// Throws ZalmeliaException ("xdelta Diff failed: " + the tool's error output) when the tool
        /// fails, and ("xdelta Diff aborted") when an abort was requested.
        /// </summary>
        public virtual void Diff(string originalPath, string updatedPath, string differencePath)
        {
            string commandLine = String.Format(CultureInfo.InvariantCulture, "-e -{0}{1} -s {2} {3} {4}",
                (int)m_CompressLevel, m_ForceOverwrite ? " -f" : "",
                quote(originalPath), quote(updatedPath), quote(differencePath));
            run("Diff", commandLine);
        }

        /// <summary>
        /// Writes updatedPath from originalPath and the delta in differencePath. Fails as Diff does,
        /// with "xdelta Patch failed", which the restore code looks for.
        /// </summary>
        public virtual void Patch(string originalPath, string updatedPath, string differencePath)
        {
            string commandLine = String.Format(CultureInfo.InvariantCulture, "-d{0} -s {1} {2} {3}",
                m_ForceOverwrite ? " -f" : "",
                quote(originalPath), quote(differencePath), quote(updatedPath));
            run("Patch", commandLine);
        }

        private void run(string operation, string commandLine)
        {
            if (!ExecuteXDeltaCommand(commandLine))
            {
                throw new ZalmeliaException("xdelta " + operation + " aborted");
            }
            if (m_LastExitCode != 0)
            {
                throw new ZalmeliaException("xdelta " + operation + " failed (" +
                    m_LastExitCode.ToString(CultureInfo.InvariantCulture) + "): " + m_LastStderr);
            }
        }

        private static string quote(string path)
        {
            return "\"" + path + "\"";
        }
    }
}

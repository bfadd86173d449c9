/*
 * Turns an error number into localized text by looking up a resource whose key is a fixed prefix
 * plus the number's digits, and uses a default text when no such resource exists.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ElvaTor;

namespace CyveNix
{
    /// <summary>
    /// Access localized strings for errors that might be launched
    /// </summary>
    public static class ErrorLauncher
    {
        private const string errorResourceKey = "ERROR";

        /// <summary>
        /// Get localized text for particular error
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string GetErrorText(ZalmeliaErrorNumber error)
        {
            string text = null;
            try
            {
                // The key is built with invariant digits, so error value 42 always gives ERROR42,
                // whatever the culture.
                int errNum = (int)error;
                text = Properties.Resources.ResourceManager.GetString(ErrorLauncher.errorResourceKey + errNum.ToString(CultureInfo.InvariantCulture));
                // A missing key falls back to the default text. An exception instead returns null,
                // so callers still need to handle null.
                if (text == null)
                {
                    DiagHelper.LogMessage(DiagSeverity.Error, "Failed to get localized text for error");
                    text = Properties.Resources.ERRORDEFAULT;
                }
            }
            catch (System.Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Error, "Failed to get localized text for error", e);
                text = null;
            }

            return text;
        }
    }
}

/*
 * Lists the user-interface actions the program can request, with None as the default zero value.
 */
using System.Diagnostics.CodeAnalysis;

namespace RalbeVel
{
    public enum GuiAction
    {
        None,
        ConfigurationAssistant,
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
        Login,
        ServiceError,
        SkypeConnect
    }
}

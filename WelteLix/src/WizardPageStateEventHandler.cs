/*
 * Handler signature for events that enable or disable a wizard page.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelteLix
{
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void WizardPageStateEventHandler(object sender, WizardPageStateEventArgs e);
}

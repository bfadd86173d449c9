/*
 * Handler signature for events that report a wizard being closed early.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelteLix
{
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void WizardAbortEventHandler(object sender, WizardAbortEventArgs e);
}

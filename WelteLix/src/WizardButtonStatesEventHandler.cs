/*
 * Handler signature for events that carry new wizard button states.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelteLix
{
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void WizardButtonStatesEventHandler(object sender,
        WizardButtonStatesEventArgs e);
}

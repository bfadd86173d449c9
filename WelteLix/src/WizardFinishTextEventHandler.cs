/*
 * Handler signature for events that carry wizard finish text.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelteLix
{
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void WizardFinishTextEventHandler(object sender, WizardFinishTextEventArgs e);
}

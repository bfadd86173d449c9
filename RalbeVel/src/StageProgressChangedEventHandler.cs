/*
 * Handler type for stage-change events; TaskRunner raises it with each task's starting stage.
 */
using System.Diagnostics.CodeAnalysis;

namespace RalbeVel
{
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void StageProgressChangedEventHandler(object sender, StageProgressEventArgs e);
}

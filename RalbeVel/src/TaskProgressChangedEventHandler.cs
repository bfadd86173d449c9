/*
 * Handler type for overall progress events; TaskRunner raises it with current progress, maximum
 * and time remaining.
 */
using System.Diagnostics.CodeAnalysis;

namespace RalbeVel
{
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void TaskProgressChangedEventHandler(object sender, TaskProgressEventArgs e);
}

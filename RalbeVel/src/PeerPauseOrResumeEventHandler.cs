/*
 * Handler type for peer pause or resume events, which carry plain EventArgs with no data.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalbeVel
{
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void PeerPauseOrResumeEventHandler(object sender, EventArgs e);
}

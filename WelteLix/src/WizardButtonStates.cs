/*
 * Bit flags for disabling wizard buttons; combine them, e.g. NextDisabled | BackDisabled is 0x3.
 */
using System;

namespace WelteLix
{
    [Flags]
    public enum WizardButtonStates
    {
        None = 0x0,
        NextDisabled = 0x1,
        BackDisabled = 0x2,
        CancelDisabled = 0x4
    }

    #region Event handlers

    public delegate void WizardNextEventHandler(object sender, EventArgs e);

    #endregion
}

/*
 * Event data carrying a combination of wizard button flags, fixed at construction.
 */
using System;

namespace WelteLix
{
    public class WizardButtonStatesEventArgs : EventArgs
    {
        #region Private member data

        private WizardButtonStates _states;

        #endregion

        #region Constructors, destructors

        public WizardButtonStatesEventArgs(WizardButtonStates states)
        {
            // Stored as given; None (0) means every button stays enabled.
            _states = states;
        }

        #endregion

        #region Properties

        public WizardButtonStates States
        {
            get { return _states; }
        }

        #endregion
    }
}

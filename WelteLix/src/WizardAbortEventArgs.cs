/*
 * Event data carrying the DialogResult a wizard was closed with; the constructor stores it and it
 * is read-only afterwards.
 */
using System;
using System.Windows.Forms;

namespace WelteLix
{
    public class WizardAbortEventArgs : EventArgs
    {
        #region Private member data

        private DialogResult _dialogResult;

        #endregion

        #region Constructors, destructors

        public WizardAbortEventArgs(DialogResult dialogResult)
        {
            _dialogResult = dialogResult;
        }

        #endregion

        #region Properties

        public DialogResult DialogResult
        {
            get { return _dialogResult; }
        }

        #endregion
    }
}

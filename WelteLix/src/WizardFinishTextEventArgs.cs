/*
 * Event data carrying the text shown when a wizard finishes; FinishText is never null.
 */
using System;

namespace WelteLix
{
    public class WizardFinishTextEventArgs : EventArgs
    {
        #region Private member data

        private string _finishText;

        #endregion

        #region Constructors, destructors

        public WizardFinishTextEventArgs(string finishText)
        {
            _finishText = finishText;

            // A null argument becomes an empty string, so handlers can use FinishText without a
            // null check.
            if (_finishText == null)
            {
                _finishText = String.Empty;
            }
        }

        #endregion

        #region Properties

        public string FinishText
        {
            get { return _finishText; }
        }

        #endregion
    }
}

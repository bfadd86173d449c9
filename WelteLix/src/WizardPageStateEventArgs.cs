/*
 * Event data naming a wizard page and whether to enable or disable it.
 */
using System;

namespace WelteLix
{
    public class WizardPageStateEventArgs : EventArgs
    {
        #region Private member data

        private string _pageName;
        private bool _enable;

        #endregion

        #region Constructors, destructors

        public WizardPageStateEventArgs(string pageName, bool enable)
        {
            // Stored as given with no null check, so unlike FinishText, PageName can be null.
            _pageName = pageName;
            _enable = enable;
        }

        #endregion

        #region Properties

        public string PageName
        {
            get { return _pageName; }
        }

        public bool Enable
        {
            get { return _enable; }
        }

        #endregion
    }
}

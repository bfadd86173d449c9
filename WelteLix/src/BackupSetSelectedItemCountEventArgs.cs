using System;

namespace WelteLix
{
    /// <summary>
    /// Carries the number of items selected in a BackupSetControl.
    /// </summary>
    public class BackupSetSelectedItemCountEventArgs : EventArgs
    {
        private int _selectedItemCount;

        public BackupSetSelectedItemCountEventArgs(int selectedItemCount)
        {
            _selectedItemCount = selectedItemCount;
        }

        public int SelectedItemCount
        {
            get { return _selectedItemCount; }
        }
    }
}

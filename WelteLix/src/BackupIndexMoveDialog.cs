/*
 * Moves one backup index to a new path on a background worker that starts as soon as the form
 * loads, showing a message meanwhile. When the worker finishes the dialog closes itself with OK,
 * or with Cancel and the caught exception exposed through Exception.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using ElvaTor;
using CyveNix;

using BackupTasks;

namespace WelteLix
{
    /// <summary>
    /// This dialog is used to move a backup index while displaying a helpful message to the user while the move is in progress
    /// </summary>
    public partial class BackupIndexMoveDialog : ZalmeliaBaseForm
    {
        #region Fields

        private Exception _exception = null;
        private BackupIndexLocation _location;
        private String _newLocation;

        #endregion
        #region External data methods

        /// <summary>
        /// Gets an exception if the move fails (if DialogResult == Cancel).
        /// This will be null otherwise.
        /// </summary>
        public Exception Exception { get { return _exception; } }

        #endregion
        #region Dialog constructor

        /// <summary>
        /// Either argument may be null; the worker then skips the move.
        /// </summary>
        public BackupIndexMoveDialog(BackupIndexLocation location, String newLocation)
            : base()
        {
            InitializeComponent();

            labelDescription.Font = UserSettings.Settings.FontNormalBold;

            _location = location;
            _newLocation = newLocation;
        }

        #endregion
        #region Form / dialog overrides

        private void BackupIndexMoveDialog_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.ZalmeliaIcon16;

            Win32Helper.FormMenuCloseButtonState(Handle, true);

            labelMarginPlaceholder.Text = String.Empty;
            // Starting here means showing the dialog modally runs the whole move.
            worker.RunWorkerAsync();
        }

        #endregion

        #region Worker event handlers

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name =
                    "BackupIndexMoveDialog_worker_DoWork";
            DiagHelper.LogThreadStart(Thread.CurrentThread);

            // With either value missing nothing is moved; the short sleep keeps the dialog visible
            // briefly before it closes with OK.
            if ((_location != null) && (_newLocation != null))
            {
                // The key is rebuilt from the location's serial, partner id, type and instance
                // guid.
                UserSettings.Settings.BackupIndexManager.MoveIndex(
                    new BackupIndexKey(
                    _location.Serial, _location.BackupPartnerId,
                    _location.Type, _location.InstanceGuid),
                    _newLocation);
            }
            else
            {
                Thread.Sleep(500);
            }

            DiagHelper.LogThreadEnd(Thread.CurrentThread);
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker can finish after the form is disposed; nothing is touched then.
            if (this.IsDisposed)
            {
                return;
            }

            // An exception from MoveIndex arrives here as e.Error; it is kept for the Exception
            // property and the result becomes Cancel.
            if (e.Error == null)
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                _exception = e.Error;
                this.DialogResult = DialogResult.Cancel;
            }

            Close();
        }

        #endregion
    }
}

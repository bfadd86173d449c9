/*
 * Shows a modal progress dialog while deleted-file checks run over every backup drive that has a
 * non-empty serial list. When the form is shown, a BackgroundWorker builds a queue of serials. Its
 * completion handler on the UI thread sizes the progress bar, starts a timer that nudges the bar
 * forward, and launches a background thread that runs a check task for each serial. That thread
 * sets DialogResult to OK through BeginInvoke, and the next timer tick closes the form. The
 * `_closing` flag is shared across threads: the close handler sets it after the user confirms
 * cancellation, which stops further drives from being scanned.
 */
namespace WelteLix
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows.Forms;
    using System.Threading;
    using System.Drawing;

    using CyveNix;
    using ElvaTor;

    /// <summary>
    /// UI to update the index and recalc statuses on the UI thread.  Posts progress.
    /// </summary>
    public partial class DeletedScanDialog : ZalmeliaBaseForm
    {
        /// <summary>
        /// Task for the drive being checked; the close handler calls Stop on it and then clears it.
        /// </summary>
        private IZalmeliaThread _localTaskZalmeliaThread;
        /// <summary>
        /// Thread that runs ScanDeleted; the close handler joins it with a timeout.
        /// </summary>
        private Thread _localTaskThread;

        /// <summary>
        /// Built on the worker thread and read by the completion handler and ScanDeleted, which
        /// both run after DoWork has finished.
        /// </summary>
        Queue<string> _deletedScanSerialQ;
        BackgroundWorker _worker;
        /// <summary>
        /// Set on the UI thread once the user confirms cancel, and polled by ScanDeleted on its own
        /// thread.
        /// </summary>
        private bool _closing;
        private bool _dontStartWork;

        /// <summary>
        /// Starts at -1 so that the first increment in ScanDeleted gives index 0; it counts skipped
        /// drives too, so the progress offset still advances for them.
        /// </summary>
        int _currentScanDrive;
        int _progressMin;
        int _progressMax;
        /// <summary>
        /// Reentrancy guard that rejects a second close request while the confirmation box or the
        /// wait loops are still pumping messages.
        /// </summary>
        private bool _formCloseInProgress;

        public DeletedScanDialog(bool dontStartWork)
        {
            InitializeComponent();
            _dontStartWork = dontStartWork;
            _currentScanDrive = -1;

            // Set up the BackgroundWorker that collects the serials to scan.
            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = false;
            _worker.WorkerSupportsCancellation = false;
            _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
        }

        private void DeletedScanDialog_Load(object sender, EventArgs e)
        {
            this.Icon = WelteLix.Properties.Resources.ZalmeliaIcon16;
        }

        private void DeletedScanDialog_Shown(object sender, EventArgs e)
        {
            progress.Value = 2;
            // With dontStartWork set, the worker and the scan never start, so nothing sets
            // DialogResult to OK.
            if (!_dontStartWork)
            {
                _worker.RunWorkerAsync();
            }
            progress.Value = 3;
        }

        //the background worker posts this when it's all done
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion can arrive after the form has been closed and disposed, and touching the
            // controls then would throw.
            if (IsDisposed)
            {
                return;
            }

            if (!_closing)
            {
                //we have something to do - fire off the progress display
                _progressMin = 5 * _deletedScanSerialQ.Count;
                // Each drive gets a band of 100 units. For 3 serials the range is 0..300, and the
                // bar starts at 15 so it never looks empty.
                _progressMax = 100 * _deletedScanSerialQ.Count;
                progress.Style = ProgressBarStyle.Continuous;
                progress.Minimum = 0;
                progress.Maximum = _progressMax;
                progress.Value = _progressMin;
                timer.Start();
                // Started only after DoWork has completed, so the queue is fully built before it
                // is enumerated.
                _localTaskThread = new Thread(ScanDeleted);
                _localTaskThread.IsBackground = true;
                _localTaskThread.Start();
            }
        }

        // The check-deleted scan of each drive, as TaskLocalCheckDeleted runs it; OK then closes the dialog.
        private void ScanDeleted()
        {
            foreach (string serial in _deletedScanSerialQ)
            {
                // Incremented before the skip checks, so a drive that is skipped still advances
                // the progress offset.
                _currentScanDrive++;
                System.IO.DriveInfo drive = Win32Helper.GetDriveInfoForSerial(serial);
                // A drive is skipped when it is not currently mounted, when its index status is
                // bad, or once cancel has been confirmed.
                if (_closing || drive == null || BackupIndexManager.IndexStatusIsBad(UserSettings.Settings.BackupIndexManager.GetIndexStatus(serial, false, false)))
                    continue;
                _localTaskZalmeliaThread = new BackupTasks.CheckDeletedTask(false, true, UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(serial), UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(serial), UserSettings.Settings.ZalmeliaSecrets, new Redirector(drive.RootDirectory.FullName[0]), CheckDeleted_ProgressDelegate);
                _localTaskZalmeliaThread.Start();
            }
            // DialogResult must be set on the UI thread; the timer then sees OK and closes the
            // form. The IsDisposed check avoids BeginInvoke on a destroyed handle.
            if (!_closing && !IsDisposed)
                BeginInvoke((MethodInvoker)delegate { DialogResult = DialogResult.OK; });
        }

        // check to see if there's anything in deletedscanserialq to do detection on
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Names the thread only if it has no name yet, because a thread name can be assigned
            // just once.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = @"DeletedScanDialog._worker_DoWork";
            DiagHelper.LogThreadStart(Thread.CurrentThread);

            _deletedScanSerialQ = new Queue<string>();

            //check for serials to monitor
            StringCollection serialsToStartMonitoring = UserSettings.Settings.BackupLCFManager.GetNonEmptySerialList();
            foreach (string serial in serialsToStartMonitoring)
            {
                _deletedScanSerialQ.Enqueue(serial);
            }

            DiagHelper.LogThreadEnd(Thread.CurrentThread);
        }

        #region Progress Reporting

        /// <summary>
        /// Maps a task's percentage into the band of the current drive. For example, drive index 1
        /// at 40% gives 140, and drive 0 at 2% with 3 drives is raised to the minimum of 15.
        /// </summary>
        private void CheckDeleted_ProgressDelegate(uint percentageComplete)
        {
            int currentProgress = (int)percentageComplete + (100 * _currentScanDrive);
            if (currentProgress < _progressMin)
            {
                currentProgress = _progressMin;
            }
            if (currentProgress > _progressMax)
            {
                currentProgress = _progressMax;
            }

            // The task reports from a non-UI thread, so the update is marshalled with BeginInvoke.
            if (progress.InvokeRequired)
            {
                progress.BeginInvoke((MethodInvoker)
                    delegate() { progress.Value = currentProgress; });
            }
            else
            {
                progress.Value = currentProgress;
            }
        }

        #endregion

        //For the progress bar fake it
        private void timer_Tick(object sender, EventArgs e)
        {
            // Keeps the bar moving between real reports. Once ScanDeleted has posted OK, the timer
            // stops and the form closes.
            if (DialogResult != DialogResult.OK)
            {
                Progressbar_Advance(progress, _progressMin, _progressMax, 200);
            }
            else
            {
                timer.Stop();
                Close();
            }
        }

        /// <summary>
        /// Moves the bar one step of (max - min) / steps towards max, starting again from min once
        /// it gets there.
        /// </summary>
        private static void Progressbar_Advance(ProgressBar bar, int min, int max, int steps)
        {
            // With min 15, max 300 and 200 steps, the step is (300 - 15) / 200 = 1. The outer Max
            // keeps the step at 1 or more even when the range is smaller than the step count.
            int step = Math.Max(1, (max - min) / Math.Max(1, steps));
            int value = bar.Value + step;
            // Reaching max wraps the bar back to min, so the bar cycles instead of stopping at
            // full. With an empty queue (min = max = 0) the bar stays at 0.
            bar.Value = (value >= max) ? min : Math.Max(min, value);
        }

        //Default cancel
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        //call when the form closes
        private void DeletedScanDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling here keeps a nested Close, for example one pumped by DoEvents below, from
            // running this handler a second time.
            if (_formCloseInProgress)
            {
                e.Cancel = true;
                return;
            }
            _formCloseInProgress = true;

            // A close caused by the scan finishing (DialogResult OK) skips the prompt and the
            // waits.
            if (DialogResult != DialogResult.OK)
            {
                if (ZalmeliaMessageBox.Show(this, Properties.Resources.CancelDeletedScanMessageBox_Title,
                    Properties.Resources.CancelDeletedScanMessageBox_Message,
                    ZalmeliaMessageBoxButtons.YesNo, ZalmeliaMessageBoxIcon.Question) == DialogResult.Yes)
                {
                    _closing = true;
                    timer.Stop();
                    buttonCancel.Enabled = false;
                    Win32Helper.FormMenuCloseButtonState(Handle, true);

                    // Waits in slices of DefaultThreadExitWaitMS and pumps messages in between,
                    // then gives up after DefaultThreadExitTimeoutMS even if the worker is still
                    // busy.
                    if (_worker.IsBusy)
                    {
                        int waitCount = 0;
                        while (_worker.IsBusy)
                        {
                            Application.DoEvents();
                            Thread.Sleep(Properties.Settings.Default.DefaultThreadExitWaitMS);
                            waitCount += Properties.Settings.Default.DefaultThreadExitWaitMS;
                            if (waitCount >= Properties.Settings.Default.DefaultThreadExitTimeoutMS)
                            {
                                break;
                            }
                        }
                    }

                    // Both fields are set only once ScanDeleted has reached a drive it actually
                    // checks, so before that there is no task to stop.
                    if ((_localTaskZalmeliaThread != null) && (_localTaskThread != null))
                    {
                        int waitCount = 0;
                        // The task is asked to stop first so that the Join loop below has a chance
                        // of finishing before the timeout.
                        _localTaskZalmeliaThread.Stop(true);
                        while ((_localTaskThread.ThreadState & ThreadState.Stopped) != ThreadState.Stopped)
                        {
                            Application.DoEvents();
                            _localTaskThread.Join(Properties.Settings.Default.DefaultThreadExitWaitMS);
                            waitCount += Properties.Settings.Default.DefaultThreadExitWaitMS;
                            if (waitCount >= Properties.Settings.Default.DefaultThreadExitTimeoutMS)
                            {
                                break;
                            }
                        }

                        DiagHelper.LogThreadEnd(_localTaskThread);
                        _localTaskZalmeliaThread = null;
                        _localTaskThread = null;
                    }
                    this.DialogResult = DialogResult.Cancel;
                }
                else
                {
                    // The user chose No, so the guard is reset and the form stays open.
                    _formCloseInProgress = false;
                    e.Cancel = true;
                }
            }
            _formCloseInProgress = false;
        }

        internal static string CloseFormTitle
        {
            get { return Properties.Resources.CancelDeletedScanMessageBox_Title; }
        }
    }
}

/*
 * Runs a preview purge over every known main backup index location and fills the caller's
 * dictionary with per-file-set counts of files and bytes that a real purge would remove.
 * StartPreview queues one serial per location. The 250 ms timer then starts one DeleteTask per
 * serial on its own background thread and waits for it to stop before starting the next one. The
 * task's callbacks add to the tallies, log failures, and post progress to the UI thread. When the
 * queue is empty the dialog closes with OK if anything would be removed, otherwise with Cancel
 * after a message. FormClosing stops a running task and waits for its thread before a non-OK close
 * is logged as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BackupTasks;
using ZalvoRix;
using CyveNix;
using ElvaTor;
using WelteLix.Properties;

namespace WelteLix
{
    /// <summary>
    /// This dialog performs a preview scan by running a purge scan in preview mode.
    /// </summary>
    public partial class PurgePreviewDialog : ZalmeliaBaseForm
    {
        /// <summary>
        /// Each drive gets this many progress-bar units, so the bar's Maximum is this value times
        /// the number of drives.
        /// </summary>
        private const int ProgressDrivePercent = 100;
        /// <summary>
        /// Filled by StartPreview and drained one serial per started task by timer_Tick.
        /// </summary>
        private Queue<string> _purgeSerialQueue;
        private Thread _localTaskThread;
        /// <summary>
        /// The same object as the running DeleteTask, kept under this interface so FormClosing can
        /// ask it to stop.
        /// </summary>
        private IZalmeliaThread _localTaskZalmeliaThread;
        /// <summary>
        /// Zero-based index of the drive being scanned; it starts at -1 and timer_Tick increments
        /// it before each task, so the first drive is 0.
        /// </summary>
        private int _currentProgressDrive;
        /// <summary>
        /// Set by any successful file callback; CompletePreview uses it to choose between OK and
        /// the no-files message.
        /// </summary>
        private bool _anyFilesToRemove;
        /// <summary>
        /// True only while FormClosing runs its shutdown; it makes repeated close requests get
        /// refused and keeps CompletePreview from closing again.
        /// </summary>
        private bool _formCloseInProgress;
        /// <summary>
        /// Belongs to the caller and is filled in place, so the results reach the caller through
        /// this reference.
        /// </summary>
        private Dictionary<ushort, PurgeItemInfo> _purgeInfoDictionary;

        /// <summary>
        /// Constructor
        /// </summary>
        public PurgePreviewDialog(Dictionary<ushort, PurgeItemInfo> purgeInfoDictionary)
        {
            this.InitializeComponent();
            this._purgeSerialQueue = new Queue<string>();
            this._purgeInfoDictionary = purgeInfoDictionary;
        }

        /// <summary>
        /// Starts the preview process.
        /// </summary>
        private void StartPreview()
        {
            // Clearing first keeps counts from an earlier run out of this one, because
            // FileDeletedDelegate only adds to existing entries.
            this._purgeInfoDictionary.Clear();
            List<BackupIndexLocation> knownLocations =
                UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Main);
            if (knownLocations.Count > 0)
            {
                foreach (BackupIndexLocation location in knownLocations)
                {
                    this._purgeSerialQueue.Enqueue(location.Serial);
                }

                // Start task
                this._currentProgressDrive = -1;
                this.progressBar.Minimum = 0;
                // For example, three locations give a Maximum of 300, with drive 0 using 0–100,
                // drive 1 using 100–200 and so on.
                this.progressBar.Maximum = ProgressDrivePercent * this._purgeSerialQueue.Count;
                // Starts at 1, the same lower bound that ProgressDelegate clamps to.
                this.progressBar.Value = 1;
                // No scan starts here; the first timer tick finds no thread and dequeues the first
                // serial.
                this.timer.Start();
            }
            else
            {
                // With no known locations there is nothing to preview, so the no-files message is
                // shown and the dialog closes as cancelled.
                ZalmeliaMessageBox.Show(
                    this,
                    Resources.PurgePreviewMBNoFiles_Title,
                    Resources.PurgePreviewMBNoFiles_Message,
                    ZalmeliaMessageBoxButtons.Ok,
                    ZalmeliaMessageBoxIcon.Information);
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        /// <summary>
        /// Performs all actions necessary when the preview process has completed.
        /// </summary>
        private void CompletePreview()
        {
            // The bar is filled to the end and DoEvents lets it and the wait cursor paint before
            // EndLog runs on the UI thread.
            this.progressBar.Value = this.progressBar.Maximum;
            this.Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            UserSettings.Settings.PurgeLogManager.EndLog();
            this.Cursor = Cursors.Default;
            // If FormClosing is already under way, the result and close are left to it.
            if (!this._formCloseInProgress)
            {
                if (this._anyFilesToRemove)
                {
                    this.DialogResult = DialogResult.OK;
                }
                else
                {
                    ZalmeliaMessageBox.Show(
                        this,
                        Resources.PurgePreviewMBNoFiles_Title,
                        Resources.PurgePreviewMBNoFiles_Message,
                        ZalmeliaMessageBoxButtons.Ok,
                        ZalmeliaMessageBoxIcon.Information);
                    this.DialogResult = DialogResult.Cancel;
                }
                // Close raises FormClosing, and a Cancel result there adds the cancellation entry
                // to the purge log.
                this.Close();
            }
        }

        #region *** MISCELLANEOUS METHODS ***

        /// <summary>
        /// Tallies files that would be removed and logs files that failed. 
        /// </summary>
        private void FileDeletedDelegate(
            DeleteTask.FileProgress progress,
            DeleteTask.FileFailReason reason,
            FileRecord fileRecord,
            string fullBkupPathAndFilename,
            string fullDestPathAndFilename,
            uint version,
            Exception exception)
        {
            // Called by DeleteTask for each file. Started events are ignored, Failed and Success
            // are logged, and only Success changes the tallies.
            bool logIt = false;
            LogEntrySeverity logItSeverity = LogEntrySeverity.Verbose;
            // The log entry uses the destination path, not the backup path.
            string logItPathAndFile = fullDestPathAndFilename;
            switch (progress)
            {
                case DeleteTask.FileProgress.Started:
                    logIt = false;
                    break;
                case DeleteTask.FileProgress.Failed:
                    logIt = true;
                    logItSeverity = LogEntrySeverity.Information;
                    // Failures are also written to the diagnostic log, together with the fail
                    // reason.
                    DiagHelper.LogException(
                        DiagSeverity.Information,
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Purge preview file failed: {0}, Reason: {1}",
                            logItPathAndFile,
                            reason),
                        exception);
                    break;
                case DeleteTask.FileProgress.Success:
                    logIt = true;
                    logItSeverity = LogEntrySeverity.Verbose;
                    // A file that belongs to several file sets is counted in each of them; for
                    // example, a 1000-byte file in sets 2 and 5 adds one file and 1000 bytes to
                    // both entries.
                    foreach (ushort fileSetId in fileRecord.FileSetList)
                    {
                        // An entry is created the first time a file set gets a hit, so sets with
                        // no removable files never appear.
                        if (!this._purgeInfoDictionary.ContainsKey(fileSetId))
                        {
                            this._purgeInfoDictionary.Add(fileSetId, new PurgeItemInfo(fileSetId));
                        }
                        PurgeItemInfo purgeItemInfo = this._purgeInfoDictionary[fileSetId];
                        purgeItemInfo.FileCount += 1;
                        purgeItemInfo.ByteCount += fileRecord.BackupFileSize;
                    }
                    this._anyFilesToRemove = true;
                    break;
            }
            // Any progress value not handled above leaves logIt false and writes no log entry.
            if (logIt)
            {
                // The version is cast to int for the log, and the last-write time is adjusted to
                // local time.
                UserSettings.Settings.PurgeLogManager.Log(
                    LogEntryType.File,
                    logItSeverity,
                    logItPathAndFile,
                    exception,
                    fileRecord.BackupFileSize,
                    (int) version,
                    MiscHelper.GetAdjustedLocalTime(fileRecord.LastWriteTime));
            }
        }

        /// <summary>
        /// Logs an error for a folder if it failed to be deleted. 
        /// </summary>
        private void FolderProgressDelegate(DeleteTask.FolderProgress progress, FolderRecord folderRecord, Exception exception)
        {
            // Only folder failures are acted on; all other folder progress values are ignored.
            if (progress == DeleteTask.FolderProgress.Failed)
            {
                // The folder's full path is its parent joined with the subfolder name, with any
                // trailing backslash removed.
                string logItPathAndFile = MiscHelper.RemoveLastBackslash(
                    Path.Combine(folderRecord.ParentName, folderRecord.SubfolderName));
                UserSettings.Settings.PurgeLogManager.Log(
                    LogEntryType.Folder,
                    LogEntrySeverity.Information,
                    logItPathAndFile,
                    exception,
                    0);
                DiagHelper.LogException(
                    DiagSeverity.Information,
                    string.Format(CultureInfo.InvariantCulture, "Purge preview folder progress failed for {0}", logItPathAndFile),
                    exception);
            }
        }

        /// <summary>
        /// Manages updating the progress bar during the preview process.
        /// </summary>
        private void ProgressDelegate(uint percentageComplete)
        {
            // The overall value is the drive's offset plus its percentage; for example, drive 1 at
            // 40 percent gives 100*1+40 = 140.
            int progress = ((int)ProgressDrivePercent) * this._currentProgressDrive + (int)percentageComplete;
            // BeginInvoke posts the update to the UI thread without blocking the caller.
            this.progressBar.BeginInvoke((MethodInvoker)(() =>
                                                             {
                                                                 // The value is clamped to the range 1 to Maximum;
                                                                 // with the drive index still at -1, for example, it
                                                                 // would otherwise be negative.
                                                                 if (progress < 1)
                                                                 {
                                                                     progress = 1;
                                                                 }
                                                                 if (progress > this.progressBar.Maximum)
                                                                 {
                                                                     progress = this.progressBar.Maximum;
                                                                 }
                                                                 this.progressBar.Value = progress;                                                                     
                                                             }));
        }

        #endregion

        #region *** FORM EVENT HANDLERS ***

        /// <summary>
        /// Handles the dialog Load event.
        /// </summary>
        private void PurgePreviewDialog_Load(object sender, EventArgs e)
        {
            this.Icon = Resources.ZalmeliaIcon16;
            // Scanning starts only once the form has loaded, so StartPreview can show a message
            // box over it or close it.
            this.StartPreview();
        }

        /// <summary>
        /// Handles the Cancel button Click event.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which stops any running task.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Handles the dialog FormClosing event.
        /// </summary>
        private void PurgePreviewDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close request that arrives during the shutdown wait, which DoEvents can deliver,
            // is refused.
            if (this._formCloseInProgress)
            {
                e.Cancel = true;
            }
            else
            {
                this._formCloseInProgress = true;
                // Both ways of closing are turned off while the running task is stopped.
                this.buttonCancel.Enabled = false;
                Win32Helper.FormMenuCloseButtonState(this.Handle, true);

                // Cancel the scan if not complete
                if (this._localTaskThread != null)
                {
                    // The timer is stopped first so that no tick starts another task during the
                    // wait.
                    this.timer.Stop();
                    if (this._localTaskZalmeliaThread != null)
                    {
                        // This only asks the task to stop; the loop below waits for its thread to
                        // end.
                        this._localTaskZalmeliaThread.Stop(true);
                    }
                    int totalWaitMS = 0;
                    // Each round handles pending messages, joins for DefaultThreadExitWaitMS and
                    // adds that to the total; once the total reaches DefaultThreadExitTimeoutMS an
                    // exception is thrown instead of waiting on.
                    while ((this._localTaskThread.ThreadState & ThreadState.Stopped) != ThreadState.Stopped)
                    {
                        Application.DoEvents();
                        this._localTaskThread.Join(Settings.Default.DefaultThreadExitWaitMS);
                        totalWaitMS += Settings.Default.DefaultThreadExitWaitMS;
                        if (totalWaitMS >= Settings.Default.DefaultThreadExitTimeoutMS)
                        {
                            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Failed to cancel {0} (Thread State: {1}, Zalmelia Thread State: {2})", this._localTaskThread.Name, this._localTaskThread.ThreadState, this._localTaskZalmeliaThread.GetState()));
                        }
                    }
                    // The references are cleared so later code sees no running task.
                    DiagHelper.LogThreadEnd(this._localTaskThread);
                    this._localTaskThread = null;
                    this._localTaskZalmeliaThread = null;
                }

                // Log dialog cancellation
                if (this.DialogResult != DialogResult.OK)
                {
                    UserSettings.Settings.PurgeLogManager.Log(
                        LogEntryType.DialogCancel,
                        LogEntrySeverity.Information,
                        Resources.PurgePreview_Cancelled,
                        null,
                        0);
                    UserSettings.Settings.PurgeLogManager.EndLog();
                }

                // The flag is reset once shutdown handling ends, so it only covers the shutdown
                // wait.
                this._formCloseInProgress = false;
            }
        }

        #endregion
    
        /// <summary>
        /// Runs the queued serials one at a time, one task per serial on its own thread: while a
        /// task runs nothing happens; when it ends the next serial starts, and after the last one
        /// the pass completes.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (_localTaskThread != null)
            {
                // The task is still running, so this tick does nothing and the next tick checks
                // again.
                if ((_localTaskThread.ThreadState & System.Threading.ThreadState.Stopped) != System.Threading.ThreadState.Stopped)
                {
                    return;
                }
                // The finished thread is logged and its references are dropped before the next
                // serial is considered.
                DiagHelper.LogThreadEnd(_localTaskThread);
                _localTaskThread = null;
                _localTaskZalmeliaThread = null;
            }
            if (_purgeSerialQueue == null || _purgeSerialQueue.Count == 0)
            {
                // The timer stops before CompletePreview so that it cannot run a second time.
                timer.Stop();
                CompletePreview();
                return;
            }
            string serial = _purgeSerialQueue.Dequeue();
            // This moves ProgressDelegate's offset to this drive's band of the bar.
            _currentProgressDrive++;
            BackupIndexLocation location = UserSettings.Settings.BackupIndexManager.GetLocationForSerial(serial);
            if (!UserSettings.Settings.PurgeIsDeleted && !UserSettings.Settings.BackupLCFManager.HasGroupForSerial(serial))
            {
                // As TaskLocalPurge: a drive not yet backed up gets its (empty) backup file group first.
                UserSettings.Settings.BackupLCFManager.AddLcfForDrive(serial, location.HintLetter, location.VolumeLabel);
                // The new group is saved right away, before the task that reads its path is
                // created.
                UserSettings.Settings.Save(PersistItems.BackupLCFManager);
            }
            // The same purge the background task runs (TaskLocalPurge), in size-only (preview) mode.
            DeleteTask task = new DeleteTask(false, true, true, true,
                new PurgeParams(true, !UserSettings.Settings.PurgeIsDeleted, 0, UserSettings.Settings.PurgeIsDeleted, 0),
                UserSettings.Settings.PurgeIsDeleted ? UserSettings.Settings.AllFilesInIndexGroupPath : UserSettings.Settings.BackupLCFManager.GetGroupPathForSerial(serial),
                location.IndexPath,
                location.IndexFilesPath,
                UserSettings.Settings.ZalmeliaSecrets,
                new DeleteTask.FileDeletedDelegate(FileDeletedDelegate),
                new DeleteTask.FolderProgressDelegate(FolderProgressDelegate),
                new DeleteTask.ProgressDelegate(ProgressDelegate));
            // FormClosing uses this reference to stop the task.
            _localTaskZalmeliaThread = task;
            _localTaskThread = new System.Threading.Thread(new System.Threading.ThreadStart(task.Start));
            _localTaskThread.Name = "PurgePreviewDialog.DeleteTask";
            // As a background thread it does not keep the process alive on exit.
            _localTaskThread.IsBackground = true;
            // This start log is paired with LogThreadEnd in timer_Tick or FormClosing.
            DiagHelper.LogThreadStart(_localTaskThread);
            _localTaskThread.Start();
        }
}
}

/*
 * Backs up one drive, identified by its serial, to a backup partner and then closes out that
 * partner's backup session. TaskRemoteBackup checks the local index, collects the drive label and
 * letter, and decides whether a full verify is needed. It then opens a peer connection and hands
 * the transfer to a RemoteBkupTask, whose file, folder and progress callbacks feed logging,
 * statistics and failure state. After the worker ends, CompleteTask logs the outcome and, unless
 * failed, clears the serial from the partner's pending lists. TaskRemoteBackupFinalize closes the
 * partner log, turns the session statistics into user and event-log messages, and always records
 * the connect-attempt time and unloads indexes.
 */
namespace RalbeVel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Security.AccessControl;
    using System.Collections.Specialized;

    using CyveNix;
    using WelteLix;
    using ElvaTor;
    using BackupTasks;
    using IComm;

    /// <summary>
    /// Backs up a single drive serial to a single partner. Initialize must run before CompleteTask,
    /// because only Initialize creates the worker and the proxy, and the callbacks below run while
    /// that worker is active.
    /// </summary>
    public class TaskRemoteBackup : TaskZalmeliaThreadBase
    {
        /// <summary>
        /// Drive serial; it selects the index, group, files paths and the pending-list entries. The
        /// constructor rejects null.
        /// </summary>
        private string _serial;
        /// <summary>
        /// Partner display name, read in Initialize and then used in every log and diagnostic
        /// message.
        /// </summary>
        private string _backupPartnerDisplayName;
        /// <summary>
        /// Whether the worker does a full verify. Initialize can raise it to true, but nothing here
        /// lowers it.
        /// </summary>
        private bool _runVerify;
        /// <summary>
        /// Letter that replaces the first character of source paths reported by the worker. It is
        /// the drive's real letter when drive info is found, otherwise 'C'.
        /// </summary>
        private char _mappedLetter;

        /// <summary>
        /// Rejects a null serial before storing anything. The task starts on the remote backup
        /// channel in TXConnecting mode, and Initialize switches it to Transmit only once a worker
        /// exists.
        /// </summary>
        public TaskRemoteBackup(string serial, int backupPartnerId, bool runVerify)
            : base(100, UserSettings.Settings.RemoteTaskManager.LogManager(backupPartnerId), Properties.Resources.LMRemoteBackupFailed, ZalmeliaLocalStateStage.Running)
        {
            if (serial == null)
            {
                throw new ArgumentNullException("serial");
            }

            _serial = serial;
            PartnerId = backupPartnerId;
            _runVerify = runVerify;
            ChannelId = PeerCommChannelId.ChannelRemoteBackup;
            CommsMode = TaskCommsMode.TXConnecting;
        }

        // return true if work now been done and RemoteBackupNeeded can be called again
        // optimal time to do startup check is just before initialize;
        protected override bool StartupCheck()
        {
            // Always reports that startup work is done. This task does no startup check of its
            // own.
            return true;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void Initialize()
        {
            // A task already marked failed does no index check, no connection and creates no
            // worker.
            if (Failed)
            {
                return;
            }

            // get index status on serial
            BackupIndexStatus indexStatus = UserSettings.Settings.BackupIndexManager.GetIndexStatus(_serial, false, false);
            // A bad local index stops the task before any connection is attempted. The error log
            // includes the index base path so the user can find the location, and the task is then
            // failed with no exception.
            if (BackupIndexManager.IndexStatusIsBad(indexStatus))
            {
                UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(
                    LogEntryType.Message,
                    LogEntrySeverity.Error,
                    string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.LMRemoteBackupBadIndex,
                    UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial).IndexBasePath),
                    null);
                FailFromException(null);
                return;
            }

            // get drive volume, letter to pass to partner
            string driveLabel = null;
            // Stays '\0', with a null label, when no drive info is found for the serial. The
            // partner receives these values, while _mappedLetter gets 'C' only for local display.
            char driveLetter = '\0';
            DriveInfo info = Win32Helper.GetDriveInfoForSerial(_serial);
            if (info != null)
            {
                driveLabel = info.VolumeLabel;
                // The first character of the root directory path. For example, a root of "E:\"
                // gives 'E'.
                driveLetter = info.RootDirectory.FullName[0];
                _mappedLetter = driveLetter;
            }
            else
            {
                _mappedLetter = 'C';
            }

            // Read here because the log and diagnostic messages in this method, CompleteTask and
            // the callbacks all use the display name.
            _backupPartnerDisplayName = UserSettings.Settings.BackupPartnerManager.GetPartner(PartnerId).DisplayName;

            // repair requested?
            bool repair = UserSettings.Settings.RemoteTaskManager.HasRemoteRepairSerial(PartnerId, _serial);
            // A pending repair for this serial forces a full verify, so that a damaged remote copy
            // is checked file by file. When verify is already on, nothing changes and nothing is
            // logged.
            if (repair && !_runVerify)
            {
                DiagHelper.LogMessage(
                    DiagSeverity.Diag,
                    string.Format(
                    CultureInfo.InvariantCulture,
                    "Repair allowed for squatter index {0} on partner {1}, setting full verify",
                    _serial,
                    _backupPartnerDisplayName));

                _runVerify = true;
            }

            // registy flags
            int registryFlags = UserSettings.Settings.BackupIndexManager.GetIndexRegistryInt(
                _serial,
                -1,
                BackupIndexType.Remote,
                BackupIndexRegistryId.RemoteFlags,
                0,
                0);

            // get session id
            ushort sessionId = UserSettings.Settings.GetNextSessionId();

            // connect
            StartPeerTaskResult lastResult = StartPeerTaskResult.NoResponse;
            // Any exception from StartPeerBackup is treated as no response, so
            // HandleLastConnectAttemptResult below runs on every path and gets a consistent pair
            // of values.
            try
            {
                Proxy = UserSettings.Settings.PeerCommManager.StartPeerBackup(
                    PartnerId,
                    _serial,
                    driveLabel,
                    driveLetter,
                    sessionId,
                    repair,
                    registryFlags,
                    UserSettings.Settings.BackupIndexManager.GetGuidForSerial(_serial),
                    out lastResult);
            }
            catch (Exception e)
            {
                // Both values are reset because the out result may or may not have been written
                // before the throw.
                Proxy = null;
                lastResult = StartPeerTaskResult.NoResponse;
                DiagHelper.LogException(DiagSeverity.Error, "StartPeerBackup Failed", e);
            }

            // tell parent task
            HandleLastConnectAttemptResult(
                Proxy != null,
                lastResult,
                UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId),
                _serial);

            // did someone force a remote refresh?
            if (lastResult == StartPeerTaskResult.IndexNeedsRefresh && !_runVerify)
            {
                // A refresh request from the partner also forces a full verify. Both promotions
                // must come before RemoteBkupTask is built, because _runVerify is passed to its
                // constructor.
                DiagHelper.LogMessage(
                    DiagSeverity.Diag,
                    string.Format(
                    CultureInfo.InvariantCulture,
                    "Index refresh requested for squatter index {0} by partner {1}, setting full verify",
                    _serial,
                    _backupPartnerDisplayName));

                _runVerify = true;
            }

            // have we got something to do
            if (Proxy != null)
            {
                // clear messages
                UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.BackupFailedPartner, PartnerId);
                // A live connection clears the earlier failure and repair messages for this
                // partner, so the user no longer sees warnings about a connection that now works.
                UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.RemoteRepairFailed, PartnerId);
                // This is the same message type that TaskRemoteBackupFinalize later reuses for its
                // cancelled, failed or completed message.
                UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.BackupFailedOffsite, PartnerId);

                // clear remote is current flags
                IList<BackupIndexLocation> locations = UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Local);
                // Set only when at least one location flag actually changes, so settings are saved
                // at most once and only when needed.
                bool savegfc = false;
                foreach (BackupIndexLocation location in locations)
                {
                    // Only local index locations for this serial and this partner that are still
                    // marked current are reset. Other locations and flags already false are left
                    // alone.
                    if ((location.Serial == _serial) && (location.BackupPartnerId == PartnerId) && location.RemoteIsCurrent)
                    {
                        location.RemoteIsCurrent = false;
                        savegfc = true;
                    }
                }

                // write
                if (savegfc)
                {
                    // make sure we also write the false out to the registry so
                    // we don't confuse ourselves next time this index is used
                    UserSettings.Settings.Save(PersistItems.BackupIndexManager);
                }

                // setup task
                this.ZalmeliaThread = new RemoteBkupTask(
                    false,
                    true,
                    true,
                    UserSettings.Settings.BackupLCFManager.GetGroupPathForSerial(_serial),
                    UserSettings.Settings.NoCompressGroupPath,
                    UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(_serial),
                    UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial),
                    UserSettings.Settings.ZalmeliaSecrets,
                    new RemoteBkupTask.FileBkupDelegate(this.RemoteBkupTask_FileBkupDelegate),
                    new RemoteBkupTask.FolderBkupDelegate(this.RemoteBkupTask_FolderBkupDelegate),
                    new RemoteBkupTask.ProgressDelegate(this.RemoteBkupTask_ProgressDelegate),
                    UserSettings.Settings.XDeltaPath,
                    Proxy,
                    UserSettings.Settings.PeerCommManager.GetChannel(ChannelId, PartnerId),
                    PartnerId,
                    sessionId,
                    _runVerify,
                    false,
                    null,
                    null,
                    true);

                // no thread active yet consider the task in comms mode

                // change log start message to remote log
                UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(
                    LogEntryType.Message,
                    LogEntrySeverity.Ok,
                    string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.LMRemoteBackupStarted,
                    _backupPartnerDisplayName,
                    MiscHelper.GetDriveDisplayString(_serial)),
                    null);

                // Transmit is set only after ZalmeliaThread is assigned and the start is logged.
                // On the failure branch the task stays in TXConnecting.
                this.CommsMode = TaskCommsMode.Transmit;
            }
            else
            {
                // Without a proxy there is no worker, and CompleteTask then does nothing because
                // ZalmeliaThread stays null.
                Failed = true;
            }
        }

        /// <summary>
        /// Does nothing when Initialize created no worker. Otherwise it logs one of three outcomes
        /// and, unless the task failed, removes the serial from the partner's pending lists.
        /// </summary>
        protected override void CompleteTask()
        {
            if (ZalmeliaThread != null)
            {
                // A worker exception is first checked for a disk-full reply from the peer, which
                // gets its own error message. Every other exception is logged as an interruption.
                if (ZalmeliaThread.LastException != null)
                {
                    // check for disk full failure
                    RemoteBkupTask bkupTask = ZalmeliaThread as RemoteBkupTask;
                    // The cast to RemoteBkupTask relies on Initialize being the only place
                    // ZalmeliaThread is assigned, always with a RemoteBkupTask.
                    if (bkupTask.LastPeerResponse == ICommTx.SendFileResult.FailureDiskFull)
                    {
                        // pretty cut and dried, user kicks sand
                        UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(
                            LogEntryType.Message,
                            LogEntrySeverity.Error,
                            string.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.LMRemoteBackupOutOfDiskSpace,
                            _backupPartnerDisplayName),
                            null);
                    }
                    else
                    {
                        // Logged as a warning rather than an error, with the worker's exception
                        // attached.
                        UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(
                            LogEntryType.Message,
                            LogEntrySeverity.Warning,
                            string.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.LMRemoteBackupInterrupted,
                            _backupPartnerDisplayName,
                            MiscHelper.GetDriveDisplayString(_serial)),
                            ZalmeliaThread.LastException);
                    }
                }
                else
                {
                    // A worker with no exception counts as completed. Callbacks may still have set
                    // Failed, and the check below handles that.
                    UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(
                        LogEntryType.Message,
                        LogEntrySeverity.Ok,
                        string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.LMRemoteBackupCompleted,
                        _backupPartnerDisplayName,
                        MiscHelper.GetDriveDisplayString(_serial)),
                        null);
                }

                // clear remote to do?
                if (!Failed)
                {
                    // The backup, broken and repair entries for this serial are removed together
                    // and then saved. A failed task keeps all three, so the next attempt picks the
                    // serial up again.
                    UserSettings.Settings.RemoteTaskManager.RemoveRemoteBackupSerial(PartnerId, _serial);
                    UserSettings.Settings.RemoteTaskManager.RemoveRemoteBrokenSerial(PartnerId, _serial);

                    // remove repair as well
                    UserSettings.Settings.RemoteTaskManager.RemoveRemoteRepairSerial(PartnerId, _serial);

                    UserSettings.Settings.Save(PersistItems.RemoteTaskManager);
                }
            }
        }

        /// <summary>
        /// Combines serial and partner id with invariant formatting. For example, serial "AB12"
        /// with partner 7 gives "Remote backup task for AB12,7".
        /// </summary>
        public override string Name
        {
            get { return string.Format(CultureInfo.InvariantCulture, @"Remote backup task for {0},{1}", _serial, PartnerId); }
        }

        /// <summary>
        /// Worker callback for each file. It translates the source path, writes a diagnostic on
        /// failure, skips communication errors and remote aborts, then reports progress, logs the
        /// file and updates statistics or fails the task.
        /// </summary>
        private void RemoteBkupTask_FileBkupDelegate(RemoteBkupTask.FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize)
        {
            // translate file name
            string text;
            // The first character of the path, its drive letter, is replaced with _mappedLetter.
            // For example, "X:\docs\a.txt" with 'E' mapped becomes "E:\docs\a.txt". A null or
            // empty path passes through unchanged.
            if (!String.IsNullOrEmpty(fullSrcPathAndFilename))
            {
                text = _mappedLetter + fullSrcPathAndFilename.Substring(1);
            }
            else
            {
                text = fullSrcPathAndFilename;
            }

            // The diagnostic is written before the communication-error filter, so even
            // communication failures leave a diagnostic record.
            if (progress == RemoteBkupTask.FileProgress.Failed)
            {
                DiagHelper.LogException(
                    DiagSeverity.Error,
                    string.Format(
                    CultureInfo.InvariantCulture,
                    @"RemoteBkupTask_FileBkupDelegate Failed: Src={0}, Dst={1}",
                    text,
                    fullBkupPathAndFilename),
                    exception);
            }

            // Ignore any communications errors
            if (MiscHelper.ExceptionContainsZalmeliaCommsType(exception))
            {
                // Communication errors are not reported as file results and do not fail the task
                // here. Connection failures are left to the task's comms handling.
                return;
            }

           // Once the remote side has aborted, later file results are dropped, so they do not add
           // progress or failures.
           if (RemoteAborted)
            {
                return;
            }

            // Progress is reported for every state that reaches this line. Only Success and Failed
            // also write to the partner log below.
            ReportFileProgress(TaskCommon.TranslateProgress(progress), text, filesize, exception);

            switch (progress)
            {
                case RemoteBkupTask.FileProgress.Success:
                    // A successful file goes into the partner log with its size and is added to
                    // the partner's backup statistics. TaskRemoteBackupFinalize later reads those
                    // statistics as the session totals.
                    UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(
                        LogEntryType.File,
                        LogEntrySeverity.Ok,
                        text,
                        null,
                        filesize);

                    UserSettings.Settings.BackupStats.RecordFile(PartnerId, filesize);
                    break;
                // One failed file is logged with its exception, but the task is failed with a null
                // exception. Any single file failure therefore fails the whole backup.
                case RemoteBkupTask.FileProgress.Failed:
                    UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(
                        LogEntryType.File,
                        LogEntrySeverity.Error,
                        text,
                        exception,
                        filesize);

                    // failed
                    FailFromException(null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Folder counterpart of the file callback. It uses the same path translation, the same
        /// filtering and the same order of steps, but it records no statistics.
        /// </summary>
        private void RemoteBkupTask_FolderBkupDelegate(RemoteBkupTask.FolderProgress progress, string folder, Exception exception)
        {
            // translate folder name
            string text;
            // Same drive-letter substitution as for files. For example, "X:\docs" with 'E' mapped
            // becomes "E:\docs".
            if (!String.IsNullOrEmpty(folder))
            {
                text = _mappedLetter + folder.Substring(1);
            }
            else
            {
                text = folder;
            }

            // Logged before filtering, as in the file callback, so communication failures also
            // appear in diagnostics.
            if (progress == RemoteBkupTask.FolderProgress.Failed)
            {
                DiagHelper.LogMessage(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, @"RemoteBkupTask_FolderBkupDelegate Failed: {0}, {1}", text, exception));
            }


            // Ignore any communications errors
            if (MiscHelper.ExceptionContainsZalmeliaCommsType(exception))
            {
                return;
            }

           if (RemoteAborted)
            {
                return;
            }

            ReportFolderProgress(TaskCommon.TranslateProgress(progress), text, exception);

            // Unlike the file path, a folder failure passes its exception on to FailFromException.
            // The folder log entry uses a size of 0.
            if (progress == RemoteBkupTask.FolderProgress.Failed)
            {
                UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(
                    LogEntryType.Folder,
                    LogEntrySeverity.Error,
                    text,
                    exception,
                    0);

                // failed
                FailFromException(exception);
            }
        }

        /// <summary>
        /// Forwards the worker's percentage unchanged. The cast to int keeps every value that fits
        /// in an int.
        /// </summary>
        private void RemoteBkupTask_ProgressDelegate(uint percentageComplete)
        {
            ReportProgress((int)percentageComplete);
        }
    }

    /// <summary>
    /// Runs at the finalize stage for a partner after its backup tasks. It turns the recorded
    /// outcome into logs, statistics, user messages and saved schedule state.
    /// </summary>
    public class TaskRemoteBackupFinalize : TaskSimpleBase
    {
        /// <summary>
        /// When true, a clean finish records the verify time and clears the verify request. When
        /// false, the verify schedule is left untouched.
        /// </summary>
        private bool _runVerify;

        public TaskRemoteBackupFinalize(int backupPartnerId, bool runVerify)
            : base(backupPartnerId, UserSettings.Settings.RemoteTaskManager.LogManager(backupPartnerId), Properties.Resources.LMRemoteBackupFailed, ZalmeliaLocalStateStage.Finalize)
        {
            _runVerify = runVerify;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        protected override void DoWork()
        {
            // Starts with State, and RemoteTaskManager is OR'd in where needed. The finally block
            // saves everything collected, whichever path is taken.
            PersistItems save = PersistItems.State;

            // The try/finally makes sure the connect-attempt time, the save and the index unload
            // happen even after an early return or an exception.
            try
            {
                // hurry statistics save
                UserSettings.Settings.BackupStats.SaveIfNeeded();

                // A cancel writes a warning and closes the log, then always goes on to the
                // statistics and message steps below.
                if (Cancelled)
                {
                    UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(
                        LogEntryType.Message,
                        LogEntrySeverity.Warning,
                        Properties.Resources.LMRemoteBackupCancelled,
                        null);

                    UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).CloseCurrentLog();
                }
                else
                {
                    // store log on disk
                    UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).CloseCurrentLog();

                    // communications failure leaves entry for next attempt
                    if (Failed && !NonCommsFailed)
                    {
                        // A failure caused only by communication returns here, after the log is
                        // closed. The pending entries, messages and statistics stay as they are
                        // for the next attempt, and the finally block still runs.
                        return;
                    }

                    // don't clear if remote aborted (user data missing)
                    // don't touch 'last done' time, we want to have another go as soon as
                    // the user fixes the problem.
                    // don't clear remote to do list, we will use it again when things get back to normal
                    if (Failed && RemoteAborted)
                    {
                        // Reached only for a non-communication failure. A remote abort also leaves
                        // everything pending, while other failures go on to the failure messages.
                        return;
                    }
                }

                // get partner's name
                string partner = UserSettings.Settings.BackupPartnerManager.GetPartner(PartnerId).DisplayName;

                // end log process
                UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).EndLog();

                // get / clear stats to log file
                long sessionFiles = 0;
                long sessionBytes = 0;
                long totalFiles = 0;
                long totalBytes = 0;

                // Session counts are read before ResetSession clears them. Messages and the
                // partner report therefore show this session's files and bytes along with the
                // running totals.
                BackupPartnerStats stats = UserSettings.Settings.BackupStats.GetPartnerStats(PartnerId);
                sessionFiles = stats.SessionBackupFiles;
                sessionBytes = stats.SessionBackupBytes;
                totalFiles = stats.Files;
                totalBytes = stats.Bytes;

                // Session counters are cleared on every path that reaches this point, so the next
                // session starts from zero.
                UserSettings.Settings.BackupStats.ResetSession(PartnerId);

                // Cancelling clears all remote backup work queued for this partner and posts a
                // normal-priority notice.
                if (Cancelled)
                {
                    // adjust task list
                    UserSettings.Settings.RemoteTaskManager.ClearRemoteBackup(PartnerId);
                    save |= PersistItems.RemoteTaskManager;

                    UserSettings.Settings.UserMessageManager.AddCustomMessage(
                        UserMessagePriority.Normal,
                        UserMessageType.BackupFailedOffsite,
                        Properties.Resources.UMRemoteBackupCancelledTitle,
                        String.Format(
                        CultureInfo.CurrentCulture,
                        @Properties.Resources.UMRemoteBackupCancelledText,
                        partner),
                        string.Empty,
                        Properties.Resources.UMRemoteBackupLog,
                        PartnerId);

                    DiagHelper.LogMessageToSysEventLog(
                        String.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.ELMRemoteBackupCancelled,
                        partner,
                        sessionFiles,
                        MiscHelper.GetSizeString(sessionBytes, 2)),
                        System.Diagnostics.EventLogEntryType.Information);
                }
                else if (Failed)
                {
                    // anything on the bad list?
                    StringCollection badList = UserSettings.Settings.RemoteTaskManager.GetRemoteBrokenSerials(PartnerId);
                    // When any serial is still listed as broken, the user sees a repair message
                    // instead of a generic failure, and the generic failure message is removed.
                    // The else branch does the reverse.
                    if (badList.Count > 0)
                    {
                        // show specific bad index message
                        UserSettings.Settings.UserMessageManager.AddCustomMessage(
                            UserMessagePriority.High,
                            UserMessageType.RemoteRepairFailed,
                            Properties.Resources.UMRemoteBackupFailedTitle,
                            string.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.UMRemoteBackupFailedBadIndexText,
                            partner),
                            string.Empty,
                            Properties.Resources.UMRepairRemoteLocation,
                            PartnerId);

                        // clear any communicatiosn failed message
                        UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.BackupFailedOffsite, PartnerId);
                    }
                    else
                    {
                        // No broken serials, so a generic failure is shown and any earlier
                        // bad-index message is removed.
                        UserSettings.Settings.UserMessageManager.AddCustomMessage(
                            UserMessagePriority.High,
                            UserMessageType.BackupFailedOffsite,
                            Properties.Resources.UMRemoteBackupFailedTitle,
                            String.Format(
                            CultureInfo.CurrentCulture,
                            Properties.Resources.UMRemoteBackupFailedText,
                            partner),
                            string.Empty,
                            Properties.Resources.UMRemoteBackupLog,
                            PartnerId);

                        // clear any bad index message
                        UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.RemoteRepairFailed, PartnerId);
                    }

                    DiagHelper.LogMessageToSysEventLog(
                        string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.ELMRemoteBackupFailed,
                        partner,
                        sessionFiles,
                        MiscHelper.GetSizeString(sessionBytes, 2)),
                        System.Diagnostics.EventLogEntryType.Information);
                }
                // clear global backup and verify pending?
                else if (!UserSettings.Settings.RemoteTaskManager.RemoteBackupNeeded(PartnerId))
                {
                    // debug
                    DiagHelper.LogMessage(DiagSeverity.Diag, "Remote backup and check deleted complete");

                    // Reached only when the task was not cancelled, did not fail and the partner
                    // has no remote backup left to do. While work remains, none of these
                    // completion steps run.
                    UserSettings.Settings.AnyRemoteBackupCompleted = true;

                    // backup may not have run verify this time
                    if (_runVerify)
                    {
                        // set verify timer and clear flags
                        UserSettings.Settings.RemoteTaskManager.SetLastVerifyTime(PartnerId, DateTime.Now);
                        // Verify bookkeeping is updated only when this run actually verified, so a
                        // run without verify does not reset the verify schedule.
                        UserSettings.Settings.RemoteTaskManager.SetVerifyRequested(PartnerId, false);
                        save |= PersistItems.RemoteTaskManager;
                    }

                    UserSettings.Settings.UserMessageManager.AddCustomMessage(
                        UserMessagePriority.Normal,
                        UserMessageType.BackupFailedOffsite,
                        Properties.Resources.UMRemoteBackupCompleteTitle,
                        String.Format(
                        CultureInfo.CurrentCulture,
                        @Properties.Resources.UMRemoteBackupCompleteText,
                        partner),
                        string.Empty,
                        Properties.Resources.UMRemoteBackupLog,
                        PartnerId);

                    DiagHelper.LogMessageToSysEventLog(
                        String.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.ELMRemoteBackupCompleted,
                        partner,
                        sessionFiles,
                        MiscHelper.GetSizeString(sessionBytes, 2)),
                        System.Diagnostics.EventLogEntryType.Information);

                    // tell partner
                    if (UserSettings.Settings.SendStatsToAccount)
                    {
                        // Sends the session and total counts to the partner manager only when the
                        // user has turned on sending statistics.
                        UserSettings.Settings.BackupPartnerManager.BackupComplete(
                            PartnerId,
                            sessionFiles,
                            sessionBytes,
                            totalFiles,
                            totalBytes);
                    }
                }
            }
            finally
            {
                // setup for next attempt
                UserSettings.Settings.RemoteTaskManager.SetLastConnectAttemptTime(PartnerId, DateTime.Now);
                // The attempt time is recorded on every outcome, including early returns.
                // RemoteTaskManager is therefore always part of this save.
                save |= PersistItems.RemoteTaskManager;
                UserSettings.Settings.Save(save);

                // Clear loaded indexes before next backup (release time check).
                UserSettings.Settings.BackupIndexManager.UnloadAll();
            }
        }

        public override string Name
        {
            // Built from the partner id with invariant formatting. For example, id 7 gives
            // "Completing Remote Backup to 7".
            get { return @"Completing Remote Backup to " + PartnerId.ToString(CultureInfo.InvariantCulture); }
        }
    }
}

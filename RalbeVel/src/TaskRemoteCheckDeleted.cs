using System;
using System.IO;
using System.Collections.Generic;
using System.Management;
using System.Globalization;

using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

using WelteLix;
using CyveNix;

using ElvaTor;
using PelteRel;
using System.Diagnostics;

namespace RalbeVel
{
    // A remote check deleted task executes a backup from us, and handles files and folders that are in the remote backup
    // but deleted from the local hard disk.
    public class TaskRemoteCheckDeleted : TaskZalmeliaThreadBase
    {
#region Private state

        /// <summary>
        /// Drive serial used as the key for every index, location and task queue lookup in this
        /// task; set once in the constructor and never null.
        /// </summary>
        private string _serial;
        private string _backupPartnerDisplayName;

        // The filesystem may be mapped to a different letter in Windows PE, so keep a note of the original letter
        // so we can convert from X: to the original drive letter when sending to the remote
        private char _mappedLetter;

#endregion
#region Task

        /// <summary>
        /// The serial is required because every later lookup is keyed on it; a null serial fails at
        /// construction rather than at Initialize.
        /// </summary>
        public TaskRemoteCheckDeleted(string serial, int backupPartnerId)
            : base(10, UserSettings.Settings.RemoteTaskManager.LogManager(backupPartnerId), Properties.Resources.LMRemoteCheckDeletedFailed, ZalmeliaLocalStateStage.Initialize)
        {
            if (serial == null) throw new ArgumentNullException("serial");

            _serial = serial;

            // work out which remote we are executing this task for, passed in as a parameter
            PartnerId = backupPartnerId; 
        
            // use the remote check deleted channel
            ChannelId = PeerCommChannelId.ChannelRemoteCheckDeleted; 

            // we want to indicate that we are sending a file
            CommsMode = TaskCommsMode.TXConnecting;
        }

        // Any checks that have to be done before the task even starts (overriden from the base). 
        protected override bool StartupCheck()
        {
            // We are going to try to connect. If that fails, the connection will be retried in the background,
            // so as long as we are not aborted, return true
            return true;
        }

        /// <summary>
        /// Initialize - called when the task is started, before calling ThreadProc.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void Initialize()
        {
            // Check that the index is in good state - if it is not, the
            // logic of this task is likely to go wrong and it would be bad to upload files to 
            // the remote when an index is not ok.
            BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(_serial, false, false);

            // A bad index ends the task here, before any connection is tried, so Proxy and
            // ZalmeliaThread stay unset and CompleteTask logs nothing and leaves the queue entry
            // in place.
            if (BackupIndexManager.IndexStatusIsBad(status))
            {
                UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Error,
                    string.Format(CultureInfo.CurrentCulture, Properties.Resources.LMRemoteCheckDeletedBadIndex,
                        UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial).IndexBasePath), null, 0);

                // FailFromException is given null because there is no exception, only the bad
                // index status.
                FailFromException(null);
                return;
            }

            // We need the backup volume label so that we can match it to the same volume on the remote ready to 
            // make a backup comparision
            string volumeLabel = null;
            // '\0' is what gets sent to the remote when the drive for this serial cannot be found
            // locally.
            char remoteDriveLetter = '\0';

            DriveInfo drive = Win32Helper.GetDriveInfoForSerial(_serial);

            if (drive != null)
            {
                volumeLabel = drive.VolumeLabel;
                // Only the first character of the root path is taken, so a root of "D:\" gives
                // 'D'.
                remoteDriveLetter = drive.RootDirectory.FullName[0];

                // While the drive is visible its letter is the one used to rewrite paths in the
                // progress callbacks.
                _mappedLetter = remoteDriveLetter;
            }
            else
            {
                // drive not available, so it must be the USB drive in Windows PE with the original drive letter C:
                _mappedLetter = 'C';
            }

            // cache the remote name for logging purposes
            _backupPartnerDisplayName = UserSettings.Settings.BackupPartnerManager.GetPartner(PartnerId).DisplayName;
        
            // We need to ask the remote to rebuild its index for this task
            bool option1 = UserSettings.Settings.RemoteTaskManager.HasRemoteRepairSerial(PartnerId, _serial);

            // Starts as the error result so that an exception thrown before the out value is set
            // still reports an error.
            StartPeerTaskResult peerTaskResult = StartPeerTaskResult.NoResponse;

            ushort sessionId = UserSettings.Settings.GetNextSessionId();

            // Proxy is NULL if we couldn't complete initialization, otherwise is valid
            try
            {
                // Any exception leaves Proxy null, which sends the task down the failure branch
                // below instead of throwing out of Initialize.
                Proxy = UserSettings.Settings.PeerCommManager.StartPeerCheckDeleted(PartnerId, _serial, volumeLabel, remoteDriveLetter, sessionId, 
                    option1, UserSettings.Settings.BackupIndexManager.GetGuidForSerial(_serial), out peerTaskResult);

                DiagHelper.LogMessage(DiagSeverity.Debug, "StartPeerTaskResult: " + peerTaskResult.ToString());
            }
            catch (Exception ex)
            {
                Proxy = null;
                peerTaskResult = StartPeerTaskResult.NoResponse;

                DiagHelper.LogException(DiagSeverity.Error, "StartPeerCheckDeleted Failed", ex);
            }

            // Called on success and failure alike, so both outcomes go through one place before
            // the Proxy check.
            HandleLastConnectAttemptResult(Proxy != null, peerTaskResult, UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId), _serial);

            // The remaining setup runs only with a live proxy; without one, ZalmeliaThread stays
            // null and CompleteTask logs nothing.
            if (Proxy != null)
            {
                // Some more stuff might not have been set yet - do them now
                UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.PeerCommFailed, PartnerId);
                // Messages from earlier connection failures are cleared now that a connection has
                // been made.
                UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.RemoteBadPublicKey, PartnerId);
                UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.RemoteBadConnectionSetup, PartnerId);

                // we have successfully completed the initialisation. We need to check if the index location is already marked as current for 
                // the remote, and clear it as any rebuild earlier in the day invalidates the sync
                List<BackupIndexLocation> locations = UserSettings.Settings.BackupIndexManager.GetKnownLocations(BackupIndexType.Remote);

                // Tracks whether any flag actually changed, so settings are saved only when
                // needed.
                bool locationChanged = false;

                foreach (BackupIndexLocation location in locations)
                {
                    // Only the location matching both this serial and this partner loses its
                    // current flag; other partners' copies of the same drive are left alone.
                    if ((location.Serial == _serial) && (location.BackupPartnerId == PartnerId) && location.RemoteIsCurrent)
                    {
                        location.RemoteIsCurrent = false;
                        locationChanged = true;
                    }
                }

                // only save if we have to.
                if (locationChanged)
                {
                    UserSettings.Settings.Save(PersistItems.BackupIndexManager);
                }

                // now initialise the task on success
                ZalmeliaThread = new BackupTasks.RemoteCheckDeletedTask(true, /* parallel check deleted */
                                                                true, /* double checking space */
                                                                UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(_serial), 
                                                                UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial),
                                                                UserSettings.Settings.ZalmeliaSecrets,
                                                                new BackupTasks.RemoteCheckDeletedTask.FileBkupDelegate(RemoteCheckDeletedTask_FileBkupDelegate),
                                                                new BackupTasks.RemoteCheckDeletedTask.FolderBkupDelegate(RemoteCheckDeletedTask_FolderBkupDelegate),
                                                                new BackupTasks.RemoteCheckDeletedTask.ProgressDelegate(RemoteCheckDeletedTask_ProgressDelegate),
                                                                Proxy, UserSettings.Settings.PeerCommManager.GetChannel(ChannelId, PartnerId), PartnerId, 
                                                                UserSettings.Settings.RemoteCheckDeletedMinRecords, sessionId);

                UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Ok,
                    String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMRemoteCheckDeletedStarted, 
                    _backupPartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), null, 0);


                // we can now expect to receive messages of various types
                this.CommsMode = TaskCommsMode.Transmit;

                // The stage is reported only after the thread is created and the comms mode
                // widened.
                this.ReportStage(ZalmeliaLocalStateStage.CheckDeleted);
            }
            else
            {
                // Marked failed without throwing, so CompleteTask leaves the serial queued for a
                // later retry.
                this.Failed = true;
            }

        }

        // Tidy up on task completion
        protected override void CompleteTask()
        {
            // No worker thread means Initialize failed, so there is nothing to log and the queue
            // entry is kept.
            if (ZalmeliaThread != null)
            {
                if (ZalmeliaThread.LastException == null)
                {
                    UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Ok,
                        String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMRemoteCheckDeletedCompleted,
                        _backupPartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), null, 0);
                }
                else
                {
                    UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Warning,
                        String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMRemoteCheckDeletedInterrupted, 
                        _backupPartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), ZalmeliaThread.LastException, 0);
                }

                // If the task has failed, leave it in the list so it can be tried again later, otherwise remove it
                if (!Failed)
                {
                    // The serial leaves the queue only when the task did not fail, and the queue
                    // is saved right away so the removal survives a restart.
                    UserSettings.Settings.RemoteTaskManager.RemoveRemoteCheckDeletedSerial(PartnerId, _serial);
                    UserSettings.Settings.Save(PersistItems.RemoteTaskManager);
                }
            }
        }


        public override string Name
        {
            get
            {
                // Invariant culture keeps the name the same on every locale.
                return String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Remote check deleted task for {0},{1}", _serial, PartnerId);
            }
        }


#endregion
#region Remote Check deleted task events

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void RemoteCheckDeletedTask_FileBkupDelegate(
            BackupTasks.RemoteCheckDeletedTask.FileProgress success, string fullSrcPathAndFilename, string fullBkupPathAndFilename,
            Exception exception, long filesize, uint version)
        {
            // Here we modify the filename to show the drive letter of the filesystem at the remote - which may be different to C: here in Windows PE
            // Theoritically the file filter won't be applied, so we can ony ever be updating a file where the drive letter has been mapped to something different to C
            string fullSrcPathAndFilenameWithRemoteLetter;

            if (!String.IsNullOrEmpty(fullSrcPathAndFilename))
            {
                // Only the first character is swapped for the recorded drive letter; the rest of
                // the path is kept, so "X:\a\b.txt" with 'D' recorded becomes "D:\a\b.txt".
                fullSrcPathAndFilenameWithRemoteLetter = _mappedLetter + fullSrcPathAndFilename.Substring(1);
            }
            else
            {
                // A null or empty path is passed through unchanged, since Substring(1) would fail
                // on it.
                fullSrcPathAndFilenameWithRemoteLetter = fullSrcPathAndFilename;
            }

            // log the file that failed
            if (success == BackupTasks.RemoteCheckDeletedTask.FileProgress.Failed)
            {
                // Written to the diagnostic log before the comms and abort checks, so a failure is
                // recorded even when the handler returns early.
                DiagHelper.LogMessage(DiagSeverity.Error,
                    String.Format(CultureInfo.InvariantCulture, "RemoteCheckDeletedTask_FileBkupDelegate failed: {0}, {1}, {2}, {3}, {4}", 
                    fullSrcPathAndFilenameWithRemoteLetter, fullBkupPathAndFilename, exception, filesize, version));
            }

            // don't do anything if we have been cancelled or we are Aborting already
            // We are checking for this because we were having deadlock problems where when some exception occurred as we
            // were aborting, it was trying to abort once more
            if (MiscHelper.ExceptionContainsZalmeliaCommsType(exception))
            {
                return;
            }

            // Once the remote has aborted, progress and failures are no longer reported.
            if (this.RemoteAborted)
            {
                return;
            }

            ReportFileProgress(TaskCommon.TranslateProgress(success), fullSrcPathAndFilenameWithRemoteLetter, filesize, exception);

            if (success == BackupTasks.RemoteCheckDeletedTask.FileProgress.Failed)
            {
                // Only FileFailed is logged as a backup error and fails the task; every other
                // progress value just updates progress.
                UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message,
                    LogEntrySeverity.Error, fullSrcPathAndFilenameWithRemoteLetter, exception, filesize);

                // an aborting exception will usually have caused existing failures elsewhere - for example if
                // a folder was being sent and this folder doesn't exist any more, the file send will be aborted due to 
                // PeerCommAbortedException - we don't want to lock out BbClient with that though, as it actually succeeded.
                FailFromException(exception);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void RemoteCheckDeletedTask_FolderBkupDelegate(BackupTasks.RemoteCheckDeletedTask.FolderProgress progress, string folder, Exception exception)
        {
            // Here we modify the foldername to show the drive letter of the filesystem at the remote - which may be different to C: here in Windows PE
            // Theoritically the file filter won't be applied, so we can ony ever be updating a file where the drive letter has been mapped to something different to C
            string folderWithRemoteLetter;

            if (!String.IsNullOrEmpty(folder))
            {
                // Same first-letter replacement as for files, so a folder path shows the drive
                // letter recorded for the remote.
                folderWithRemoteLetter = _mappedLetter + folder.Substring(1);
            }
            else
            {
                folderWithRemoteLetter = folder;
            }

            // log the folder that failed
            if (progress == BackupTasks.RemoteCheckDeletedTask.FolderProgress.Failed)
            {
                DiagHelper.LogMessage(DiagSeverity.Error,
                    String.Format(CultureInfo.InvariantCulture, "RemoteCheckDeletedTask_FolderBkupDelegate failed: {0}, {1}", 
                    folderWithRemoteLetter, exception));
            }

            // don't do anything if we have been cancelled or we are Aborting already
            // We are checking for this because we were having deadlock problems where when some exception occurred as we
            // were aborting, it was trying to abort once more
            if (MiscHelper.ExceptionContainsZalmeliaCommsType(exception))
            {
                return;
            }

            if (this.RemoteAborted)
            {
                return;
            }
            
            ReportFolderProgress(TaskCommon.TranslateProgress(progress), folderWithRemoteLetter, exception);

            // Only FolderFailed is logged and fails the task; the size passed to the log is 0
            // because a folder has none.
            if (progress == BackupTasks.RemoteCheckDeletedTask.FolderProgress.Failed)
            {
                UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message,
                    LogEntrySeverity.Error, folderWithRemoteLetter, exception, 0);

                // an aborting exception will usually have caused existing failures elsewhere - for example if
                // a folder was being sent and this folder doesn't exist any more, the file send will be aborted due to 
                // PeerCommAbortedException - we don't want to lock out BbClient with that though, as it actually succeeded.
                FailFromException(exception);
            }
        }

        // The progress receiver also provides totals so that the 'average file size' or other clues can be used to work out the time remaining.
        private void RemoteCheckDeletedTask_ProgressDelegate(uint percentageComplete)
        {
            // The value is passed on as it is, with no check that it is at most 100.
            ReportProgress((int)percentageComplete);
        }

#endregion

    }
}

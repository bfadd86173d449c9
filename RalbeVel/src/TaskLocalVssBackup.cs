/*
 * Runs a shadow-copy backup of one drive, identified by its serial, through the native
 * local-backup component reached via UserSettings.Settings.CsConn. Initialize checks whether the
 * shadow group for that serial has entries to back up, tests the preconditions, waits for any
 * other local backup to finish and works out a disk-space quota. It then starts
 * DortaVikLocalBackup, with callbacks that DortaVikLocalBkupCallbacks routes back to this task.
 * The file and folder delegates report progress, enforce the quota and fail the task on errors.
 * CompleteTask later uses _vssNeeded and ZalmeliaThread to log the result, and on success it
 * empties the shadow group.
 */
namespace RalbeVel {
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Threading;
	using System.Windows.Forms;
    using BackupTasks;
	using WelteLix;
    using CyveNix;
    using PelteRel;
    using ElvaTor;
    
	public class TaskLocalVssBackup : TaskZalmeliaThreadBase {
		private string _serial;
		/// <summary>
		/// Bytes this task may still write: free space minus the reserved MinFreeDriveSpacePercent
		/// share, then reduced by the size of each started file in BkupTask_FileDelegate.
		/// </summary>
		private long _taskDriveQuota;
        /// <summary>
        /// Wrapper whose members are passed to Initialise and to
        /// ZalmeliaThread.StateChangeDelegate, and which routes those calls back to this task's
        /// delegates.
        /// </summary>
        private DortaVikLocalBkupCallbacks _backupCallbacks;

        /// <summary>
        /// True only when the shadow group for _serial exists and is not empty; CompleteTask does
        /// nothing unless it is set.
        /// </summary>
        private bool _vssNeeded;
		
        public TaskLocalVssBackup(string serial) 
            : base(10, UserSettings.Settings.BackupLogManager, Properties.Resources.LMShadowBackupFailed, ZalmeliaLocalStateStage.Running) {
			// A null serial is rejected at construction because every later lookup is keyed by it.
			if (serial == null) {
				throw new ArgumentNullException("serial");
			}

			ServiceTask = true;
			_serial = serial;
		}

        /// <summary>
        /// Nothing is checked here; every precondition is tested in Initialize, where a failure can
        /// be logged against the drive.
        /// </summary>
        protected override bool StartupCheck() {
            return true;
        }
        
        protected override void Initialize() {
            // Starts false, so with no pending group Initialize does nothing and leaves
            // ZalmeliaThread unset.
            _vssNeeded = false;
            if (UserSettings.Settings.ShadowLCFManager.HasGroupForSerial(_serial) 
                && !UserSettings.Settings.ShadowLCFManager.GetGroupForSerial(_serial).IsEmpty()) {
                _vssNeeded = true;
                // The group is saved before the checksum and the Initialise call below, which both
                // take the group by its path.
                UserSettings.Settings.Save(PersistItems.ShadowLCFManager);
            }

            if (_vssNeeded) {
                // The stage stays PrepareForVSS until the first file or folder callback switches
                // it to Running.
                ReportStage(ZalmeliaLocalStateStage.PrepareForVSS);

                // Each failed precondition logs its own error and fails the task with no
                // exception. It then returns before the service is started, so ZalmeliaThread
                // stays unset.
                if (!UserSettings.Settings.IsDortaVikAlive()) {
                    UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, Properties.Resources.LMShadowBackupNoService, null, 0);
                    FailFromException(null);
                    return;
                }

                // A null result means no drive with this serial is currently present.
                DriveInfo driveInfo = Win32Helper.GetDriveInfoForSerial(_serial);
                if (driveInfo == null) {
                    UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMShadowBackupMissingDrive, MiscHelper.GetSerialDisplayString(_serial)), null, 0);
                    FailFromException(null);
                    return;
                }

                BackupIndexStatus backupIndexStatus = UserSettings.Settings.BackupIndexManager.GetIndexStatus(_serial, false, false);
                if (BackupIndexManager.IndexStatusIsBad(backupIndexStatus)) {
                    UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMShadowBackupBadIndex, UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial).IndexBasePath), null, 0);
                    FailFromException(null);
                    return;
                }

                // Polls every 250 ms until no other local backup is running. A cancel during the
                // wait clears the request, marks the task cancelled and returns with
                // ZalmeliaThread unset, so CompleteTask logs nothing.
                while (UserSettings.Settings.CsConn.DortaVikCtrl.IsLocalBkupTaskRunning()) {
                    if (CancelRequested) {
                        CancelRequested = false;
                        Cancelled = true;

                        return;
                    }

                    Thread.Sleep(250);
                }

                // Only warns the user when a VSS service is missing or disabled; the backup goes
                // ahead either way.
                CheckVSSServices();

                UserSettings.Settings.BackupIndexManager.UnloadAll();

                DriveInfo fileDriveInfo = new DriveInfo(UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial));
                // Example: with MinFreeDriveSpacePercent 5, a 500 GB drive with 60 GB free gives a
                // quota of 60 - 500 × 0.05 = 35 GB. If free space is already below the reserve,
                // the quota starts at or below zero and the first started file is refused.
                float drivePercent = UserSettings.Settings.MinFreeDriveSpacePercent / 100.0f;

                _taskDriveQuota = fileDriveInfo.AvailableFreeSpace - (long)(fileDriveInfo.TotalSize * drivePercent);

                _backupCallbacks = new DortaVikLocalBkupCallbacks();
                _backupCallbacks.RegisterCallbacks(this.BkupTask_FileDelegate, this.BkupTask_FolderDelegate, this.BkupTask_ProgressDelegate, this.ZalmeliaThread_StateChangeDelegate);

                // The checksum is taken from the same group path that Initialise receives below.
                long LcfChecksum = LocalCtrl.LcfGroup.CalculateChecksum(UserSettings.Settings.ShadowLCFManager.GetGroupPathForSerial(_serial));
                UserSettings.Settings.CsConn.DortaVikLocalBackup.Initialise(false, true, true, true,
                    PathUtils.GetPhysicalPath(UserSettings.Settings.ShadowLCFManager.GetGroupPathForSerial(_serial)),
                    PathUtils.GetPhysicalPath(UserSettings.Settings.NoCompressGroupPath),
                    PathUtils.GetPhysicalPath(UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(_serial)),
                    PathUtils.GetPhysicalPath(UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial)),
                    UserSettings.Settings.ZalmeliaSecrets,
                    false,
                    _backupCallbacks.FileBkup,
                    _backupCallbacks.FolderBkup,
                    _backupCallbacks.Progress,
                    PathUtils.GetPhysicalPath(UserSettings.Settings.XDeltaPath),
                    LcfChecksum);
                
                // Setting ZalmeliaThread marks that the native backup was set up; CompleteTask
                // tests it for null.
                ZalmeliaThread = UserSettings.Settings.CsConn.DortaVikLocalBackup;
                // The state-change delegate is attached after Initialise, through the callback
                // wrapper, so that state changes reach ZalmeliaThread_StateChangeDelegate.
                ZalmeliaThread.StateChangeDelegate = _backupCallbacks.ZalmeliaThreadStateChange;

                UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Ok, String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMShadowBackupStarted, MiscHelper.GetDriveDisplayString(_serial)), null, 0);
            }
        }
        
        protected override void CompleteTask() {
			// The null check is needed because an early return from Initialize leaves
			// ZalmeliaThread unset.
			if (_vssNeeded && ZalmeliaThread != null) {
                // Success is judged only by LastException being null.
                if (ZalmeliaThread.LastException == null) {
					UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Ok, String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMShadowBackupCompleted, MiscHelper.GetDriveDisplayString(_serial)), null, 0);
	                if (UserSettings.Settings.ShadowLCFManager.HasGroupForSerial(_serial)) {
	                    // Clearing and saving the group means the next Initialize finds it empty
	                    // and skips the backup until new entries are added.
	                    UserSettings.Settings.ShadowLCFManager.GetGroupForSerial(_serial).Clear();
						UserSettings.Settings.Save(PersistItems.ShadowLCFManager);
	                }
				} else {
					UserSettings.Settings.BackupLogManager.Log(LogEntryType.Exception, LogEntrySeverity.Error, Properties.Resources.LMShadowBackupFailed, ZalmeliaThread.LastException, 0);
				}
			}
		}

        public override string Name {
			get {
				return "Local VSS Backup for " + _serial;
			}
		}

        /// <summary>
        /// Called for each file event. The returned FileStartResult is Success unless a started
        /// file would push the quota to zero or below.
        /// </summary>
        private BkupTask.FileStartResult BkupTask_FileDelegate(BkupTask.FileProgress progress, string srcPath, string dstPath, Exception ex, long size) {
            if (CurrentStage == ZalmeliaLocalStateStage.PrepareForVSS) {
                ReportStage(ZalmeliaLocalStateStage.Running);
			}
			ReportFileProgress(TaskCommon.TranslateProgress(progress), srcPath, size, ex);

			BkupTask.FileStartResult fileStartResult = BkupTask.FileStartResult.Success;
			bool log = true;
            LogEntrySeverity excType = LogEntrySeverity.Ok;
            switch (progress) {
				case BkupTask.FileProgress.Started:
					// Space is claimed when a file starts, before it is written. Example: a quota
					// of 100 MB and a 150 MB file leave -50 MB, so OutOfDiskSpace is returned. The
					// quota stays reduced, so every later started file is refused as well.
					_taskDriveQuota -= size;
					if (_taskDriveQuota <= 0)
						fileStartResult = BkupTask.FileStartResult.OutOfDiskSpace;

					// Only Success and failure events reach the log.
					log = false;
					break;

				case BkupTask.FileProgress.Success:
					log = true;
					excType = LogEntrySeverity.Ok;
					UserSettings.Settings.BackupStats.RecordFile(size);
					break;

				// Any progress value other than Started and Success counts as a failure and fails
				// the whole task.
				default:
					FailFromException(ex);

					log = true;
					excType = LogEntrySeverity.Error;
					break;
            }

			if (log) {
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.File, excType, srcPath, ex, size);

                if (excType == LogEntrySeverity.Error) {
                    DiagHelper.LogException(DiagSeverity.Error, String.Format(CultureInfo.InvariantCulture, "VSS BkupTask_FileDelegate failed: Src={0}, Dst={1}", srcPath, dstPath), ex);
                }
			}

		    return fileStartResult;
		}

        private void BkupTask_FolderDelegate(BkupTask.FolderProgress folderProgress, string folder, Exception ex) {
            if (CurrentStage == ZalmeliaLocalStateStage.PrepareForVSS) {
                ReportStage(ZalmeliaLocalStateStage.Running);
			}
			ReportFolderProgress(TaskCommon.TranslateProgress(folderProgress), folder, ex);

            // Access-denied folders are still reported through ReportFolderProgress, but they
            // neither fail the task nor get logged; other folder failures do both.
            if (folderProgress == BkupTask.FolderProgress.Failed && !(ex is UnauthorizedAccessException)) {
                FailFromException(ex);
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.Folder, LogEntrySeverity.Error, folder, ex, 0);
                DiagHelper.LogException(DiagSeverity.Error, String.Format(CultureInfo.InvariantCulture, "VSS BkupTask_FolderDelegate failed: Folder={0}", folder), ex);
            }
        }

        private void BkupTask_ProgressDelegate(uint percentComplete) {
			// The unsigned percentage is cast to int for ReportProgress.
			ReportProgress((int)percentComplete);
		}

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private static void CheckVSSServices() {
            // Check VSS is enabled
            try {
                if (Win32Helper.IsServiceMissingOrDisabled(Properties.Settings.Default.VSSName1) || Win32Helper.IsServiceMissingOrDisabled(Properties.Settings.Default.VSSName2)) {
                    UserSettings.Settings.UserMessageManager.AddCustomMessage(UserMessagePriority.Warning, UserMessageType.VssNotRunning, Properties.Resources.UMVSSWarningTitle, Properties.Resources.UMVSSWarningText, HelpTopic.VssWarningUserMessage.ToString(), Properties.Resources.UMVSSHelpLink);
                }
            } catch (System.ComponentModel.Win32Exception win32Exception) {
                // A Win32Exception from the service query is logged as a warning and swallowed, so
                // Initialize carries on.
                DiagHelper.LogException(DiagSeverity.Warning, "Failed to check VSS services", win32Exception);
            }
        }
	}
}

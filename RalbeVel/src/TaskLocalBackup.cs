/*
 * Runs a local backup of one drive, identified by its serial. Initialize aborts through
 * FailFromException if the drive or its backup index cannot be used. Otherwise it registers the
 * serial for remote backup and deleted-file checks, either with active Skype partners or in
 * placeholder settings lists, then computes a free-space quota and creates the BkupTask worker
 * with three callbacks. The file callback spends that quota as files start and sends failed files
 * to a shadow backup where supported. CompleteTask bumps the stored backup count and logs the
 * worker's outcome.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using BackupTasks;

using WelteLix;

using CyveNix;

using ElvaTor;

using LocalCtrl;




namespace RalbeVel
{
    public class TaskLocalBackup : TaskZalmeliaThreadBase
    {
        #region Private data members

        /// <summary>
        /// Serial of the drive being backed up; it keys every index, LCF, remote-task and log
        /// lookup in this class.
        /// </summary>
        private string _serial;
        /// <summary>
        /// Bytes still allowed on the drive holding the backup files, set in Initialize and
        /// decremented by BkupTask_FileDelegate; it can start at zero or below.
        /// </summary>
        private long _taskDriveQuota;

        #endregion

        #region Constructors

        /// <summary>
        /// Throws for a null serial, so every later lookup has a key.
        /// </summary>
        public TaskLocalBackup(string serial)
            : base(100, UserSettings.Settings.BackupLogManager, Properties.Resources.LMBackupFailed, ZalmeliaLocalStateStage.Running)
        {
            if (serial == null)
            {
                throw new ArgumentNullException("serial");
            }
            _serial = serial;
        }

        #endregion

        #region Overridden methods

        protected override bool StartupCheck()
        {
            return true;
        }

        protected override void Initialize()
        {
            // If we can't find the drive, there's no point making a backup
            DriveInfo driveInfo = Win32Helper.GetDriveInfoForSerial(_serial);
            // Any drive lookup failure stops the task before the index check, remote registration
            // or worker creation.
            if (driveInfo == null)
            {
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, string.Format(
                    CultureInfo.CurrentCulture, Properties.Resources.LMBackupMissingDrive,
                    MiscHelper.GetSerialDisplayString(_serial)));
                FailFromException(null);
                return;
            }

            BackupIndexStatus indexStatus = UserSettings.Settings.BackupIndexManager.GetIndexStatus(_serial, false, false);
            // Fails only when IndexStatusIsBad says so; any other status proceeds to the backup.
            if (BackupIndexManager.IndexStatusIsBad(indexStatus))
            {
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, string.Format(
                    CultureInfo.CurrentCulture, Properties.Resources.LMBackupBadIndex,
                    UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial).IndexBasePath));
                FailFromException(null);
                return;
            }

            if (UserSettings.Settings.IsSkypeAPIAttached())
            {
                // Get the remote backup partners list
                List<BackupPartner> activePartners = UserSettings.Settings.BackupPartnerManager.GetActivePartners(LocalCommsType.Skype, UserSettings.Settings.Skype.CurrentUser.Handle);

                foreach (BackupPartner onlinePartner in activePartners)
                {
                    // Only partners flagged BackupTo get the serial queued; other active partners
                    // are skipped.
                    if (onlinePartner.BackupTo == true)
                    {
                        UserSettings.Settings.RemoteTaskManager.AddRemoteBackupSerial(onlinePartner.Id, _serial);
                        UserSettings.Settings.RemoteTaskManager.AddRemoteCheckDeletedSerial(onlinePartner.Id, _serial);
                    }
                }
                // Persists the remote task queue after all partners are added, so one save covers
                // the whole loop.
                UserSettings.Settings.Save(PersistItems.RemoteTaskManager);
            }
            else
            {
                // Use the settings-object as placeholder for partners if the skype-api is not attched
                if (!UserSettings.Settings.RemoteBackupSerials.Contains(_serial))
                {
                    // The Contains checks keep each list free of duplicate serials across repeated
                    // backups.
                    UserSettings.Settings.RemoteBackupSerials.Add(_serial);
                }
                if (!UserSettings.Settings.RemoteCheckDeletedSerials.Contains(_serial))
                {
                    UserSettings.Settings.RemoteCheckDeletedSerials.Add(_serial);
                }
                UserSettings.Settings.Save(PersistItems.Settings);
            }

            // Measures the drive that holds the backup files, not the source drive, since that is
            // where the quota is spent.
            DriveInfo usnDrive = new DriveInfo(UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial));
            float minFreeSpace = UserSettings.Settings.MinFreeDriveSpacePercent / 100f;
            // Quota is free space minus the reserved share. Example: 50 GB free, 200 GB total and
            // MinFreeDriveSpacePercent 10 give 50 - 20 = 30 GB. The long cast truncates any
            // fraction.
            _taskDriveQuota = (usnDrive.AvailableFreeSpace - (long)(usnDrive.TotalSize * minFreeSpace));

            // Create and start the local backup
            ZalmeliaThread = new BkupTask(false, true, true, false,
                UserSettings.Settings.BackupLCFManager.GetGroupPathForSerial(_serial),
                UserSettings.Settings.NoCompressGroupPath,
                UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(_serial),
                UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial),
                UserSettings.Settings.ZalmeliaSecrets,
                false,
                BkupTask_FileDelegate,
                BkupTask_FolderDelegate,
                BkupTask_ProgressDelegate,
                UserSettings.Settings.XDeltaPath);
            UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Ok, string.Format(
                CultureInfo.CurrentCulture, Properties.Resources.LMBackupStarted,
                MiscHelper.GetDriveDisplayString(_serial)));
        }

        /// <summary>
        /// The count is read, incremented and written before the outcome is checked, so runs that
        /// failed or stopped early are counted too.
        /// </summary>
        protected override void CompleteTask()
        {
            // Increment the completed backup count
            int backupsCompleted = UserSettings.Settings.BackupIndexManager.GetIndexRegistryInt(_serial, -1, BackupIndexType.Local, BackupIndexRegistryId.BackupCount, 0, 0);
            backupsCompleted++;
            UserSettings.Settings.BackupIndexManager.SetIndexRegistryInt(backupsCompleted, _serial, -1, BackupIndexType.Local, BackupIndexRegistryId.BackupCount, 0, 0);

            // ZalmeliaThread is null when Initialize returned early, so there is no outcome to log
            // here.
            if (ZalmeliaThread != null)
            {
                // A null LastException is logged as success, even if FailFromException was raised
                // from a callback.
                if (ZalmeliaThread.LastException == null)
                {
                    UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Ok, string.Format(
                        CultureInfo.CurrentCulture, Properties.Resources.LMBackupCompleted,
                        MiscHelper.GetDriveDisplayString(_serial)));
                }
                else
                {
                    UserSettings.Settings.BackupLogManager.Log(LogEntryType.Exception, LogEntrySeverity.Error, Properties.Resources.LMBackupFailed,
                        ZalmeliaThread.LastException);
                }
            }
        }

        #endregion

        #region Overridden properties

        public override string Name
        {
            get
            {
                return "Local Backup for " + _serial;
            }
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Called by the worker for each file event. The returned FileStartResult only varies on
        /// Started, where it can ask the worker to stop for lack of space.
        /// </summary>
        private BkupTask.FileStartResult BkupTask_FileDelegate(BkupTask.FileProgress progress, string srcPath, string dstPath,
            Exception ex, long size)
        {
            // Progress is forwarded for every event, before the switch decides on logging or
            // failure.
            ReportFileProgress(TaskCommon.TranslateProgress(progress), srcPath, size, ex);

            BkupTask.FileStartResult fileStartResult = BkupTask.FileStartResult.Success;
            bool sendLogMessage = true;
            bool isShadowFile = false;
            LogEntrySeverity logEntrySeverity = LogEntrySeverity.Ok;
            switch (progress)
            {
                case BkupTask.FileProgress.Started:
                    // The size is charged when the file starts, not when it succeeds, so files
                    // that later fail still use quota. With 30 GB left, a 31 GB file drives the
                    // quota to -1 GB and returns OutOfDiskSpace.
                    _taskDriveQuota -= size;
                    if (_taskDriveQuota <= 0)
                    {
                        fileStartResult = BkupTask.FileStartResult.OutOfDiskSpace;
                    }
                    sendLogMessage = false;
                    break;

                case BkupTask.FileProgress.Success:
                    sendLogMessage = true;
                    logEntrySeverity = LogEntrySeverity.Ok;
                    // Stats record only successful files, using the size the worker reported.
                    UserSettings.Settings.BackupStats.RecordFile(size);
                    break;

                case BkupTask.FileProgress.Failed:
                // Any progress value other than Started or Success takes the failure path.
                default:
                    // Test for possible shadow backup
                    if (TaskCommon.IsShadowBackupSupported(_serial, srcPath))
                    {
                        sendLogMessage = false;
                        DiagHelper.LogException(DiagSeverity.Info,
                            string.Format(CultureInfo.InvariantCulture, "BkupTask_FileDelegate failed (adding to shadow backup): Src={0}, Dst={1}", srcPath, dstPath), ex);
                        // The guard keeps srcPath[0] below from indexing an empty string. A null
                        // or empty path leaves isShadowFile false, so the task fails.
                        if (srcPath != null && srcPath.Length > 0)
                        {
                            // First determine which groups the file belongs to
                            var groupIds = UserSettings.Settings.BackupLCFManager.GetGroupForSerial(_serial).GetFileSetList(srcPath);
                            
                            // Now add the relevant LCFs for the shadow backup
                            LCFManager shadowLCFManager = UserSettings.Settings.ShadowLCFManager;
                            // Gets or creates the shadow LCF group keyed by the serial and the
                            // path's first character.
                            LcfGroup shadowGroup = shadowLCFManager.AddLcfForDrive(_serial, srcPath[0],string.Empty);
                            if (groupIds != null && groupIds.Count > 0)
                            {
                                // Each matching group id gets its own LCF if missing, then the
                                // path is added under that id.
                                foreach (ushort groupId in groupIds)
                                {
                                    if (!shadowGroup.IsLcfPresent(groupId))
                                    {
                                        shadowGroup.AddLcf(new LocalCtrlFile(groupId));
                                    }
                                    shadowGroup.AddToIncludedFileList(groupId, srcPath);
                                    isShadowFile = true;
                                }
                            }
                            else
                            {
                                // A file matched by no group set is still added to the shadow
                                // group's included list without a group id.
                                shadowGroup.AddToIncludedFileList(srcPath);
                                isShadowFile = true;
                            }
                        }
                    }

                    // Reached when shadow backup is unsupported or nothing was added; the failure
                    // is logged to both the backup log and diagnostics.
                    if (isShadowFile == false)
                    {
                        FailFromException(ex);
                        sendLogMessage = true;
                        logEntrySeverity = LogEntrySeverity.Error;
                    }
                    break;
            }

            // Started events and files sent to shadow backup skip the backup log.
            if (sendLogMessage == true)
            {
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.File, logEntrySeverity, srcPath, ex, size);

                if (logEntrySeverity == LogEntrySeverity.Error)
                {
                    DiagHelper.LogException(DiagSeverity.Error,
                        string.Format(CultureInfo.InvariantCulture, "BkupTask_FileDelegate failed: Src={0}, Dst={1}", srcPath, dstPath), ex);
                }
            }

            return fileStartResult;
        }

        /// <summary>
        /// Folder failures caused by UnauthorizedAccessException are only reported as progress and
        /// do not fail the task; other folder failures fail it and are logged.
        /// </summary>
        private void BkupTask_FolderDelegate(BkupTask.FolderProgress folderProgress, string folder, Exception ex)
        {
            ReportFolderProgress(TaskCommon.TranslateProgress(folderProgress), folder, ex);

            if (folderProgress == BkupTask.FolderProgress.Failed && !(ex is UnauthorizedAccessException))
            {
                FailFromException(ex);
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.Folder, LogEntrySeverity.Error, folder, ex, 0);
                DiagHelper.LogException(DiagSeverity.Error,
                    string.Format(CultureInfo.InvariantCulture, "BkupTask_FolderDelegate failed: Folder={0}", folder), ex);
            }
        }

        private void BkupTask_ProgressDelegate(uint percentComplete)
        {
            // The worker's uint percentage is passed on as int.
            ReportProgress((int)percentComplete);
        }

        #endregion
    }
}

/*
 * Helpers shared by the peer task handlers. SquatterIndexStartup readies the squatter index for a
 * peer task: it moves a matching universal index entry onto the task's instance GUID, creates a
 * missing index, then repairs a broken one or flags it. It also checks the backup sequence,
 * refreshes the location's label, hint letter and the partner's cached local store size, and
 * reports its outcome through e.Result. Settings changes are gathered as flags and saved once at
 * the end. SystemIdle and IsShadowBackupSupported are standalone checks. The TranslateProgress
 * overloads map each task type's own progress enums onto the shared TaskProgress enum, which
 * TaskProgressSuccessOrInfo and TaskProgressFailed then sort into success or failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BackupTasks;
using CyveNix;
using ElvaTor;
using System.Security;
using RalbeVel.Properties;

namespace RalbeVel
{
    /// <summary>
    /// Class for carrying out related tasks for RalbeVel.
    /// </summary>
    public static class TaskCommon
    {
#region Fields

        /// <summary>
        /// Monitor Timeout.
        /// </summary>
        public const int MonitorTimeout = 250;

        /// <summary>
        /// Monitor Timeout when the system is considered 'idle' by the user's idle threshold 
        /// setting.
        /// </summary>
        public const int MonitorTimeoutIdle = 5000;

        /// <summary>
        /// Time to wait multipled by the idle threshold between checks for updates.
        /// </summary>
        public const int UpdateCheckIdleThreshold = 1000;

        /// <summary>
        /// Progress contribution of a default task.
        /// </summary>
        public const int DefaultTaskProgressContribution = 100;

        /// <summary>
        /// Progress contribution of a check deleted task.
        /// </summary>
        public const int CheckDeletedTaskProgressContribution = 10;

        /// <summary>
        /// Progress contribution of a remote purge task.
        /// </summary>
        public const int RemotePurgeTaskProgressContribution = 10;

        /// <summary>
        /// Progress contribution of a remote getIndex task.
        /// </summary>
        public const int RemoteGetIndexTaskProgressContribution = 10;

        /// <summary>
        /// Progress contribution of a VSS backup.
        /// </summary>
        public const int VssBackupProgressContribution = 10;


        /// <summary>
        /// Constant representing that there's no progress contribution
        /// </summary>
        public const int NoProgressContribution = -1;

#endregion
#region Methods

        /// <summary>
        /// <Method>Common code shared between multiple task handlers that handles
        /// repairing squatter indexes as required.</Method>
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static void SquatterIndexStartup(StartPeerTaskEventArgs e)
        {
            // Collects the settings sections changed during this call as flags so they can be
            // written in a single Save at the end; zero means nothing needs saving.
            PersistItems persistItems = 0;
            BackupIndexKey indexKey;
            // An empty InstanceGuid means the squatter has no instance identity, so the key is
            // built from serial and partner alone and no migration is attempted.
            if (e.InstanceGuid == Guid.Empty)
            {
                indexKey = new BackupIndexKey(
                    e.Serial,
                    e.PartnerId,
                    BackupIndexType.Squatter);
            }
            else
            {
                // Searches the known squatter locations for a universal entry (empty InstanceGuid)
                // with the same serial and partner, so it can be adopted by this instance instead
                // of a fresh index being created.
                List<BackupIndexLocation> known = UserSettings.Settings.BackupIndexManager.
                    GetKnownLocations(BackupIndexType.Squatter);
                foreach (BackupIndexLocation loc in known)
                {
                    if (loc.Serial == e.Serial &&
                        loc.BackupPartnerId == e.PartnerId &&
                        loc.InstanceGuid == Guid.Empty)
                    {
                        // Transfer backup sequence on universal squatter indexes to existing instanceGuid squatter indexes
                        UserSettings.Settings.BackupIndexManager.SetIndexRegistryString(
                            e.InstanceGuid.ToString(), e.Serial, e.PartnerId, BackupIndexType.Squatter, BackupIndexRegistryId.InstanceGUID, 0, 0);
                        // After the InstanceGUID registry string is written, the locator itself is
                        // re-keyed so lookups by the instance-aware key built below find this
                        // existing location.
                        loc.InstanceGuid = e.InstanceGuid;
                        BackupIndexManager.UpdateLocator(loc);
                        // Unloads the index cached under the old universal identity, so the next
                        // access loads it under the new key rather than reusing a stale entry.
                        UserSettings.Settings.BackupIndexManager.UnloadBackupIndexForSerial(
                            e.Serial,
                            e.PartnerId,
                            BackupIndexType.Squatter);
                        // The migration is saved and reloaded at once, rather than through
                        // persistItems, so the in-memory manager reflects the re-keyed location
                        // before HasLocationForKey runs below.
                        UserSettings.Settings.Save(PersistItems.BackupIndexManager);
                        UserSettings.Settings.Reload(PersistItems.BackupIndexManager);
                        // Only the first matching universal location is migrated; any further
                        // matches are left untouched.
                        break;
                    }
                }
                // When a migration happened above, this key matches the re-keyed location;
                // otherwise it may have no location yet and one is created below.
                indexKey = new BackupIndexKey(e.Serial, e.PartnerId, BackupIndexType.Squatter, e.InstanceGuid);
            }

            // Make sure we've got a local squatter index for this squatter.
            if (!UserSettings.Settings.BackupIndexManager.HasLocationForKey(indexKey))
            {
                // A newly chosen location holds no index content yet, so the caller is told the
                // index needs refreshing.
                UserSettings.Settings.BackupIndexManager.ChooseAndAddLocationForKey(indexKey, 0);
                // e.Result is only ever assigned, never reset, in this method, so a later branch
                // can overwrite this value; for example, a bad status with repair disallowed
                // replaces it with IndexOther.
                e.Result = StartPeerTaskResult.IndexNeedsRefresh;
                persistItems |= PersistItems.BackupIndexManager;
            }

            // Sync with last backup
            BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.
                GetIndexStatus(indexKey, true, false);

            // Unload the index, so we don't have a lock on it, while we repair it.
            if (BackupIndexManager.IndexStatusIsBad(status))
            {
                // Delete the index and recreate it
                if (e.AllowRepair)
                {
                    // Repair path: log the broken status, unload, repair, and request a refresh
                    // because the repaired index no longer matches the last backup.
                    DiagHelper.LogMessage(
                        DiagSeverity.Warning,
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Squatter index ({0},{1}) broken ({2}), attempting repair.",
                            e.Serial,
                            e.PartnerId,
                            status));
                    // Unloading must come before RepairIndex, as the existing note above explains;
                    // reversing the order would repair an index that is still loaded.
                    UserSettings.Settings.BackupIndexManager.UnloadBackupIndexForKey(indexKey);
                    UserSettings.Settings.BackupIndexManager.RepairIndex(indexKey);
                    e.Result = StartPeerTaskResult.IndexNeedsRefresh;
                    persistItems |= PersistItems.BackupIndexManager;
                }
                else
                {
                    // Repair is not allowed here, so the task is marked IndexOther and the user
                    // gets a warning message tied to this partner; persistItems is left unchanged
                    // on this path.
                    e.Result = StartPeerTaskResult.IndexOther;
                    UserSettings.Settings.UserMessageManager.AddCustomMessage(
                        UserMessagePriority.Warning,
                        UserMessageType.BackupIndex,
                        Resources.UMSquatterIndexErrorTitle,
                        Resources.UMSquatterIndexErrorText,
                        null,
                        Resources.UMBackupLocations,
                        e.PartnerId);
                }
            }
            // Queue a crawl if it's not the next sequential backup
            else if (e.BackupSequence != NoProgressContribution)
            {
                // NoProgressContribution (-1) acts as the sentinel for no sequence supplied, so
                // this branch runs only for a real sequence and only when the index status was
                // good.
                int backupSequence = UserSettings.Settings.BackupIndexManager.GetIndexRegistryInt(
                    indexKey,
                    BackupIndexRegistryId.BackupSequence,
                    0,
                    0);

                // A refresh is needed unless the incoming backup directly follows the stored one:
                // stored 41 with incoming 42 passes, while incoming 44 (a gap) or 41 (a repeat)
                // sets IndexNeedsRefresh.
                if (backupSequence + 1 != e.BackupSequence)
                {
                    e.Result = StartPeerTaskResult.IndexNeedsRefresh;
                }
            }

            // Every path through the status checks ends here, so the index is never left loaded by
            // this method, even when no repair took place.
            UserSettings.Settings.BackupIndexManager.UnloadBackupIndexForKey(indexKey);

            // loc2 is the live location object, so the edits below change it in place and are
            // persisted through the BackupIndexManager flag.
            BackupIndexLocation loc2 =
                UserSettings.Settings.BackupIndexManager.GetLocationForKey(indexKey);

            // Update friendly name (in case it's changed)
            if (e.VolumeLabel != null &&
                e.VolumeLabel != loc2.VolumeLabel)
            {
                // A null VolumeLabel means no label was supplied; the stored label is overwritten
                // only when a different, non-null one arrives.
                loc2.VolumeLabel = e.VolumeLabel;
                persistItems |= PersistItems.BackupIndexManager;
            }
            // Update hint letter.
            if (e.HintLetter != 0 &&
                e.HintLetter != loc2.HintLetter)
            {
                // A HintLetter of 0 means no letter was supplied, so the stored hint is kept.
                loc2.HintLetter = e.HintLetter;
                persistItems |= PersistItems.BackupIndexManager;
            }

            // Update local store size
            // Keep a cache of how big locally stored backups are otherwise the checkbox,
            // 'Keep min space free on partner' has to read the filesystem to find out how
            // big the local store is.
            BackupPartner partner = UserSettings.Settings.BackupPartnerManager.GetPartner(e.PartnerId);
            // The cached size is recomputed when it has never been measured (zero or less) or is
            // stale. With UpdatePartnerStoreSizeDays at 7 and LastUpdate 10 days ago, LastUpdate +
            // 7 days is earlier than now, so it is recomputed.
            if (partner.LocalStoreSize <= 0 ||
                partner.LastUpdate.AddDays(Settings.Default.UpdatePartnerStoreSizeDays) <
                DateTime.Now)
            {
                // size is passed by ref and accumulates across calls, so the total covers every
                // squatter location for this partner, not only this serial or instance.
                long size = 0;
                List<BackupIndexLocation> backupIndexLocations;
                backupIndexLocations =
                    UserSettings.Settings.BackupIndexManager.
                    GetKnownLocations(BackupIndexType.Squatter);

                // Locations belonging to other partners are skipped; each matching location's
                // IndexBasePath folder is added into the running total.
                foreach (BackupIndexLocation loc in backupIndexLocations)
                {
                    if (loc.BackupPartnerId == e.PartnerId)
                    {
                        MiscHelper.GetFolderSize(new DirectoryInfo(loc.IndexBasePath),
                                                 ref size, 0, null);
                    }
                }
                // If no locations match, 0 is stored, which meets the <= 0 test again and causes a
                // recomputation on the next call.
                partner.LocalStoreSize = size;
                partner.LastUpdate = DateTime.Now;
                persistItems |= PersistItems.BackupPartnerManager;
            }

            // One Save covers every section flagged above; when nothing changed, the settings are
            // not written at all.
            if (persistItems != 0)
            {
                UserSettings.Settings.Save(persistItems);
            }
        }

        /// <summary>
        /// <Property>Is the system considered idle according to the user's idle threshold setting</Property>
        /// </summary>
        public static bool SystemIdle
        {
            get
            {
                // IdleWaitTime is scaled by UpdateCheckIdleThreshold (1000) to match the
                // millisecond count from GetLastUserInputMS. For example, IdleWaitTime 5 gives a
                // 5000 ms threshold, so 6000 ms without input is idle and 4000 ms is not.
                return Win32Helper.GetLastUserInputMS() >
                    (UserSettings.Settings.IdleWaitTime * UpdateCheckIdleThreshold);
            }
        }

        /// <summary>
        /// <Method>Is shadow backup supported?  Takes into account ntfs availability and whether
        /// any backups are stored on VSS-capable non-removable drives.  Also logs a reason, if one
        /// exists.</Method>
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static bool IsShadowBackupSupported(string serial, string path)
        {
            // Each failing check logs a warning and returns false at once, so only the first
            // reason found is logged; the checks run in this order: null serial, network path,
            // index drive type, x64, NTFS.
            if (serial == null)
            {
                DiagHelper.LogMessage(DiagSeverity.Warning,
                    "IsShadowBackupSupported called with null serial");
                return false;
            }
            // A null path skips the network-drive test and does not by itself reject the request.
            if ((path != null) && PathUtils.IsNetworkDrive(path))
            {
                DiagHelper.LogMessage(DiagSeverity.Warning, string.Format(
                    CultureInfo.InvariantCulture,
                    "Shadow backup not supported for network path ({0}:{1})", serial, path));
                return false;
            }
            // The drive-type rule applies only when the serial already has an index location; with
            // no location, checking moves straight on to the platform tests.
            if (UserSettings.Settings.BackupIndexManager.HasLocationForSerial(serial))
            {
                // Don't allow any of the backups to be stored locally
                ZalmeliaDriveType type = Win32Helper.GetZalmeliaDriveType(
                    UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(serial));
                // Index locations on removable, floppy, CD-ROM, network or unknown drives are
                // accepted; fixed, RAM disk, no-root and any unlisted drive type reject shadow
                // backup.
                switch (type)
                {
                    case ZalmeliaDriveType.Removable:
                    case ZalmeliaDriveType.Floppy:
                    case ZalmeliaDriveType.CDRom:
                    case ZalmeliaDriveType.Network:
                    case ZalmeliaDriveType.Unknown:
                        break;
                    case ZalmeliaDriveType.NoRootDirectory:
                    case ZalmeliaDriveType.Fixed:
                    case ZalmeliaDriveType.RamDisk:
                    default:
                        DiagHelper.LogMessage(DiagSeverity.Warning,
                                              String.Format(CultureInfo.InvariantCulture,
                            "Shadow Backup not supported (Index stored on drive type {0}) ({1}:{2})",
                            type, serial, path));
                        return false;
                }
            }

            // x64 systems are rejected regardless of where the index is stored or what path was
            // given.
            if (SystemInfo.IsX64())
            {
                DiagHelper.LogMessage(DiagSeverity.Warning,
                                      "Shadow Backup not supported (X64 System)");
                return false;
            }

            if (!PathUtils.IsNTFSDriveAvailable())
            {
                DiagHelper.LogMessage(DiagSeverity.Warning,
                                      "Shadow Backup not supported (NTFS Drive not available)");
                return false;
            }

            // Reached only when every earlier check passed.
            return true;
        }

        /// <summary>
        /// Success and informational states return true and listed failure states return false; any
        /// TaskProgress value missing from both lists throws, so a new enum member must be added
        /// here or this method and TaskProgressFailed will fail at runtime.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static bool TaskProgressSuccessOrInfo(TaskProgress progress)
        {
            switch (progress)
            {
                case TaskProgress.Started:
                case TaskProgress.Success:
                case TaskProgress.VerifyOrphanRemoved:
                case TaskProgress.NoAction:
                case TaskProgress.Unwrapping:
                case TaskProgress.GettingFilesFromPeer:
                case TaskProgress.FileUpToDate:
                case TaskProgress.PreparingDiffFileForTransmission:
                case TaskProgress.PreparingFullFileForTransmission:
                case TaskProgress.SendingFileToPeer:
                    return true;

                case TaskProgress.Failed:
                case TaskProgress.VerifyTidyFailed:
                case TaskProgress.FailedToDeleteBackupFile:
                case TaskProgress.FileRecordNotFound:
                case TaskProgress.SendFailed:
                    return false;

                default:
                    throw new InvalidOperationException("Unknown TaskProgress value");
            }
        }

        /// <summary>
        /// Plain negation of TaskProgressSuccessOrInfo, so it throws for the same unknown values
        /// instead of reporting them as failed.
        /// </summary>
        public static bool TaskProgressFailed(TaskProgress progress)
        {
            return !TaskProgressSuccessOrInfo(progress);
        }

        /// <summary>
        /// A Failed file result is refined by its reason; a reason of Success on a Failed result
        /// carries no detail and maps to the generic Failed state.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(DeleteTask.FileProgress progress, DeleteTask.FileFailReason reason)
        {
            switch (progress)
            {
                case DeleteTask.FileProgress.Failed:
                    {
                        switch (reason)
                        {
                            case DeleteTask.FileFailReason.FailedToDeleteBackupFile:
                                return TaskProgress.FailedToDeleteBackupFile;
                            case DeleteTask.FileFailReason.FileRecordNotFound:
                                return TaskProgress.FileRecordNotFound;
                            case DeleteTask.FileFailReason.Success:
                                return TaskProgress.Failed;
                            default:
                                throw new InvalidOperationException("Unknown core reason value");
                        }
                    }
                case DeleteTask.FileProgress.Started:
                    return TaskProgress.Started;
                case DeleteTask.FileProgress.Success:
                    return TaskProgress.Success;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Unlike the local delete mapping, Warning is handled the same as Failed, so a remote
        /// warning surfaces as a failure-type TaskProgress chosen by its reason, and SendFailed
        /// gets its own state.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(RemoteDeleteTask.FileProgress progress, RemoteDeleteTask.FileFailReason reason)
        {
            switch (progress)
            {
                case RemoteDeleteTask.FileProgress.Failed:
                case RemoteDeleteTask.FileProgress.Warning:
                    {
                        switch (reason)
                        {
                            case RemoteDeleteTask.FileFailReason.FailedToDeleteBackupFile:
                                return TaskProgress.FailedToDeleteBackupFile;
                            case RemoteDeleteTask.FileFailReason.FileRecordNotFound:
                                return TaskProgress.FileRecordNotFound;
                            case RemoteDeleteTask.FileFailReason.SendFailed:
                                return TaskProgress.SendFailed;
                            case RemoteDeleteTask.FileFailReason.Success:
                                return TaskProgress.Failed;
                            default:
                                throw new InvalidOperationException("Unknown core reason value");
                        }
                    }
                case RemoteDeleteTask.FileProgress.Started:
                    return TaskProgress.Started;
                case RemoteDeleteTask.FileProgress.Success:
                    return TaskProgress.Success;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Folder progress maps one to one onto Started, Success and Failed; any other value
        /// throws.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(DeleteTask.FolderProgress progress)
        {
            switch (progress)
            {
                case DeleteTask.FolderProgress.Started:
                    return TaskProgress.Started;
                case DeleteTask.FolderProgress.Success:
                    return TaskProgress.Success;
                case DeleteTask.FolderProgress.Failed:
                    return TaskProgress.Failed;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Same one-to-one folder mapping as the local delete overload.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(RemoteDeleteTask.FolderProgress progress)
        {
            switch (progress)
            {
                case RemoteDeleteTask.FolderProgress.Started:
                    return TaskProgress.Started;
                case RemoteDeleteTask.FolderProgress.Success:
                    return TaskProgress.Success;
                case RemoteDeleteTask.FolderProgress.Failed:
                    return TaskProgress.Failed;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Restore adds the Unwrapping, GettingFilesFromPeer and FileUpToDate states; an existing
        /// file that must not be overwritten is reported as NoAction rather than as a failure.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(RestoreTask.FileProgress progress)
        {
            switch (progress)
            {
                case RestoreTask.FileProgress.Started:
                    return TaskProgress.Started;
                case RestoreTask.FileProgress.Unwrapping:
                    return TaskProgress.Unwrapping;
                case RestoreTask.FileProgress.GettingFilesFromPeer:
                    return TaskProgress.GettingFilesFromPeer;
                case RestoreTask.FileProgress.Success:
                    return TaskProgress.Success;
                case RestoreTask.FileProgress.Failed:
                    return TaskProgress.Failed;
                case RestoreTask.FileProgress.FileExistsNoOverwrite:
                    return TaskProgress.NoAction;
                case RestoreTask.FileProgress.FileUpToDate:
                    return TaskProgress.FileUpToDate;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Restore folder states map directly; unknown values throw.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(RestoreTask.FolderProgress progress)
        {
            switch (progress)
            {
                case RestoreTask.FolderProgress.Started:
                    return TaskProgress.Started;
                case RestoreTask.FolderProgress.Success:
                    return TaskProgress.Success;
                case RestoreTask.FolderProgress.Failed:
                    return TaskProgress.Failed;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Remote check-deleted file states map onto Started, Success and Failed only.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(RemoteCheckDeletedTask.FileProgress progress)
        {
            switch (progress)
            {
                case RemoteCheckDeletedTask.FileProgress.Started:
                    return TaskProgress.Started;
                case RemoteCheckDeletedTask.FileProgress.Success:
                    return TaskProgress.Success;
                case RemoteCheckDeletedTask.FileProgress.Failed:
                    return TaskProgress.Failed;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Remote check-deleted folder states use the same three-way mapping.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(RemoteCheckDeletedTask.FolderProgress progress)
        {
            switch (progress)
            {
                case RemoteCheckDeletedTask.FolderProgress.Started:
                    return TaskProgress.Started;
                case RemoteCheckDeletedTask.FolderProgress.Success:
                    return TaskProgress.Success;
                case RemoteCheckDeletedTask.FolderProgress.Failed:
                    return TaskProgress.Failed;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Local backup file states map onto Started, Success and Failed only.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(BkupTask.FileProgress progress)
        {
            switch (progress)
            {
                case BkupTask.FileProgress.Started:
                    return TaskProgress.Started;
                case BkupTask.FileProgress.Success:
                    return TaskProgress.Success;
                case BkupTask.FileProgress.Failed:
                    return TaskProgress.Failed;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Local backup folder states map directly; anything else throws.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(BkupTask.FolderProgress progress)
        {
            switch (progress)
            {
                case BkupTask.FolderProgress.Started:
                    return TaskProgress.Started;
                case BkupTask.FolderProgress.Success:
                    return TaskProgress.Success;
                case BkupTask.FolderProgress.Failed:
                    return TaskProgress.Failed;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Remote backup adds NoAction and the three transmission stages, each of which
        /// TaskProgressSuccessOrInfo counts as success or information.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(RemoteBkupTask.FileProgress progress)
        {
            switch (progress)
            {
                case RemoteBkupTask.FileProgress.Started:
                    return TaskProgress.Started;
                case RemoteBkupTask.FileProgress.Success:
                    return TaskProgress.Success;
                case RemoteBkupTask.FileProgress.Failed:
                    return TaskProgress.Failed;
                case RemoteBkupTask.FileProgress.NoAction:
                    return TaskProgress.NoAction;
                case RemoteBkupTask.FileProgress.PreparingDiffFileForTransmission:
                    return TaskProgress.PreparingDiffFileForTransmission;
                case RemoteBkupTask.FileProgress.PreparingFullFileForTransmission:
                    return TaskProgress.PreparingFullFileForTransmission;
                case RemoteBkupTask.FileProgress.SendingFileToPeer:
                    return TaskProgress.SendingFileToPeer;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// Remote backup folder states map onto Started, Success and Failed.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(RemoteBkupTask.FolderProgress progress)
        {
            switch (progress)
            {
                case RemoteBkupTask.FolderProgress.Started:
                    return TaskProgress.Started;
                case RemoteBkupTask.FolderProgress.Success:
                    return TaskProgress.Success;
                case RemoteBkupTask.FolderProgress.Failed:
                    return TaskProgress.Failed;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

        /// <summary>
        /// ChecksFailed becomes the generic Failed state and Passed becomes Success; the two
        /// tidy-up outcomes keep verify-specific states, with orphan removal treated as
        /// informational and a tidy-up failure as a failure.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static TaskProgress TranslateProgress(VerifyRepairTask.FileStatus progress)
        {
            switch (progress)
            {
                case VerifyRepairTask.FileStatus.ChecksFailed:
                    return TaskProgress.Failed;
                case VerifyRepairTask.FileStatus.OrphanFileRemoved:
                    return TaskProgress.VerifyOrphanRemoved;
                case VerifyRepairTask.FileStatus.Passed:
                    return TaskProgress.Success;
                case VerifyRepairTask.FileStatus.TidyupFailed:
                    return TaskProgress.VerifyTidyFailed;
                default:
                    throw new InvalidOperationException("Unknown core progress value");
            }
        }

#endregion
    }
}

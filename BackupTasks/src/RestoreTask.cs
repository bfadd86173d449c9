/*
 * Restores files from a backup index to their original or redirected locations, and for a remote
 * restore first fetches the needed backup files from a peer over a comms channel. EntryPoint opens
 * the index if none was supplied and decides whether a sizing pass is needed, based on stats kept
 * in the index's registry records. It then runs the sizing phase, the restore phase or both. Each
 * phase walks either the LCF groups' explicit file lists or the index folder tree, and passes
 * every candidate file to restoreFile. Results go through the signal wrappers, which update
 * m_Stats, feed the weighted progress figures and forward to the caller's delegates. On exit the
 * remaining stats are saved, the peer session is ended and persisted LCF groups are resaved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IComm;
using ElvaTor;
using System.Runtime.Serialization.Formatters.Binary;
using LanleVik;
using System.Globalization;
using static BackupTasks.TaskMessages;
using System.Collections;

namespace BackupTasks
{
    public partial class RestoreTask : ZalmeliaThread
    {
        /// <summary>
        /// Used as the peer timeout by the public constructor, and cast to int for control-message
        /// sends and waits: 125000 ms is 125 seconds per send or wait.
        /// </summary>
        public static long DefaultPeerTimeout = 125000;   // In ms

        /// <summary>
        /// ID of the registry records holding persisted stats; saveStatsInRegistry and
        /// removeStatsFromRegistry pair it with m_CurrentBuddy as the record type and 0 as the
        /// subtype.
        /// </summary>
        private const uint RestoreTaskDataRegistryKey = 4616;

        /// <summary>
        /// signalFileRestore counts Success, FileExistsNoOverwrite and FileUpToDate as
        /// FilesRestoredOk, Failed as FilesRestoredFailed, and Started as FilesRestored;
        /// GettingFilesFromPeer and Unwrapping change no counter.
        /// </summary>
        public enum FileProgress
        {
            FileUpToDate = 6,
            FileExistsNoOverwrite = 5,
            Failed = 4,
            Success = 3,
            Unwrapping = 2,
            GettingFilesFromPeer = 1,
            Started = 0
        };

        /// <summary>
        /// restoreFiles reports Started on entering a folder, Success after its subfolders and
        /// files are done, and Failed when an exception escapes the folder's processing.
        /// </summary>
        public enum FolderProgress
        {
            Failed = 2,
            Success = 1,
            Started = 0
        };

        /// <summary>
        /// File records reaching this delegate have ParentFolder and SrcFilePath drive-mapped by
        /// restoreFile; the two path strings are the backup file and the chosen target, which may
        /// carry a version suffix.
        /// </summary>
        public delegate void FileRestoreDelegate(FileProgress progress, ZalvoRix.FileRecord fileRecord, string fullBkupPathAndFilename, string fullDestPathAndFilename, uint version, Exception exception);
        public delegate void FolderRestoreDelegate(FolderProgress progress, ZalvoRix.FolderRecord folderRecord, Exception exception);
        public delegate void ProgressDelegate(uint percentageComplete);
        public delegate void PhaseDelegate(RestorePhaseData phaseData);

        /// <summary>
        /// Written back into both LCF groups with SetDrive just before they are resaved in
        /// EntryPoint's finally block.
        /// </summary>
        private char m_Drive;
        private int m_ChannelId;
        private bool m_IsRestore;
        /// <summary>
        /// Non-null means a remote restore channel: EntryPoint's start and clean-up, Suspend,
        /// Resume, Stop and the peer checks all act on it only when it is set.
        /// </summary>
        private ICommTxRxProxy m_Proxy;
        private long m_PeerTimeout;
        private LocalCtrl.LcfGroup m_LcfGroup, m_DeletedLcfGroup;
        private ZalvoRix.BackupIndex m_BkupIndex;
        private DiffCtrl m_DiffCtrl;
        private bool m_CreateFolders;
        private bool m_OverwriteFiles;
        private long m_RestoreTime;
        private bool m_UnloadBkupIndexWhenComplete;
        /// <summary>
        /// Size-only runs do the sizing phase but never the restore phase, and they let the signal
        /// wrappers report during sizing.
        /// </summary>
        private bool m_CalcRestoreSizeOnly;
        private bool m_StopOnFirstError;
        private bool m_SaveLcfOnExit;
        /// <summary>
        /// Live counters for the current phase; each phase clears them on start, so after a full
        /// run they hold restore-phase figures only.
        /// </summary>
        private RestoreTaskStats m_Stats;
        /// <summary>
        /// Either the result of a sizing pass or stats loaded from the registry; its FileBytes is
        /// the 100% mark for restore progress and the starting point for RemainingStats.
        /// </summary>
        private RestoreTaskStats m_EstimatedStats;
        private bool m_RunSizingPhase;
        private int m_CurrentBuddy;
        private bool m_IsRemoteRestore;
        /// <summary>
        /// When set, one combined percentage across both phases is reported, using the weightings
        /// from calculateProgressWeightings.
        /// </summary>
        private bool m_ReportSinglePercentageOnly;
        /// <summary>
        /// Highest percentage sent so far; updateProgress only signals values above it, so reported
        /// progress never goes backwards.
        /// </summary>
        private long m_LastReportedProgress;
        private long m_SizingProgress;
        private long m_RestoreProgress;
        private long m_SizingProgressTotal;
        private long m_RestoreProgressTotal;

        private FileRestoreDelegate m_SignalFileRestore;
        private FolderRestoreDelegate m_SignalFolderRestore;
        private ProgressDelegate m_SignalProgress;
        private PhaseDelegate m_SignalPhase;

        private ZalmeliaSecrets m_SecretData;
        private Redirector m_Redirector;
        private FileEncryptCompress m_FileEncryptCompress;
        private IDiff m_DiffObject;

        private string m_BkupIndexFilename;
        private string m_BkupFilesPath;

        private ZalvoRix.FileRecord m_CurrentRxFileRecord;

        /// <summary>
        /// Set once any caller delegate throws; after that, no delegate is called again for the
        /// rest of the run.
        /// </summary>
        private bool m_CallbackPreviouslyFailed;

        private ushort m_SessionId;

        /// <summary>
        /// Denominator for sizing-phase progress, reset by each top-level folder walk or LCF group
        /// walk.
        /// </summary>
        private long m_TotalFilesToProcess;

        /// <summary>
        /// The backup index is required, so the later open-by-filename branch in EntryPoint is
        /// skipped for tasks built here. Peer-related settings are given fixed values, with
        /// DefaultPeerTimeout as the timeout.
        /// </summary>
        public RestoreTask(bool separateThread, bool isBackgroundTask, LocalCtrl.LcfGroup lcfGroup, LocalCtrl.LcfGroup deletedLcfGroup, ZalvoRix.BackupIndex bkupIndex, ZalmeliaSecrets secretData, bool createFolders, bool overwriteFiles, long restoreTime, FileRestoreDelegate fileRestoreDelegate, FolderRestoreDelegate folderRestoreDelegate, ProgressDelegate progressDelegate, Redirector redirector, string alternateRestorePath, string diffPathAndExeFilename):
            base(separateThread, isBackgroundTask, "RestoreTask")
        {
            if (bkupIndex == null)
                throw new ArgumentNullException("bkupIndex");

            initialise(false, false, lcfGroup, deletedLcfGroup, bkupIndex, secretData, createFolders, overwriteFiles, restoreTime, fileRestoreDelegate, folderRestoreDelegate, progressDelegate, redirector, diffPathAndExeFilename, null, 0, DefaultPeerTimeout, 0, false, null, null, false);
        }

        /// <summary>
        /// Hands out the result of Clone rather than the live m_Stats object that the restore
        /// methods keep incrementing on the task thread.
        /// </summary>
        public RestoreTaskStats GetStats()
        {
            return (RestoreTaskStats)m_Stats.Clone();
        }

        /// <summary>
        /// Runs on the task thread. Any exception is stored rather than thrown, and the nested
        /// finally blocks always end the peer channel and set TaskCompleted, even when a phase
        /// fails or is aborted.
        /// </summary>
        public override void EntryPoint()
        {
            IComm.PeerMsg.Msg[] msgTypes;
            IComm.PeerMsg ctrlMsg;
            PeerMsg rxMsg = null;

            try
            {
                DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
                TaskStarted = true;

                // Marked active here and inactive in the innermost finally, so the channel state
                // covers the whole run, including exception paths.
                if (m_Proxy != null)
                    m_Proxy.SetLocalChannelState(m_ChannelId, true);

                // With secrets and no proxy, the index opens with m_SecretData; any other case,
                // including every remote restore, opens it with ZalmeliaSecrets.Default().
                if (m_BkupIndex == null)
                {
                    if (m_SecretData != null && m_Proxy == null)
                        m_BkupIndex = ZalvoRix.BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, m_SecretData);
                    else
                        m_BkupIndex = ZalvoRix.BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, ZalmeliaSecrets.Default());
                }

                m_FileEncryptCompress = new FileEncryptCompress(m_SecretData);

                // Created after the index exists because DiffCtrl takes it; Stop and StopWithAbort
                // abort both of these helpers.
                m_DiffCtrl = new DiffCtrl(m_BkupIndex, m_Redirector, null, m_DiffObject, m_FileEncryptCompress, null);

                // Saved estimates are only considered for a real restore with no sizing pass
                // already requested and no estimate supplied. If no record is stored, sizing is
                // forced.
                if (!m_CalcRestoreSizeOnly && !m_RunSizingPhase && m_EstimatedStats == null)
                {
                    m_EstimatedStats = loadStatsFromRegistry(RestoreTaskDataRegistryKey);
                    if (m_EstimatedStats == null)
                    {
                        m_EstimatedStats = new RestoreTaskStats();
                        m_RunSizingPhase = true;
                    }
                    else
                    {
                        // If the root folder record was written after the stats were saved, the
                        // saved estimate may not match the index, so it is thrown away.
                        uint numRootFolders = 0;
                        List<ZalvoRix.FolderRecord> rootFolderRecords = m_BkupIndex.GetFoldersInFolder(".", 1, ref numRootFolders, null);
                        ZalvoRix.FolderRecord rootFolderRecord = rootFolderRecords.Count > 0 ? rootFolderRecords[0] : null;

                        bool ignoreLastWriteTime = false;
                        if (rootFolderRecord != null && rootFolderRecord.LastRecordWriteTime > m_EstimatedStats.LastWriteTime)
                            ignoreLastWriteTime = true;

                        // Both sides are UTC ticks, because saveStatsInRegistry stamps
                        // LastWriteTime with DateTime.Now.ToUniversalTime().Ticks. For example,
                        // stats saved at tick 500 and an LCF file rewritten at tick 600 give 600 >
                        // 500, so sizing is rerun.
                        long lcfLastWriteTime = 0;
                        if (m_LcfGroup != null && m_LcfGroup.PathAndFilename != null)
                        {
                            DateTime time = File.GetLastWriteTimeUtc(m_LcfGroup.PathAndFilename);
                            lcfLastWriteTime = time.Ticks;
                        }

                        long deletedLcfLastWriteTime = 0;
                        if (m_DeletedLcfGroup != null && m_DeletedLcfGroup.PathAndFilename != null)
                        {
                            DateTime time = File.GetLastWriteTimeUtc(m_DeletedLcfGroup.PathAndFilename);
                            deletedLcfLastWriteTime = time.Ticks;
                        }

                        // A newer LCF file, a newer deleted-files LCF file or a newer index root
                        // each make the estimate stale; a fresh empty estimate is created and the
                        // sizing phase is switched on.
                        if (lcfLastWriteTime > m_EstimatedStats.LastWriteTime || deletedLcfLastWriteTime > m_EstimatedStats.LastWriteTime || ignoreLastWriteTime)
                        {
                            m_EstimatedStats = new RestoreTaskStats();
                            m_RunSizingPhase = true;
                        }
                    }
                }

                // Must come after the sizing decision above, because the weights depend on the
                // final m_RunSizingPhase.
                calculateProgressWeightings();

                bool success = true;

                // A failed sizing pass jumps to Exit without restoring; the jump still runs both
                // finally blocks.
                if (m_RunSizingPhase || m_CalcRestoreSizeOnly)
                {
                    success = executePhaseSizing();
                    if (!success)
                        goto Exit;
                }

                if (!m_CalcRestoreSizeOnly)
                {
                    success = executePhaseRestore();
                }

                // Clears the stored estimate after a successful run; the finally block below still
                // calls saveStatsInRegistry with RemainingStats before the index can be released.
                if (success)
                    removeStatsFromRegistry(RestoreTaskDataRegistryKey);
            }
            catch (Exception e)
            {
                // Kept in m_LastException instead of propagating, so clean-up below always runs
                // and callers read the failure from the task afterwards.
                m_LastException = e;
            }
            finally
            {
                try
                {
                    // Forces a final 100%; it is only signalled if it is above the last reported
                    // value.
                    updateProgress(100);
                    // Needs m_BkupIndex, so it has to run before the index is released below.
                    // RemainingStats throws here if no estimate was ever set, and this catch
                    // swallows that.
                    try { saveStatsInRegistry(RestoreTaskDataRegistryKey, RemainingStats); }
                    catch (Exception) { /*not fatal*/ }

                    // Nulling the field after release means Stop will not call
                    // AbortCurrentOperation on a released index.
                    if (m_UnloadBkupIndexWhenComplete)
                    {
                        if (m_BkupIndex != null)
                        {
                            try
                            {
                                ZalvoRix.BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                                m_BkupIndex = null;
                            }
                            catch (Exception)
                            {
                                /*not fatal*/
                            }
                        }
                    }

                    // The callbacks added for this session are removed, so peer events arriving
                    // later no longer reach this task.
                    if (m_Proxy != null)
                    {
                        m_Proxy.FileStartCallback -= new ICommRx.FileStartDelegate(FileStartCallback);

                        // EndSessionReq is sent only when not aborted, still connected and the
                        // last failure was not a comms error. The reply is then awaited for at
                        // most 10000 ms, and its result is not checked.
                        ctrlMsg = new PeerMsg(PeerMsg.Msg.EndSessionReq, 1, 0);
                        if (!AbortRequested &&
                            m_Proxy.PeerConnectionStatus == IComm.ICommPeer.PeerConnectionStatus.Connected &&
                            !ZalmeliaException.ContainsCommsException(m_LastException) &&
                            m_Proxy.SendCtrlMsg(m_ChannelId, ctrlMsg, true, (int)m_PeerTimeout) == IComm.ICommCtrlMsg.TxResult.Ok)
                        {
                            msgTypes = new IComm.PeerMsg.Msg[] { IComm.PeerMsg.Msg.EndSessionResp };
                            m_Proxy.WaitForMsg(m_ChannelId, msgTypes, 10000, out rxMsg, true);
                        }

                        m_Proxy.PeerRxDelegate -= new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);
                        ICommPeer peer = m_Proxy.Peer;
                        peer.PeerConnectionStatusDelegate -= new IComm.ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);
                    }

                    // Clearing these stops any further file, folder or progress reports once the
                    // run is over.
                    m_SignalFileRestore = null;
                    m_SignalFolderRestore = null;
                    m_SignalProgress = null;

                    if (m_LcfGroup != null && m_LcfGroup.Persisted)
                    {
                        m_LcfGroup.SetDrive(m_Drive); // Always resave with original drive letter
                        m_LcfGroup.Save();
                    }

                    if (m_DeletedLcfGroup != null && m_DeletedLcfGroup.Persisted)
                    {
                        m_DeletedLcfGroup.SetDrive(m_Drive); // Always resave with original drive letter
                        m_DeletedLcfGroup.Save();
                    }
                }
                catch (Exception)
                {
                    /*not fatal*/
                }
                finally
                {
                    // Kept in its own finally, so the channel is deactivated and the session ended
                    // even if the clean-up above threw.
                    if (m_Proxy != null)
                    {
                        m_Proxy.SetLocalChannelState(m_ChannelId, false);
                        m_Proxy.EndSession(m_ChannelId);
                    }

                    // Set last, after all clean-up, so observers of TaskCompleted see the final
                    // state.
                    TaskCompleted = true;
                    DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
                }
            }

        // Target of the jump taken when sizing fails; control reaches it only after the finally
        // blocks have run.
        Exit:
            return;
        }

        /// <summary>
        /// True if either the proxy channel or the base thread is suspended, so a remote restore
        /// counts as suspended when only the peer side has paused.
        /// </summary>
        public override bool Suspended
        {
            get
            {
                if ((m_Proxy != null && m_Proxy.IsSuspended(m_ChannelId)) || base.Suspended)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// The proxy channel is paused before the thread, and localCall is passed through to both.
        /// </summary>
        public override void Suspend(bool localCall)
        {
            if (m_Proxy != null)
                m_Proxy.Suspend(m_ChannelId, localCall);

            base.Suspend(localCall);
        }

        /// <summary>
        /// localCall is passed to the proxy in both flag positions; onPeerConnectionStatusChanaged
        /// uses other combinations to clear suspensions.
        /// </summary>
        public override void Resume(bool localCall)
        {
            if (m_Proxy != null)
                m_Proxy.Resume(m_ChannelId, localCall, localCall);
            base.Resume(localCall);
        }

        /// <summary>
        /// After the base stop, the index's running operation and the proxy channel are
        /// interrupted. The diff and encrypt/compress helpers are aborted only for local calls; a
        /// peer StopReq arrives here via onCtrlMsg with localCall false.
        /// </summary>
        public override void Stop(bool localCall)
        {
            base.Stop(localCall);

            if (m_BkupIndex != null)
                m_BkupIndex.AbortCurrentOperation();

            if (m_Proxy != null)
                m_Proxy.Abort(m_ChannelId, localCall);

            if (localCall)
            {
                if (m_DiffObject != null)
                    m_DiffObject.Abort();

                if (m_DiffCtrl != null)
                    m_DiffCtrl.Abort();

                if (m_FileEncryptCompress != null)
                    m_FileEncryptCompress.Abort();
            }
        }

        /// <summary>
        /// Unlike Stop, this always aborts the helpers, lets the caller choose the abort flag sent
        /// through the proxy, and leaves the index operation alone. getFileFromPeer calls it with
        /// (true, false) after a failed wait.
        /// </summary>
        public void StopWithAbort(bool localCall, bool sendAbort)
        {
            base.Stop(localCall);

            if (m_Proxy != null)
                m_Proxy.Abort(m_ChannelId, sendAbort);

            if (m_DiffObject != null)
                m_DiffObject.Abort();

            if (m_DiffCtrl != null)
                m_DiffCtrl.Abort();

            if (m_FileEncryptCompress != null)
                m_FileEncryptCompress.Abort();
        }

        /// <summary>
        /// Only FileBytes is reduced, clamped at zero; other counters keep their estimated values.
        /// For example, an estimate of 1000 bytes with 400 processed leaves 600, and 1200 processed
        /// leaves 0.
        /// </summary>
        public RestoreTaskStats RemainingStats
        {
            get
            {
                RestoreTaskStats stats = (RestoreTaskStats)m_EstimatedStats.Clone();
                stats.FileBytes -= m_Stats.FileBytes;
                if (stats.FileBytes < 0)
                    stats.FileBytes = 0;
                return stats;
            }
        }

        /// <summary>
        /// Falls back to RestorePhase.None when no stats object exists.
        /// </summary>
        public RestorePhase CurrentPhase
        {
            get
            {
                return m_Stats != null ? m_Stats.Phase : RestorePhase.None;
            }
        }

        /// <summary>
        /// A null record is replaced by one built from the target path's file name and directory.
        /// Outside the restore phase nothing is counted or reported unless this is a size-only run,
        /// so an ordinary sizing pass stays silent.
        /// </summary>
        private void signalFileRestore(FileProgress progress, ZalvoRix.FileRecord fileRecord, string fullBkupPathAndFilename, string fullDestPathAndFilename, uint version, Exception exception)
        {
            try
            {
                if (fileRecord == null)
                {
                    fileRecord = new ZalvoRix.FileRecord(Path.GetFileName(fullDestPathAndFilename),
                                                           Path.GetDirectoryName(fullDestPathAndFilename),
                                                           m_SecretData);
                }

                if (m_Stats.Phase != RestorePhase.Restoring && !m_CalcRestoreSizeOnly)
                    return;

                switch (progress)
                {
                    case FileProgress.Success:
                    case FileProgress.FileExistsNoOverwrite:
                    case FileProgress.FileUpToDate:
                        m_Stats.FilesRestoredOk++;
                        break;
                    case FileProgress.Failed:
                        m_Stats.FilesRestoredFailed++;

                        // Stops the task on the first failed file; the file's exception replaces
                        // m_LastException, which shouldAbortTask then sees.
                        if (m_StopOnFirstError)
                        {
                            Stop();
                            if (exception != null)
                                m_LastException = exception;
                        }
                        break;
                    case FileProgress.Started:
                        m_Stats.FilesRestored++;
                        break;
                }

                // Matched by exact type, so subclasses of PathTooLongException are not counted. It
                // is counted on top of the Failed count, because restoreFile passes this exception
                // only with Failed.
                if (exception != null && exception.GetType() == typeof(System.IO.PathTooLongException))
                    m_Stats.FilesRestoredFailedNameTooLong++;

                if (m_SignalFileRestore != null && !m_CallbackPreviouslyFailed)
                    m_SignalFileRestore(progress, fileRecord, fullBkupPathAndFilename, fullDestPathAndFilename, version, exception);
            }
            catch (Exception e)
            {
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }
        }

        /// <summary>
        /// The delegate gets a copy, so mapping ParentName does not change the record held by
        /// restoreFiles. Root-level records, whose ParentName is ".", are passed without further
        /// mapping.
        /// </summary>
        private void signalFolderRestore(FolderProgress progress, ZalvoRix.FolderRecord folderRecord, Exception exception)
        {
            try
            {
                if (m_Stats.Phase != RestorePhase.Restoring && !m_CalcRestoreSizeOnly)
                    goto Exit;

                if (m_SignalFolderRestore != null && !m_CallbackPreviouslyFailed)
                {
                    ZalvoRix.FolderRecord folderRecordCopy = new ZalvoRix.FolderRecord(folderRecord);

                    const string root = ".";
                    if (String.Compare(folderRecordCopy.ParentName, root) != 0)
                        folderRecordCopy.ParentName = m_Redirector.MapDriveOnly(folderRecordCopy.ParentName, false);

                    m_SignalFolderRestore(progress, folderRecordCopy, exception);
                }
            }
            catch (Exception e)
            {
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }

        Exit:
            return;
        }

        /// <summary>
        /// Does nothing once a callback has failed, so progress is no longer reported after any
        /// delegate error.
        /// </summary>
        private void signalProgress(uint percentageComplete)
        {
            try
            {
                if (m_SignalProgress != null && !m_CallbackPreviouslyFailed)
                    m_SignalProgress(percentageComplete);
            }
            catch (Exception e)
            {
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }
        }

        /// <summary>
        /// A new RestorePhaseData is built for each report. On failure it calls StopInternal(true)
        /// only when no abort is already under way, rather than Stop as the other wrappers do.
        /// </summary>
        private void signalPhase(RestorePhase currentPhase)
        {
            try
            {
                if (m_SignalPhase != null && !m_CallbackPreviouslyFailed)
                {
                    RestorePhaseData phaseData = new RestorePhaseData(currentPhase);
                    m_SignalPhase(phaseData);
                }
            }
            catch (Exception e)
            {
                m_LastException = e;
                m_CallbackPreviouslyFailed = true;

                if (!AbortRequested)
                    StopInternal(true);
                throw;
            }
        }

        /// <summary>
        /// Processes one file record. Filtered files exit at once. Existing targets are compared or
        /// skipped, and the sizing phase stops before any file I/O. A restore fetches the backup
        /// files if remote, then copies or rebuilds the file from diffs and sets its attributes.
        /// True means the file was restored or correctly skipped as present; false means filtered,
        /// failed or thrown. Every path, including the early filter exit, passes through the
        /// finally block that adds the file's size to the stats.
        /// </summary>
        private bool restoreFile(ZalvoRix.FileRecord fileRecord, bool isLatestVersion, ZalvoRix.FolderRecord folderRecord)
        {
            bool success = false;
            string targetFilename = null;
            string backupFilename = null;
            // Unmapped source path, used as the key for the LCF size updates in the finally block.
            string pathAndFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;
            // Reporting copy with drive-mapped paths; index lookups and the backup filename still
            // use the original fileRecord.
            ZalvoRix.FileRecord modifiedRecord = new ZalvoRix.FileRecord(fileRecord);
            modifiedRecord.ParentFolder = m_Redirector.MapDriveOnly(fileRecord.ParentFolder, false);
            modifiedRecord.SrcFilePath = m_Redirector.MapDriveOnly(fileRecord.SrcFilePath, false);
            bool restoredFile = false;
            try
            {
                //
                // ** NOTE - signalFileRestore will update FilesRestored stat later...
                //
                m_Stats.FilesExamined++;

                // Files rejected here return false without a Started report, so they never appear
                // in the file callbacks.
                if (!fileSizeAndTimeOk(fileRecord))
                    goto Exit;

                backupFilename = ZalvoRix.BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
                // The target uses the full Map redirection, while reports use MapDriveOnly.
                targetFilename = m_Redirector.Map(fileRecord.SrcFilePath) + fileRecord.SrcFilename;
                signalFileRestore(FileProgress.Started, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, null);

                // check the file isn't unavailable
                if (fileRecord.IsUnavailable)
                {
                    signalFileRestore(FileProgress.Failed, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, new ZalmeliaException("Backup file or dependency not found"));
                    goto Exit;
                }

                bool fileExists = false;
                bool matchingFileExists = false;
                // A size-only run does no file-system checks, so fileExists stays false and every
                // available file reaches the sizing branch below.
                if (!m_CalcRestoreSizeOnly)
                {
                    //
                    // Decide what we are doing with the restore
                    //
                    fileExists = File.Exists(targetFilename);
                    if (fileExists)
                    {
                        matchingFileExists = isMatchingFile(fileRecord, targetFilename);

                        //
                        // Don't overwrite - rename restored file...
                        //
                        if (!m_OverwriteFiles && !matchingFileExists)
                        {
                            // The version number is added as a suffix, for example version 3 is
                            // passed to AddSuffix as "3". The existence check is repeated for the
                            // new name, so an earlier suffixed restore leads to
                            // FileExistsNoOverwrite below.
                            uint version = fileRecord.Version;
                            string suffixedFilename = PathUtils.AddSuffix(fileRecord.SrcFilename, version.ToString(CultureInfo.InvariantCulture));
                            targetFilename = m_Redirector.Map(fileRecord.SrcFilePath) + suffixedFilename;
                            fileExists = File.Exists(targetFilename);
                        }
                    }
                }

                //
                // Check the target path is usable
                //
                try
                {
                    // Both calls are made only to raise PathTooLongException before anything is
                    // written; other exceptions from them go to the outer catch as a failure.
                    PathUtils.ProcessPath(targetFilename, true);
                    Path.GetDirectoryName(targetFilename);
                }
                catch (PathTooLongException e)
                {
                    signalFileRestore(FileProgress.Failed, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, e);
                    goto Exit;
                }

                // With overwrite on, an exact match is reported up to date and anything else is
                // overwritten. With overwrite off, reaching here means the suffixed name also
                // exists, so the file is skipped.
                if (fileExists)
                {
                    if (m_OverwriteFiles)
                    {
                        if (matchingFileExists)
                        {
                            signalFileRestore(FileProgress.FileUpToDate, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, null);
                            m_Stats.FilesUpToDate++;
                            goto Success;
                        }
                    }
                    else
                    {
                        signalFileRestore(FileProgress.FileExistsNoOverwrite, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, null);
                        m_Stats.FilesNoRestoreFileExists++;
                        goto Success;
                    }
                }

                // Sizing counts the file as if restored without touching disk or peer, so the
                // finally block adds its size to the estimate.
                if (m_Stats.Phase == RestorePhase.Sizing)
                {
                    signalFileRestore(FileProgress.Success, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, null);
                    restoredFile = true;
                    success = true;
                    goto Exit;
                }

                // Remote restores fetch the full version and every diff up to this version before
                // the local presence check below.
                if (m_IsRemoteRestore)
                {
                    if (!getAllDiffFiles(fileRecord))
                    {
                        signalFileRestore(FileProgress.Failed, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, m_LastException);
                        goto Exit;
                    }
                }

                //
                // Try to get the file...
                //
                if (!File.Exists(backupFilename))
                {
                    // Reached when the backup file is still missing locally, including after a
                    // remote fetch.
                    signalFileRestore(FileProgress.Failed, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, new ZalmeliaException("Backup file not present"));
                    goto Exit;
                }

                //
                // Remove any attributes...
                //
                if (fileExists)
                {
                    // Clears ReadOnly, Hidden and System so the existing file can be overwritten,
                    // and keeps other bits. For example, ReadOnly|Archive becomes Archive, and the
                    // set call is skipped when nothing changes.
                    FileAttributes currAttributes = File.GetAttributes(targetFilename);
                    FileAttributes newAttributes = currAttributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
                    if (newAttributes != currAttributes)
                        File.SetAttributes(targetFilename, newAttributes);
                }

                //
                // Restore the file...
                //
                signalFileRestore(FileProgress.Unwrapping, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, null);

                // Non-difference records are copied with decompression and decryption as flagged.
                // Difference records are rebuilt by DiffCtrl from forward or reverse diffs for
                // this version.
                if (!fileRecord.IsDifference)
                {
                    ZalvoRix.FileRecord localFileRecord;
                    byte[] localFileHash, localBackupFileHash;
                    // The output record and both hashes are not used afterwards.
                    m_FileEncryptCompress.CopyDecompressDecrypt(backupFilename, targetFilename,
                                                                fileRecord.IsCompressed, fileRecord.IsEncrypted,
                                                                fileRecord.CreationTime, fileRecord.LastWriteTime,
                                                                folderRecord, m_CreateFolders,
                                                                out localFileRecord, out localFileHash, out localBackupFileHash, false, false);
                }
                else
                {
                    if (!fileRecord.IsReverseDifference)
                    {
                        m_DiffCtrl.RestoreFileFromDiffsWithRetry(targetFilename, fileRecord, fileRecord.Version);
                    }
                    else
                    {
                        m_DiffCtrl.RestoreFileFromReverseDiffsWithRetry(targetFilename, fileRecord, fileRecord.Version);
                    }
                }

                //
                // Set attributes
                //
                File.SetAttributes(targetFilename, (FileAttributes)fileRecord.FileAttributes);

                // For remote restores, the local copies of versions 1 to this version are deleted
                // after the success report.
                signalFileRestore(FileProgress.Success, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, null);
                restoredFile = true;

                // for remote restores only, delete the backed up files
                if (m_IsRemoteRestore) deleteBkupFiles(fileRecord);

            // The up-to-date and no-overwrite paths land here, returning true with restoredFile
            // left false.
            Success:
                success = true;

            Exit:
                return success;
            }
            catch (Exception e)
            {
                // Any exception is recorded and reported as Failed, then control falls to the
                // final return false.
                m_LastException = e;
                signalFileRestore(FileProgress.Failed, modifiedRecord, backupFilename, targetFilename, fileRecord.Version, e);
            }
            finally
            {
                // get deleted status
                bool deleted = fileRecord.IsDeleted;

                // Both branches add OriginalFileSize to FileBytes, so the byte total grows for
                // every record passed in. restoredFile only sets the flag given to
                // UpdateLcfSizesIfFileIncluded, and deleted files update the deleted-files group
                // when it exists.
                if (restoredFile)
                {
                    m_Stats.FileBytes += fileRecord.OriginalFileSize;
                    if (deleted)
                    {
                        if (m_DeletedLcfGroup != null)
                            m_DeletedLcfGroup.UpdateLcfSizesIfFileIncluded(pathAndFilename, fileRecord.OriginalFileSize, true, true);
                    }
                    else
                    {
                        m_LcfGroup.UpdateLcfSizesIfFileIncluded(pathAndFilename, fileRecord.OriginalFileSize, true, true);
                    }

                }
                else
                {
                    m_Stats.FileBytes += fileRecord.OriginalFileSize;
                    if (deleted)
                    {
                        if (m_DeletedLcfGroup != null)
                            m_DeletedLcfGroup.UpdateLcfSizesIfFileIncluded(pathAndFilename, fileRecord.OriginalFileSize, false, true);
                    }
                    else
                    {
                        m_LcfGroup.UpdateLcfSizesIfFileIncluded(pathAndFilename, fileRecord.OriginalFileSize, false, true);
                    }
                }
            }
            // Reached only after the catch block, because every other path returns inside the try.
            return false;
        }

        /// <summary>
        /// Passed to the checksum routine so hashing a large file can stop once an abort is
        /// requested.
        /// </summary>
        private bool abortRequestedCallback()
        {
            return AbortRequested;
        }

        /// <summary>
        /// Length, UTC last-write ticks and UTC creation ticks must all equal the record before any
        /// hashing. Only then is a fast checksum taken, shortened to the stored hash size and
        /// compared byte by byte. Exceptions from opening or hashing propagate to restoreFile,
        /// which reports the file as failed.
        /// </summary>
        private bool isMatchingFile(ZalvoRix.FileRecord fileRecord, string targetFilename)
        {
            bool match = false;
            byte[] hashOut = null;
            FileStream fsSource = null;
            try
            {
                match = false;
                FileInfo fileInfo = new FileInfo(targetFilename);
                if (fileInfo.Length == fileRecord.OriginalFileSize &&
                    fileInfo.LastWriteTimeUtc.Ticks == fileRecord.LastWriteTime &&
                    fileInfo.CreationTimeUtc.Ticks == fileRecord.CreationTime)
                {
                    match = true;

                    //
                    // Hash the file as this is a fast operation in relation to hashing
                    //
                    fsSource = File.Open(targetFilename, FileMode.Open, FileAccess.Read);
                    hashOut = null;
                    if (!SecurityUtils.CalcChecksumFast(fsSource, out hashOut, fsSource.Length, new SecurityUtils.AbortDelegate(abortRequestedCallback)))
                        throw new ZalmeliaException("Failed to calculate restore file checksum for: " + targetFilename);

                    //
                    // Compare hashes
                    //
                    byte[] hashOutShortened = SecurityUtils.SquashBytes(hashOut, (int)ZalvoRix.FileRecord.MaxBkupFileHashSize);
                    uint index;
                    for (index = 0; index < ZalvoRix.FileRecord.MaxBkupFileHashSize; index++)
                    {
                        if (hashOutShortened[index] != fileRecord.OriginalFileHash[index])
                        {
                            match = false;
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Closes the stream on every path, including a checksum failure or abort.
                if (fsSource != null)
                {
                    fsSource.Close();
                    fsSource.Dispose();
                    fsSource = null;
                }
            }

            return match;
        }

        /// <summary>
        /// Depth-first walk of one index folder: every needed subfolder is processed recursively
        /// before this folder's own files. It returns false on abort, peer loss or a failed
        /// subfolder. A folder-level exception is reported as Failed but returns true unless an
        /// abort was requested.
        /// </summary>
        private bool restoreFiles(ZalvoRix.FolderRecord folder)
        {
            uint numOfSubDirectories = 0;
            bool success;
            ZalvoRix.FolderRecord subfolder = null;
            string folderName;
            List<ZalvoRix.FolderRecord> subFolderRecords;
            List<ZalvoRix.FileRecord> fileRecords = null;
            ZalvoRix.FileRecord fileRecord = null;
            Exception exception = null;

            success = true;

            //
            // Check peer connection still OK
            //
            if (!checkPeerConnectionState())
                return false;

            //
            // Quit?
            //
            CheckSuspend();
            if (AbortRequested)
                return false;

            m_Stats.FoldersExamined++;

            //
            // folder record with redirected drive where ParentName specifies the root directory
            //
            ZalvoRix.FolderRecord redirectedRecord = new ZalvoRix.FolderRecord(folder);

            // Root-level folders carry the drive in SubfolderName; deeper folders carry it in
            // ParentName. The index key folderName stays unmapped, and only the reporting copy is
            // redirected.
            const string root = ".";
            if (String.Compare(redirectedRecord.ParentName, root) == 0)
            {
                folderName = folder.SubfolderName;
                redirectedRecord.SubfolderName = m_Redirector.MapDriveOnly(folder.SubfolderName, false);
            }
            else
            {
                folderName = folder.ParentName + folder.SubfolderName;
                redirectedRecord.ParentName = m_Redirector.MapDriveOnly(folder.ParentName, false);
            }

            try
            {
                // We don't need to create any directories here, restoreFile takes care of that

                signalFolderRestore(FolderProgress.Started, redirectedRecord, null);

                //
                // Process subfolders...
                //
                subFolderRecords = m_BkupIndex.GetFoldersInFolder(folderName, UInt16.MaxValue, ref numOfSubDirectories, null);
                if (subFolderRecords != null && numOfSubDirectories > 0)
                {
                    foreach (ZalvoRix.FolderRecord subfolderRecord in subFolderRecords)
                    {
                        subfolder = subfolderRecord;
                        // Skipped subfolders still add their FileCount to FilesExamined, so sizing
                        // progress keeps moving.
                        if (parseFolder(subfolder))
                        {
                            success = restoreFiles(subfolder);
                            if (!success)
                                goto Exit;
                        }
                        else
                        {
                            m_Stats.FilesExamined += (int)subfolder.FileCount;
                        }
                    }
                }

                if (AbortRequested)
                    return false;

                //
                // Process the files at the current folder
                //
                uint fileCount = 0;
                // Passes BkupAttributeRemoved as the last argument to GetFilesInFolder.
                fileRecords = m_BkupIndex.GetFilesInFolder(folderName, UInt16.MaxValue, ref fileCount, null, ZalvoRix.FileRecord.BkupAttributeRemoved);

                foreach (ZalvoRix.FileRecord fr in fileRecords)
                {
                    fileRecord = fr;

                    // Check peer connection still OK
                    if (!checkPeerConnectionState())
                        return false;

                    //
                    // Are we being asked to quit?
                    //
                    CheckSuspend();
                    if (AbortRequested)
                        return false;

                    // A file that was not restored only ends the walk if shouldAbortTask says so;
                    // otherwise the next file is processed.
                    bool fileWasRestored = restoreFileIfAllowed(fileRecord, folder);
                    if (!fileWasRestored && shouldAbortTask())
                        return false;

                    updateProgress();
                }

                signalFolderRestore(FolderProgress.Success, redirectedRecord, null);
                // After reporting Success, the folder counts as successful only if no abort
                // arrived in the meantime.
                success = !AbortRequested;
                goto Exit;
            }
            catch (Exception localException)
            {
                // If the failure report itself throws, the exception leaves this method and
                // reaches the caller.
                exception = localException;
                signalFolderRestore(FolderProgress.Failed, redirectedRecord, exception);
                success = !AbortRequested;
                goto Exit;
            }

        Exit:
            return success;
        }

        /// <summary>
        /// A folder is walked when either LCF group marks its path, subfolders or files as included
        /// and checkFolderSetLists also accepts it for that group.
        /// </summary>
        private bool parseFolder(ZalvoRix.FolderRecord folderRecord)
        {
            bool folderIsNeeded = false;

            string folderName;
            if (folderRecord.ParentName == ".")
                folderName = folderRecord.SubfolderName;
            else
                folderName = folderRecord.ParentName + folderRecord.SubfolderName;

            // check live file list
            LocalCtrl.PathData pathData = m_LcfGroup.GetPathData(folderName);
            if (pathData.IsIncluded || pathData.HasIncludedSubfolders || pathData.HasIncludedFiles)
            {
                if (checkFolderSetLists(folderRecord, m_LcfGroup) != null)
                    folderIsNeeded = true;
            }

            // check deleted file list
            LocalCtrl.PathData deletedPathData = m_DeletedLcfGroup.GetPathData(folderName);
            if (deletedPathData.IsIncluded || deletedPathData.HasIncludedSubfolders || deletedPathData.HasIncludedFiles)
            {
                if (checkFolderSetLists(folderRecord, m_DeletedLcfGroup) != null)
                    folderIsNeeded = true;
            }

            return folderIsNeeded;
        }

        /// <summary>
        /// Chooses the deleted-files group for records with BkupAttributeDeleted, and accepts the
        /// file when that group is null. It rejects a file only when both creation and last-write
        /// time are before EarliestTime, or when a non-zero MaxOriginalFileSize is exceeded. For
        /// example, a maximum of 1000 rejects 1001 bytes, while a maximum of 0 sets no limit.
        /// </summary>
        private bool fileSizeAndTimeOk(ZalvoRix.FileRecord fileRecord)
        {
            LocalCtrl.LcfGroup lcfGroup;
            if ((fileRecord.BkupAttributes & ZalvoRix.FileRecord.BkupAttributeDeleted) != 0)
                lcfGroup = m_DeletedLcfGroup;
            else
                lcfGroup = m_LcfGroup;

            if (lcfGroup == null)
                return true;

            if (fileRecord.CreationTime < lcfGroup.EarliestTime && fileRecord.LastWriteTime < lcfGroup.EarliestTime)
                return false; // too old;

            if (lcfGroup.MaxOriginalFileSize != 0 && fileRecord.OriginalFileSize > lcfGroup.MaxOriginalFileSize)
                return false; // too big;

            return true;
        }

        /// <summary>
        /// Restores from one group's explicit lists instead of walking the index. For each LCF in
        /// key order, versioned entries are handled first and then plain included names. A file
        /// failure returns false only when shouldAbortTask agrees.
        /// </summary>
        private bool restoreFromLCFGroup(LocalCtrl.LcfGroup lcfGroup)
        {
            ZalvoRix.FileRecord fileRecord = null;
            ZalvoRix.FolderRecord folderRecord = null;
            string msg;
            SortedList<uint, LocalCtrl.LocalCtrlFile> lcfFiles;

            lcfFiles = lcfGroup.LcfList;
            // The sizing denominator is the number of included plain and versioned entries in this
            // group.
            m_TotalFilesToProcess = lcfGroup.IncludedFileListCount() + lcfGroup.IncludedVersionedFileListCount();

            foreach (KeyValuePair<uint, LocalCtrl.LocalCtrlFile> keyValuePair in lcfFiles)
            {
                LocalCtrl.LocalCtrlFile lcf = lcfFiles[keyValuePair.Key];

                //
                // Versioned files
                //
                foreach (LocalCtrl.VersionedFilename versionedFilename in lcf.IncludedVersionedFiles)
                {
                    bool usingLatestVersionOfFile = true;

                    //
                    // Check that LCF file list hasn't changed file to be restored
                    //
                    if (lcfGroup.FindLatestIncludedVersionedFile(versionedFilename.Filename) != versionedFilename.Version)
                        continue; // file included in versions but LCF list indicates otherwise

                    // The latest record is fetched with time 0, then replaced by the exact version
                    // when they differ; in that case the file is not the latest version.
                    if (m_BkupIndex.GetFileData(versionedFilename.Filename, 0, out fileRecord))
                    {
                        bool indexFound = true;
                        if (fileRecord.Version != versionedFilename.Version)
                        {
                            indexFound = m_BkupIndex.GetFileDataVersion(versionedFilename.Filename, versionedFilename.Version, out fileRecord);
                            usingLatestVersionOfFile = false;
                        }

                        // The folder record is needed because the non-diff copy in restoreFile
                        // takes it along with m_CreateFolders.
                        if (indexFound && m_BkupIndex.GetFolder(fileRecord.SrcFilePath, out folderRecord))
                        {
                            ZalvoRix.FileRecord tmpFileRecord = checkFileSetLists(fileRecord, lcfGroup);
                            if (tmpFileRecord != null)
                            {
                                bool fileRestored = restoreFile(tmpFileRecord, usingLatestVersionOfFile, folderRecord);
                                if (!fileRestored && shouldAbortTask())
                                    return false;
                            }
                        }
                        else
                        {
                            msg = "No file record found for requested file version";
                            signalFileRestore(FileProgress.Failed, fileRecord, versionedFilename.Filename, versionedFilename.Filename, versionedFilename.Version, new ZalmeliaException(msg));
                        }
                    }
                    else
                    {
                        msg = "No file record found for requested file version";
                        signalFileRestore(FileProgress.Failed, fileRecord, versionedFilename.Filename, versionedFilename.Filename, versionedFilename.Version, new ZalmeliaException(msg));
                    }

                    updateProgress();
                }

                //
                // Non-versioned files
                //
                foreach (string filename in lcf.IncludedFiles)
                {
                    uint lcfCalcVersion = 0;

                    //
                    // Files with an included version are handled by the versioned files above
                    //
                    if (lcfGroup.IsInIncludedVersionedFileList(filename, out lcfCalcVersion))
                        continue; // Bkup orders required files topmost...

                    //
                    // Check that LCF file list hasn't changed file to be restored
                    //
                    if (lcfGroup.FindFirstIncludedFile(filename).LcfId != lcf.LcfId)
                        continue; // file included in more than one loaded file but this is not the top file...

                    // A restore time of 0 asks for the latest record; otherwise the index returns
                    // the record for that point in time.
                    if (m_BkupIndex.GetFileData(filename, m_RestoreTime, out fileRecord) &&
                        m_BkupIndex.GetFolder(fileRecord.SrcFilePath, out folderRecord))
                    {
                        ZalvoRix.FileRecord tmpFileRecord = checkFileSetLists(fileRecord, lcfGroup);
                        if (tmpFileRecord != null)
                        {
                            bool fileRestored = restoreFile(tmpFileRecord, true, folderRecord);
                            if (!fileRestored && shouldAbortTask())
                                return false;
                        }
                    }
                    else
                    {
                        // Bad - couldn't find it...
                        if (m_RestoreTime != 0)
                            msg = "No version of the file was backed up on or prior to specified date.";
                        else
                            msg = "No version of file found in backup index.";
                        // A null record makes signalFileRestore build a placeholder from the
                        // filename.
                        signalFileRestore(FileProgress.Failed, null, filename, filename, 0, new ZalmeliaException(msg));
                    }

                    updateProgress();
                }
            }

            return true;
        }

        /// <summary>
        /// Walks each top-level index folder that parseFolder accepts, and stops at the first walk
        /// that returns false.
        /// </summary>
        private bool restoreFromBackupIndex()
        {
            // Walk the index:
            uint numOfSubDirectories = 0;
            foreach(ZalvoRix.FolderRecord subfolder in m_BkupIndex.GetFoldersInFolder(".", UInt16.MaxValue, ref numOfSubDirectories, null))
            {
                // The denominator is reset to each top-level folder's FileCount while
                // FilesExamined keeps growing across folders, so later folders soon reach the 100%
                // clamp. For example, 60 examined against 120 gives 50%.
                m_TotalFilesToProcess = subfolder.FileCount;
                if (parseFolder(subfolder))
                {
                    if (!restoreFiles(subfolder))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the record to restore for a file found in the index walk, or null. It is null
        /// when the group does not include the path or the fileset check fails. A versioned entry
        /// selects that exact version. Otherwise m_RestoreTime selects the record in effect at that
        /// time, and removed records are dropped.
        /// </summary>
        private ZalvoRix.FileRecord getRecordToRestore(ZalvoRix.FileRecord fileRecord, LocalCtrl.LcfGroup lcfGroup)
        {
            ZalvoRix.FileRecord fileRecordToRestore = null;
            string pathAndFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;

            if (lcfGroup.IsFileIncluded(pathAndFilename))
            {
                //
                // Now determine what exact version of the file is to be restored...
                //
                uint lcfVersion;
                if (lcfGroup.IsInIncludedVersionedFileList(pathAndFilename, out lcfVersion))
                {
                    if (lcfVersion != fileRecord.Version)
                        m_BkupIndex.GetFileDataVersion(pathAndFilename, lcfVersion, out fileRecordToRestore);
                    else
                        fileRecordToRestore = fileRecord;
                }
                else
                {
                    if (m_RestoreTime != 0)
                    {
                        // find the last backup on or before the specified date
                        if ((fileRecord.BkupTime != 0 || fileRecord.LastWriteTime > m_RestoreTime) && (fileRecord.BkupTime == 0 || fileRecord.BkupTime > m_RestoreTime))
                        {
                            m_BkupIndex.GetFileData(pathAndFilename, m_RestoreTime, out fileRecordToRestore);
                        }
                        else
                        {
                            fileRecordToRestore = fileRecord;
                        }
                    }
                    else
                    {
                        // 0 = latest
                        fileRecordToRestore = fileRecord;
                    }

                    // Only the non-versioned path drops removed records; an explicitly versioned
                    // entry is kept even if removed.
                    if (fileRecordToRestore != null && (fileRecordToRestore.BkupAttributes & ZalvoRix.FileRecord.BkupAttributeRemoved) != 0)
                        fileRecordToRestore = null;
                }

                //
                // double check we need to restore this file
                //
                fileRecordToRestore = checkFileSetLists(fileRecordToRestore, lcfGroup);
            }
            return fileRecordToRestore;
        }

        /// <summary>
        /// The record's deleted flag chooses which LCF group decides. Records not chosen count as
        /// examined but not restored and return false, which callers pass to shouldAbortTask.
        /// </summary>
        private bool restoreFileIfAllowed(ZalvoRix.FileRecord fileRecord, ZalvoRix.FolderRecord folderRecord)
        {
            ZalvoRix.FileRecord fileRecordToRestore = null;
            if (fileRecord.IsDeleted)
                fileRecordToRestore = getRecordToRestore(fileRecord, m_DeletedLcfGroup);
            else
                fileRecordToRestore = getRecordToRestore(fileRecord, m_LcfGroup);

            if (fileRecordToRestore != null)
            {
                // isLatestVersion is true when the chosen record has the same version as the one
                // found in the index walk.
                bool isLatestVersion = (fileRecordToRestore.Version == fileRecord.Version) ? true : false;
                return restoreFile(fileRecordToRestore, isLatestVersion, folderRecord);
            }
            else
            {
                m_Stats.FilesExamined++;
                m_Stats.FilesExaminedNoRestore++;
            }
            return false;
        }

        /// <summary>
        /// Clamps to 0..100 and stores the value for the current phase. In combined mode, the value
        /// is turned into a weighted total; for example, with weights 5 and 95, sizing at 100 and
        /// restore at 40 give 5 + 38 = 43. Only values above the last reported one are signalled.
        /// </summary>
        private void updateProgress(long newProgress)
        {
            //
            // Adjust to be absolute value
            //
            long percentageComplete = newProgress;
            if (newProgress < 0)
                percentageComplete = 0;
            else if (newProgress > 100)
                percentageComplete = 100;

            switch (m_Stats.Phase)
            {
                case RestorePhase.Sizing:
                    m_SizingProgress = percentageComplete;
                    break;

                case RestorePhase.Restoring:
                    m_RestoreProgress = percentageComplete;
                    break;
            }

            if (m_ReportSinglePercentageOnly)
            {
                percentageComplete = (m_RestoreProgressTotal * m_RestoreProgress / 100) + (m_SizingProgressTotal * m_SizingProgress / 100);
            }

            if (m_LastReportedProgress < percentageComplete)
            {
                m_LastReportedProgress = percentageComplete;
                signalProgress((uint)percentageComplete);
            }
        }

        /// <summary>
        /// Sizing progress is files examined over m_TotalFilesToProcess, with 100 when that total
        /// is zero or less. Restore progress is bytes processed over the estimated bytes, with a
        /// floor of 1 byte. For example, 250 of 1000 bytes gives 25 by integer division, and both
        /// are clamped to 100.
        /// </summary>
        private void updateProgress()
        {
            long percentageComplete;
            switch (m_Stats.Phase)
            {
                case RestorePhase.Sizing:
                    {
                        long totalFilesToProcess = m_TotalFilesToProcess;
                        if (totalFilesToProcess <= 0)
                            percentageComplete = 100;
                        else
                        {
                            percentageComplete = (m_Stats.FilesExamined * 100) / totalFilesToProcess;
                            if (percentageComplete > 100)
                                percentageComplete = 100;
                        }
                        m_SizingProgress = percentageComplete;
                    }
                    break;

                case RestorePhase.Restoring:
                    {
                        long totalBytesToProcess = 1;
                        if (m_EstimatedStats.FileBytes > 0)
                            totalBytesToProcess = m_EstimatedStats.FileBytes;

                        percentageComplete = (m_Stats.FileBytes * 100) / totalBytesToProcess;
                        if (percentageComplete > 100)
                            percentageComplete = 100;

                        m_RestoreProgress = percentageComplete;
                    }
                    break;

                // Phases other than sizing and restoring report nothing.
                default:
                    goto Exit;
            }

            updateProgress(percentageComplete);

        Exit:
            return;
        }

        /// <summary>
        /// Fetches the backup chain a version needs: up to 99999 version records, back to the last
        /// full version at or before the target. For example, versions 1 (full), 2 and 3 (diffs)
        /// with target 3 fetch 1, 2 and 3. A broken chain throws; otherwise it returns true.
        /// </summary>
        private bool getAllDiffFiles(ZalvoRix.FileRecord fileRecord)
        {
            List<ZalvoRix.FileRecord> fileRecords = m_BkupIndex.GetFileBackupVersions(fileRecord.SrcFilePath, fileRecord.SrcFilename, 99999);
            bool lastVersionOk = false;
            uint lastFullVersion = getLastFullVersionOfFile(fileRecords, out lastVersionOk, fileRecord.Version);
            if (!lastVersionOk)
                throw new ZalmeliaException("Remote file cannot be restored - missing file or corrupt backup files", m_LastException);

            ICommRx.GetFileResult lastGetResult = ICommRx.GetFileResult.Ok;
            foreach (ZalvoRix.FileRecord transferFileRecord in fileRecords)
            {
                if (transferFileRecord.Version <= fileRecord.Version && transferFileRecord.Version >= lastFullVersion)
                {
                    getFileFromPeer(transferFileRecord.BkupFilename, transferFileRecord, ref lastGetResult);
                }
            }
            return true;
        }

        /// <summary>
        /// Requests one backup file from the peer into its local backup path. A usable local copy
        /// is kept: same size as recorded, no .xml sibling and a readable pre-header. Otherwise the
        /// stale copy is deleted and the file is requested again. Every failure throws, and an
        /// abort during the wait returns NotAttempted.
        /// </summary>
        private ICommRx.GetFileResult getFileFromPeer(string filename, ZalvoRix.FileRecord fileRecord, ref ICommRx.GetFileResult lastGetResult)
        {
            string outFilename = ZalvoRix.BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
            PeerMsg rxMsg = null;
            IComm.ICommCtrlMsg.RxResult rxResult;
            MemoryStream waitForSessionIdMemStream = null;
            BinaryFormatter formatter;
            BkupFileHeader.FileHeader outFileHeader = null;

            // Unavailable versions are refused before any request is sent.
            if ((fileRecord.BkupAttributes & ZalvoRix.FileRecord.BkupAttributeUnavailable) != 0)
                throw new ZalmeliaException("GetFileFromPeer: Version not available " + outFilename + ":" + fileRecord.Version, m_LastException);

            //
            // Create any dir that may be needed locally to store the backup file
            //
            if (!Directory.Exists(Path.GetDirectoryName(outFilename)))
                Directory.CreateDirectory(Path.GetDirectoryName(outFilename));

            // Only a copy of the exact recorded size with no .xml sibling is checked for reuse.
            if (File.Exists(outFilename) && new FileInfo(outFilename).Length == fileRecord.BackupFileSize &&
                !File.Exists(Path.ChangeExtension(outFilename, ".xml")))
            {
                // It is possible to get here if a previous RestoreTask failed (i.e. ctrl-m, ctrl-n, some connection error...) 
                // without having closed the backup file, open in shared mode will not delete the file. 
                // (It should be closed because the peer unlocks the file and deletes it after it finished the GetFile which
                // scenario is not exactly the case on first start)

                if (BkupFileHeader.InputFilePreHeader(outFilename, ref outFileHeader))
                { 
                    // file already present
                    return ICommRx.GetFileResult.Ok;
                }
                else
                  File.Delete(outFilename);
            }

            waitForSessionIdMemStream = new MemoryStream();
            formatter = new BinaryFormatter();
            m_CurrentRxFileRecord = fileRecord;

            TaskMessages.RestoreFileDataReq restoreFileDataReq;
            ZalvoRix.FileRecord encFileRecord = fileRecord;
            // When the record's strings are not already encrypted, an encrypted clone made with
            // m_SecretData is sent instead.
            if ((fileRecord.BkupAttributes & ZalvoRix.FileRecord.BkupAttributeStringsEncrypted) == 0)
                encFileRecord = fileRecord.CloneEncrypted(m_SecretData);

            restoreFileDataReq = new RestoreFileDataReq(encFileRecord);
            formatter.Serialize(waitForSessionIdMemStream, restoreFileDataReq);
            PeerMsg txMsg = new PeerMsg(PeerMsg.Msg.GetFileReq, 0, (int)waitForSessionIdMemStream.Length);
            // Only Length bytes are copied, because GetBuffer may return a larger array than the
            // data written.
            System.Array.Copy(waitForSessionIdMemStream.GetBuffer(), txMsg.Buffer, (int)waitForSessionIdMemStream.Length);

            IComm.ICommCtrlMsg.TxResult txResult = m_Proxy.SendCtrlMsg(m_ChannelId, txMsg, true, (int)m_PeerTimeout);
            if (txResult != IComm.ICommCtrlMsg.TxResult.Ok)
                throw new ZalmeliaException("GetFileFromPeer returned: " + txResult.ToString(), ZalmeliaException.Type.Communications, m_LastException);

            IComm.PeerMsg.Msg[] msgTypes = new IComm.PeerMsg.Msg[] { IComm.PeerMsg.Msg.GetFileResp };

            // Timeouts are retried only while the task is suspended. An abort returns
            // NotAttempted, and a timeout while not suspended leaves the loop and fails below.
            for (;;)
            {
                rxResult = m_Proxy.WaitForMsg(m_ChannelId, msgTypes, (int)m_PeerTimeout, out rxMsg, true);
                if (rxResult != IComm.ICommCtrlMsg.RxResult.Timeout)
                    break;

                CheckSuspend();
                if (AbortRequested)
                    return ICommRx.GetFileResult.NotAttempted; // ABORTED

                if (!SuspendRequested)
                    break;
            }

            // A failed wait aborts locally without sending an abort to the peer, then throws a
            // comms-typed exception.
            if (rxResult != IComm.ICommCtrlMsg.RxResult.OK)
            {
                StopWithAbort(true, false);
                if (rxMsg == null)
                    throw new ZalmeliaException("GetFileFromPeer wait for GetFileResp failed: " + rxResult.ToString(), ZalmeliaException.Type.Communications, m_LastException);
                else
                    throw new ZalmeliaException("GetFileFromPeer wait GetFileResp failed: " + rxResult.ToString() + ":" + rxMsg.Result.ToString(), ZalmeliaException.Type.Communications, m_LastException);
            }

            if (rxMsg != null)
            {
                // NotFound is thrown as a plain exception, not a comms one, so shouldAbortTask
                // does not treat it as a connection failure.
                if (rxMsg.Result == IComm.PeerMsg.MsgResult.NotFound)
                {
                    throw new ZalmeliaException("Backup file not found on partner machine: " + filename);
                }
                else if (rxMsg != null && rxMsg.Result == PeerMsg.MsgResult.Ok)
                {
                    // After the transfer, the file must exist with the recorded BackupFileSize and
                    // no .xml sibling to count as received.
                    ICommRx.GetFileResult getResult = m_Proxy.GetFile(m_ChannelId, m_PeerTimeout, out lastGetResult);
                    if (getResult == ICommRx.GetFileResult.Ok)
                    {
                        // Ok so far - do we have the file where we expect it? RevDif should be located in same folder with same name as the main backup file
                        if (File.Exists(outFilename))
                        {
                            if (new FileInfo(outFilename).Length != fileRecord.BackupFileSize)
                            {
                                throw new ZalmeliaException("GetFileFromPeer: Header BkupFileSize mismatch with real file size " + outFilename);
                            }

                            if (!File.Exists(Path.ChangeExtension(outFilename, ".xml")))
                                return ICommRx.GetFileResult.Ok;
                        }
                        throw new ZalmeliaException("GetFileFromPeer: GetFile ok but file not present " + outFilename);
                    }
                    else
                    {
                        throw new ZalmeliaException("GetFileFromPeer " + fileRecord.BkupFilename + "(" + fileRecord.Version + "):" + getResult.ToString() + ":" + lastGetResult.ToString(), ZalmeliaException.Type.Communications, m_LastException);
                    }
                }
            }

            throw new ZalmeliaException("GetFileFromPeer failed: " + rxMsg.Result.ToString(), ZalmeliaException.Type.Communications, m_LastException);
        }

        /// <summary>
        /// Only messages for this channel and session are acted on; peer requests are applied with
        /// localCall false.
        /// </summary>
        private void onCtrlMsg(IComm.ICommPeer peer, int channelId, IComm.PeerMsg msg)
        {
            if (channelId == m_ChannelId && msg.SessionId == m_SessionId)
            {
                if (msg.MsgType == PeerMsg.Msg.StopReq)
                {
                    Stop(false);
                }
                else if (msg.MsgType == PeerMsg.Msg.SuspendReq)
                {
                    Suspend(false);
                }
                else if (msg.MsgType == PeerMsg.Msg.ResumeReq)
                {
                    Resume(false);
                }
            }
        }

        /// <summary>
        /// Any status other than Connected clears both local and remote suspension on the proxy and
        /// the base thread, so the task is not left paused; the walk loops then detect the
        /// disconnect.
        /// </summary>
        private void onPeerConnectionStatusChanaged(IComm.ICommPeer peer, IComm.ICommPeer.PeerConnectionStatus status)
        {
            if (status != IComm.ICommPeer.PeerConnectionStatus.Connected)
            {
                m_Proxy.Resume(m_ChannelId, true, false);
                m_Proxy.Resume(m_ChannelId, false, false);
                base.Resume(false);
                base.Resume(true);
            }
        }

        // delete the local copies of the remote backup files
        private void deleteBkupFiles(ZalvoRix.FileRecord fileRecord)
        {
            // delete each version
            for (uint counter = 1; counter <= fileRecord.Version; counter++)
            {
                // Build backup file name
                ZalvoRix.FileRecord newRecord = new ZalvoRix.FileRecord(fileRecord);
                // Builds the backup filename of each version from 1 up to the restored version,
                // for example 1, 2 and 3 for version 3, and deletes each one present locally.
                newRecord.Version = counter;
                string outFilename = ZalvoRix.BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, newRecord);

                // check it exists locally
                if (File.Exists(outFilename))
                    File.Delete(outFilename); // delete it
            }
        }

        /// <summary>
        /// An empty or null required list accepts everything, and an empty or null actual list then
        /// rejects. Otherwise any shared ID matches; for example, actual {2,5} and required {5}
        /// match.
        /// </summary>
        private static bool oneOrMoreFileSetsMatch(ushort[] pActualFileSets, ushort[] pRequiredFileSets)
        {
            if (pRequiredFileSets == null || pRequiredFileSets.Length == 0)
                return true; // everything required

            if (pActualFileSets == null || pActualFileSets.Length == 0)
                return false;

            foreach (ushort actFileSet in pActualFileSets)
            {
                foreach (ushort reqFileSet in pRequiredFileSets)
                {
                    if (reqFileSet == actFileSet)
                        return true; // file included in one or more active filesets
                }
            }

            return false; // nothing matches
        }

        /// <summary>
        /// True only for a non-null group with no included paths, excluded paths, excluded files or
        /// wildcards. Both groups must pass for the phases to use restoreFromLCFGroup instead of
        /// the index walk.
        /// </summary>
        private static bool lcfContainsVersionedFilesOnly(LocalCtrl.LcfGroup lcfGroup)
        {
            if (lcfGroup != null
                && lcfGroup.IncludedPathListCount() == 0
                && lcfGroup.ExcludedPathListCount() == 0
                && lcfGroup.ExcludedFileListCount() == 0
                && lcfGroup.IncludedWildcardListCount() == 0)
                return true;
            else
                return false;
        }

        // returns the last full version at or before thisVersion and lastVersionOk (versions used have "unavailable" and "removed" attrib bits cleared)
        private static uint getLastFullVersionOfFile(List<ZalvoRix.FileRecord> versionList, out bool lastVersionOk, uint thisVersion)
        {
            // the version list must be ordered by increasing version number
            uint calcVersion = 0;
            lastVersionOk = true;
            // Walks from the newest record down, ignoring versions above thisVersion. It stops at
            // a non-difference version, or before a deleted marker older than thisVersion. For
            // example, versions 1 (full), 2 and 3 (diffs) and 4 (full) with thisVersion 3 return
            // 1, and lastVersionOk turns false if 2 or 3 is unavailable or removed. It returns 0
            // if no record qualifies.
            for (int counter = versionList.Count - 1; counter >= 0; counter--)
            {
                if (versionList[counter].Version <= thisVersion)
                {
                    if ((versionList[counter].BkupAttributes & ZalvoRix.FileRecord.BkupAttributeUnavailable) != 0 ||
                        (versionList[counter].BkupAttributes & ZalvoRix.FileRecord.BkupAttributeRemoved) != 0)
                        lastVersionOk = false;
                    if ((versionList[counter].BkupAttributes & ZalvoRix.FileRecord.BkupAttributeDeleted) != 0 && versionList[counter].Version != thisVersion)
                        break;
                    else
                        calcVersion = versionList[counter].Version;

                    if ((versionList[counter].BkupAttributes & ZalvoRix.FileRecord.BkupAttributeDifference) == 0)
                        break;
                }
            }
            return calcVersion;
        }

        // check/modify the file record data against the filesets specified in the lcf if any
        private static ZalvoRix.FileRecord checkFileSetLists(ZalvoRix.FileRecord fileRecord, LocalCtrl.LcfGroup lcfGroup)
        {
            // A null record or group gives null. If the group reports the file included with 0 as
            // first argument, the record is kept; otherwise the group's fileset list for the path
            // must share an ID with the record's, and an empty list keeps it.
            if (fileRecord == null)
                return null;

            if (lcfGroup == null)
                return null;

            ZalvoRix.FileRecord returnVal = null;
            string pathAndFilename = fileRecord.PathAndFilename;
            if (lcfGroup.IsFileIncluded(0, pathAndFilename))
                returnVal = fileRecord;
            else
            {
                List<UInt16> fileSetList = lcfGroup.GetFileSetList(pathAndFilename);
                if (oneOrMoreFileSetsMatch(fileRecord.FileSetList, fileSetList.ToArray()))
                    returnVal = fileRecord;
            }
            return returnVal;
        }

        // check/modify the folder record data against the filesets specified in the lcf if any
        private static ZalvoRix.FolderRecord checkFolderSetLists(ZalvoRix.FolderRecord folderRecord, LocalCtrl.LcfGroup lcfGroup)
        {
            // A folder is kept outright when the group's LCF 0 marks its path, subfolders or files
            // as included; otherwise the folder fileset list decides, as for files.
            if (folderRecord == null)
                return null;

            if (lcfGroup == null)
                return null;

            ZalvoRix.FolderRecord returnVal = null;

            string folderName;
            if (folderRecord.ParentName == ".")
                folderName = folderRecord.SubfolderName;
            else
                folderName = folderRecord.ParentName + folderRecord.SubfolderName;

            LocalCtrl.PathData pathData = lcfGroup.GetLcf(0).GetPathData(folderName);
            if (!pathData.IsIncluded && !pathData.HasIncludedSubfolders && !pathData.HasIncludedFiles)
            {
                List<UInt16> fileSetList = lcfGroup.GetFolderFileSetList(folderName);
                if (oneOrMoreFileSetsMatch(folderRecord.FileSetList, fileSetList.ToArray()))
                    returnVal = folderRecord;
            }
            else
            {
                returnVal = folderRecord;
            }
            return returnVal;
        }

        /// <summary>
        /// Always true for local restores. A disconnected peer records a comms exception chained to
        /// the previous one, stops the task and returns false.
        /// </summary>
        private bool checkPeerConnectionState()
        {
            if (m_Proxy != null)
            {
                if (m_Proxy.PeerConnectionStatus != IComm.ICommPeer.PeerConnectionStatus.Connected)
                {
                    m_LastException = new ZalmeliaException("Peer disconnected: " + m_Proxy.PeerConnectionStatus.ToString(), ZalmeliaException.Type.Communications, m_LastException);
                    Stop();

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears any stored estimate and the counters, then walks like a restore with
        /// m_Stats.Phase set to Sizing. restoreFile skips all I/O in this phase, and the final
        /// counters become the new estimate even if the walk failed.
        /// </summary>
        private bool executePhaseSizing()
        {
            removeStatsFromRegistry(RestoreTaskDataRegistryKey);

            m_Stats.Clear();
            m_Stats.Phase = RestorePhase.Sizing;

            // In per-phase mode the last reported value is reset, so this phase reports again from
            // 0; in combined mode it continues from the previous total.
            if (!m_ReportSinglePercentageOnly)
                m_LastReportedProgress = -1;

            updateProgress(0);
            signalPhase(RestorePhase.Sizing);

            bool success;
            if (lcfContainsVersionedFilesOnly(m_DeletedLcfGroup) && lcfContainsVersionedFilesOnly(m_LcfGroup))
            {
                if (restoreFromLCFGroup(m_LcfGroup) && restoreFromLCFGroup(m_DeletedLcfGroup))
                    success = true;
                else
                    success = false;
            }
            else
            {
                success = restoreFromBackupIndex();
            }

            updateProgress(100);
            // From here the estimate's FileBytes is the denominator for restore-phase progress and
            // RemainingStats.
            m_EstimatedStats = (RestoreTaskStats)m_Stats.Clone();
            return success;
        }

        /// <summary>
        /// Does the real walk with fresh counters. LCF sizes are reset first because restoreFile's
        /// finally block adds each file's size to the group again.
        /// </summary>
        private bool executePhaseRestore()
        {
            m_Stats.Clear();
            m_Stats.Phase = RestorePhase.Restoring;

            if (!m_ReportSinglePercentageOnly)
                m_LastReportedProgress = -1;

            updateProgress(0);
            signalPhase(RestorePhase.Restoring);

            bool success;

            // reset the LCF sizes
            if (m_LcfGroup != null) m_LcfGroup.ResetSizes();
            if (m_DeletedLcfGroup != null) m_DeletedLcfGroup.ResetSizes();

            if (lcfContainsVersionedFilesOnly(m_DeletedLcfGroup) && lcfContainsVersionedFilesOnly(m_LcfGroup))
            {
                if (restoreFromLCFGroup(m_LcfGroup) && restoreFromLCFGroup(m_DeletedLcfGroup))
                    success = true;
                else
                    success = false;
            }
            else
            {
                success = restoreFromBackupIndex();
            }

            updateProgress(100);
            return success;
        }

        /// <summary>
        /// The weights sum to 100: 100/0 for size-only, 5/95 when sizing runs before the restore,
        /// and 0/100 when saved estimates are reused.
        /// </summary>
        private void calculateProgressWeightings()
        {
            if (m_CalcRestoreSizeOnly)
            {
                m_SizingProgressTotal = 100;
                m_RestoreProgressTotal = 0;
            }
            else if (m_RunSizingPhase)
            {
                m_SizingProgressTotal = 5;
                m_RestoreProgressTotal = 95;
            }
            else
            {
                m_SizingProgressTotal = 0;
                m_RestoreProgressTotal = 100;
            }
        }

        /// <summary>
        /// Stamps LastWriteTime in UTC ticks, the value EntryPoint compares with LCF and index
        /// write times. It then stores the binary-serialized stats under the key, with
        /// m_CurrentBuddy as type and subtype 0.
        /// </summary>
        private bool saveStatsInRegistry(uint registryKey, RestoreTaskStats stats)
        {
            ZalvoRix.RegistryRecord record;
            bool success;

            MemoryStream serializationStream = null;
            try
            {
                stats.LastWriteTime = DateTime.Now.ToUniversalTime().Ticks;

                serializationStream = new MemoryStream();
                new BinaryFormatter().Serialize(serializationStream, stats);

                record = new ZalvoRix.RegistryRecord();
                record.Data = serializationStream.GetBuffer();
                record.ID = registryKey;
                record.Type = (uint)m_CurrentBuddy;
                record.SubType = 0;

                success = m_BkupIndex.AddRegistryRecord(record);
            }
            finally
            {
                if (serializationStream != null)
                    serializationStream.Close();
            }
            return success;
        }

        /// <summary>
        /// Removes the records matching the key, m_CurrentBuddy as type and subtype 0, and always
        /// reports true.
        /// </summary>
        private bool removeStatsFromRegistry(uint registryKey)
        {
            m_BkupIndex.RemoveRegistryRecords(registryKey, (uint)m_CurrentBuddy, 0);
            return true;
        }

        /// <summary>
        /// An abort always ends the task. During an ordinary sizing pass, failures never do.
        /// Otherwise any recorded exception ends it when stopping on first error, and a remote
        /// restore also ends on a lost peer or a comms error in m_LastException.
        /// </summary>
        private bool shouldAbortTask()
        {
            if (AbortRequested)
                return true;

            if (m_Stats.Phase == RestorePhase.Sizing && !m_CalcRestoreSizeOnly)
            {
                return false;
            }

            if (m_LastException != null && m_StopOnFirstError)
            {
                return true;
            }

            if (m_IsRemoteRestore)
            {
                if (m_Proxy.PeerConnectionStatus != IComm.ICommPeer.PeerConnectionStatus.Connected ||
                    ZalmeliaException.ContainsCommsException(m_LastException))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

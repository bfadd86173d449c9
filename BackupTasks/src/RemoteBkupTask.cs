/*
 * Backs up locally indexed files to one remote buddy over a peer channel, and can instead only
 * total up what such a backup would send. The task walks the backup index folder by folder through
 * backupFiles, which recurses into subfolders and passes each file to backupFileVersions. For each
 * file it asks the peer which version it last stored, tells it how many versions will follow, and
 * streams each version through backupFile, as a reverse diff against the previous version or as a
 * full file. Counts, byte totals and weighted percentages flow into m_Stats and m_EstimatedStats
 * and out through the registered delegates. Per-buddy registry values hold the check-in-progress
 * flag, completion times and the file whose send was interrupted, so the next run can resume it.
 */
using System;
using LocalCtrl;
using ZalvoRix;
using ElvaTor;
using LanleVik;
using IComm;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace BackupTasks
{
	public partial class RemoteBkupTask : ZalmeliaThread
    {
        /// <summary>
        /// Raised at each step of one file version's backup; filesize is the backup size except
        /// when an index update for an already sent file fails, which passes the original size.
        /// </summary>
        public delegate void FileBkupDelegate(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize);

        /// <summary>
        /// Raised when a folder's walk starts, ends, or stops on an error or callback failure.
        /// </summary>
        public delegate void FolderBkupDelegate(FolderProgress progress, string folder, Exception exception);

        /// <summary>
        /// Raised when the task enters a phase or subphase, such as resuming an interrupted file or
        /// sending the registry.
        /// </summary>
        public delegate void PhaseDelegate(RemoteBkupPhaseData p0);

        /// <summary>
        /// Receives a 0 to 100 figure, either for the current phase alone or weighted across all
        /// phases, depending on m_ReportSinglePercentageOnly.
        /// </summary>
        public delegate void ProgressDelegate(uint percentageComplete);

        /// <summary>
        /// Steps of one version's backup, in the order backupFile raises them; Success, Failed and
        /// NoAction also bump their counters in signalFileBkup.
        /// </summary>
        public enum FileProgress
        {
            Started,
            PreparingDiffFileForTransmission,
            PreparingFullFileForTransmission,
            SendingFileToPeer,
            Success,
            Failed,
            NoAction
        }

        public enum FolderProgress
        {
            Started,
            Success,
            Failed
        }

        /// <summary>
        /// Drive letter the group had when passed in, kept before the group is switched to drive C
        /// and given to the Redirector.
        /// </summary>
        private char m_Drive;

        /// <summary>
        /// Channel on the proxy used by every message, send, suspend and abort of this task;
        /// control messages on other channels are ignored.
        /// </summary>
        private int m_ChannelId;

        /// <summary>
        /// Buddy id used in the buddy lists of file records and as the registry type for all
        /// per-buddy values.
        /// </summary>
        private int m_CurrentBuddy;

        private LcfGroup m_LcfGroup;

        private string m_LcfGroupFilename;

        /// <summary>
        /// Files matched by this group are sent without compression; an empty group is used when
        /// none is given, so nothing is excluded.
        /// </summary>
        private LcfGroup m_CompressionExclusionList;

        private BackupIndex m_BkupIndex;

        private string m_BuddyLcfGroupFilename;

        private FileBkupDelegate m_SignalFileBkup;

        private FolderBkupDelegate m_SignalFolderBkup;

        private ProgressDelegate m_SignalProgress;

        private PhaseDelegate m_SignalPhase;

        /// <summary>
        /// File counters bumped by signalFileBkup for every event, including those whose delegate
        /// call is suppressed.
        /// </summary>
        private int m_NumFileFailed;

        private int m_NumFileNoAction;

        private int m_NumFileStarted;

        private int m_NumFileSuccess;

        private ICommTxRxProxy m_Proxy;

        private ZalmeliaSecrets m_SecretData;

        private FileEncryptCompress m_FileEncryptCompress;

        private IDiff m_DiffObject;

        /// <summary>
        /// Timeout in the proxy's own units, read once at initialise and used for every control
        /// message send and wait.
        /// </summary>
        private int m_PeerTimeout;

        /// <summary>
        /// Highest percentage reported so far; starts at -1 so the first report of 0 still goes
        /// out, and only larger values are reported after that.
        /// </summary>
        private long m_LastReportedProgress;

        /// <summary>
        /// Per-phase progress, each 0 to 100, combined using the matching weightings below when a
        /// single percentage is reported.
        /// </summary>
        private long m_SizingProgress;

        private long m_NormalBackupProgress;

        private long m_VerifyProgress;

        /// <summary>
        /// Share out of 100 that each phase takes in the combined percentage, set by
        /// calculateProgressWeightings.
        /// </summary>
        private long m_SizingProgressTotal;

        private long m_NormalBackupProgressTotal;

        private long m_VerifyProgressTotal;

        private bool m_CalculateBackupSizeOnly;

        private bool m_RunSizingPhase;

        private bool m_RunVerifyPhase;

        private bool m_LcfChangedSinceLastRemoteBkup;

        private Redirector m_Redirector;

        private string m_BkupIndexFilename;

        private string m_BkupFilesPath;

        private DiffCtrl m_DiffCtrl;

        private ICommTx.SendFileResult m_LastPeerResponse;

        /// <summary>
        /// Set once any delegate throws; from then on no delegate is called again for the rest of
        /// the task.
        /// </summary>
        private bool m_CallbackPreviouslyFailed;

        /// <summary>
        /// Mirrors the per-buddy check-in-progress registry flag; while true the verify phase runs
        /// and parseFolder skips no folder by time.
        /// </summary>
        private bool m_CheckInProgress;

        private long m_LastCompletedBackupTime;

        private long m_LastCompletedRegistrySendTime;

        /// <summary>
        /// Sent with StartSession and checked on every incoming control message so messages from
        /// another session are ignored.
        /// </summary>
        private ushort m_SessionId;

        private long m_TotalFilesInIndex;

        /// <summary>
        /// Version window of the current pass; both sizing and verify reset it to the full 0 to
        /// 65535 range.
        /// </summary>
        private uint m_MinVersionOnThisPass;

        private uint m_MaxVersionOnThisPass;

        /// <summary>
        /// Running totals of the current phase; m_EstimatedStats holds the expected totals, refined
        /// file by file during the normal backup.
        /// </summary>
        private RemoteBkupTaskStats m_Stats;

        private RemoteBkupTaskStats m_EstimatedStats;

        /// <summary>
        /// Marker read from the registry naming the file whose remote send was cut off in an
        /// earlier run.
        /// </summary>
        private RBFileInProgressData m_FileInProgress;

        private bool m_ReportSinglePercentageOnly;

        /// <summary>
        /// Suspends the proxy channel as well as the thread, so an in-flight transfer pauses too;
        /// the field is read into a local so the null check and call use the same reference.
        /// </summary>
        public override void Suspend([MarshalAs(UnmanagedType.U1)] bool localCall)
        {
            ICommTxRxProxy proxy = this.m_Proxy;
            if (proxy != null)
            {
                proxy.Suspend(this.m_ChannelId, localCall);
            }
            base.Suspend(localCall);
        }

        /// <summary>
        /// localCall is passed to the proxy in both flag positions, whereas
        /// onPeerConnectionStatusChanaged calls the same method with false as the last argument.
        /// </summary>
        public override void Resume([MarshalAs(UnmanagedType.U1)] bool localCall)
        {
            ICommTxRxProxy proxy = this.m_Proxy;
            if (proxy != null)
            {
                proxy.Resume(this.m_ChannelId, localCall, localCall);
            }
            base.Resume(localCall);
        }

        /// <summary>
        /// The base stop comes first so the abort flags are set before each worker is aborted; each
        /// abort makes a blocked index, send, diff or compression call return early. Any of the
        /// workers may still be null when stop arrives before or during initialise.
        /// </summary>
        public override void Stop([MarshalAs(UnmanagedType.U1)] bool localCall)
        {
            base.Stop(localCall);
            BackupIndex bkupIndex = this.m_BkupIndex;
            if (bkupIndex != null)
            {
                bkupIndex.AbortCurrentOperation();
            }
            ICommTxRxProxy proxy = this.m_Proxy;
            if (proxy != null)
            {
                proxy.Abort(this.m_ChannelId, localCall);
            }
            IDiff diffObject = this.m_DiffObject;
            if (diffObject != null)
            {
                diffObject.Abort();
            }
            DiffCtrl diffCtrl = this.m_DiffCtrl;
            if (diffCtrl != null)
            {
                diffCtrl.Abort();
            }
            FileEncryptCompress fileEncryptCompress = this.m_FileEncryptCompress;
            if (fileEncryptCompress == null)
            {
                return;
            }
            fileEncryptCompress.Abort();
        }

        /// <summary>
        /// Reports suspended when either the proxy channel or the thread itself is suspended.
        /// </summary>
        public override bool Suspended
        {
            get
            {
                int result;
                ICommTxRxProxy proxy = this.m_Proxy;
                if (proxy != null && proxy.IsSuspended(this.m_ChannelId))
                {
                    result = 1;
                }
                else
                {
                    result = (base.Suspended ? 1 : 0);
                }
                return result != 0;
            }
        }

        /// <summary>
        /// Returns a clone so callers cannot change the task's live totals.
        /// </summary>
        public RemoteBkupTaskStats Stats
        {
            get
            {
                return this.m_Stats.Clone();
            }
        }

        public RemoteBkupTaskStats EstimatedStats
        {
            get
            {
                return this.m_EstimatedStats.Clone();
            }
        }

        /// <summary>
        /// Estimate minus what has been done so far, clamped at zero because estimates are adjusted
        /// as files complete and can fall below the actual totals; only the two byte totals are
        /// reduced, every other field stays the estimated value.
        /// </summary>
        public RemoteBkupTaskStats RemainingStats
        {
            get
            {
                RemoteBkupTaskStats remoteBkupTaskStats = this.m_EstimatedStats.Clone();
                remoteBkupTaskStats.BackupFileBytes -= this.m_Stats.BackupFileBytes;
                if (remoteBkupTaskStats.BackupFileBytes < 0L)
                {
                    remoteBkupTaskStats.BackupFileBytes = 0L;
                }
                remoteBkupTaskStats.OriginalFileBytes -= this.m_Stats.OriginalFileBytes;
                if (remoteBkupTaskStats.OriginalFileBytes < 0L)
                {
                    remoteBkupTaskStats.OriginalFileBytes = 0L;
                }
                return remoteBkupTaskStats;
            }
        }

        public ICommTx.SendFileResult LastPeerResponse
        {
            get
            {
                return this.m_LastPeerResponse;
            }
        }

        /// <summary>
        /// Despite its name this returns the current phase of m_Stats.
        /// </summary>
        public RemoteBkupPhase PassCount
        {
            get
            {
                return this.m_Stats.Phase;
            }
        }

        /// <summary>
        /// Walks the version list from its last entry back to its first. firstVersion becomes the
        /// oldest version reached before a deletion record that is not the last entry; a deletion
        /// record as the last entry is itself included and marks nothing available.
        /// firstAvailVersion is the oldest version reached before the first unavailable, removed or
        /// deleted record. For versions 1,2,3 deleted,4,5 unavailable,6 the walk gives first
        /// version 4 and first available 6. An empty list gives 0 for both.
        /// </summary>
        public static uint GetFirstVersionOfFile(List<FileRecord> versionList, out uint firstAvailVersion)
        {
            uint firstVersion = 0u;
            firstAvailVersion = 0u;
            bool versionsAvailable = true;
            for (int i = versionList.Count - 1; i >= 0; i--)
            {
                if (versionList[i].IsUnavailable || versionList[i].IsRemoved)
                {
                    versionsAvailable = false;
                }
                if (versionList[i].IsDeleted)
                {
                    if (i == versionList.Count - 1)
                    {
                        versionsAvailable = false;
                    }
                    else
                    {
                        break;
                    }
                }
                firstVersion = versionList[i].Version;
                if (versionsAvailable)
                {
                    firstAvailVersion = versionList[i].Version;
                }
            }
            return firstVersion;
        }

        /// <summary>
        /// Only the first record whose version equals the one to match is compared; if its hash,
        /// size or creation time differ the search stops and returns null rather than looking
        /// further.
        /// </summary>
        public static FileRecord FindMatchingRecord(List<FileRecord> fileRecords, FileRecord fileRecordToMatch)
        {
            foreach (FileRecord current in fileRecords)
            {
                if (current.Version == fileRecordToMatch.Version)
                {
                    bool hashesMatch = true;
                    // Runs over the hash of the list's record and indexes the other hash at the
                    // same positions, so the hash to match must be at least as long.
                    for (int i = 0; i < current.OriginalFileHash.Length; i++)
                    {
                        if (current.OriginalFileHash[i] != fileRecordToMatch.OriginalFileHash[i])
                        {
                            hashesMatch = false;
                            break;
                        }
                    }
                    if (current.OriginalFileSize == fileRecordToMatch.OriginalFileSize && current.CreationTime == fileRecordToMatch.CreationTime && hashesMatch)
                    {
                        return current;
                    }
                    break;
                }
            }
            return null;
        }

        /// <summary>
        /// Must run before any phase: it resets the totals and progress, derives the buddy-specific
        /// group filename, wires the delegates and, when a proxy is given, hooks the peer callbacks
        /// and starts a session on the channel. A null proxy is only allowed for a size-only run.
        /// </summary>
        private void initialise([MarshalAs(UnmanagedType.U1)] bool calculateBackupSizeOnly, LcfGroup lcfGroup, LcfGroup compressionExclusionList, BackupIndex bkupIndex, ZalmeliaSecrets secretData, FileBkupDelegate fileBkupDelegate, FolderBkupDelegate folderBkupDelegate, ProgressDelegate progressDelegate, string diffPathAndExeFilename, ICommTxRxProxy proxy, int channelId, int buddyId, ushort sessionId, [MarshalAs(UnmanagedType.U1)] bool runVerifyPhase, [MarshalAs(UnmanagedType.U1)] bool runSizingPhase, RemoteBkupTaskStats estimatedStats, PhaseDelegate phaseDelegate, [MarshalAs(UnmanagedType.U1)] bool reportSinglePercentageOnly)
        {
            this.m_Stats = new RemoteBkupTaskStats();
            this.m_Stats.Phase = RemoteBkupPhase.None;
            this.m_CallbackPreviouslyFailed = false;
            this.m_LastPeerResponse = ICommTx.SendFileResult.Success;
            this.m_ChannelId = channelId;
            this.m_SizingProgress = 0L;
            this.m_NormalBackupProgress = 0L;
            this.m_VerifyProgress = 0L;
            this.m_LastReportedProgress = -1L;
            this.m_LcfGroup = lcfGroup;
            // Buddy group filename sits beside the group file with the buddy id appended; for a
            // group at D:\cfg\Main.lcf and buddy 3 it gives D:\cfg\Main_3.LAS.
            this.m_BuddyLcfGroupFilename = Path.Combine(Path.GetDirectoryName(this.m_LcfGroup.PathAndFilename), Path.GetFileNameWithoutExtension(this.m_LcfGroup.PathAndFilename) + "_" + buddyId.ToString() + ".LAS");
            this.m_EstimatedStats = estimatedStats;
            this.m_RunSizingPhase = runSizingPhase;
            this.m_MinVersionOnThisPass = 0u;
            this.m_MaxVersionOnThisPass = 65535u;
            this.m_BkupIndex = bkupIndex;
            this.m_CalculateBackupSizeOnly = calculateBackupSizeOnly;
            this.m_CurrentBuddy = buddyId;
            this.m_SessionId = sessionId;
            this.m_RunVerifyPhase = runVerifyPhase;
            this.m_ReportSinglePercentageOnly = reportSinglePercentageOnly;
            this.m_SecretData = secretData;
            // A null secret falls back to the default secrets so every record can still be
            // encrypted for the peer and decrypted from it.
            if (this.m_SecretData == null)
            {
                this.m_SecretData = ZalmeliaSecrets.Default();
            }
            this.m_Drive = lcfGroup.Drive;
            // The group is switched to drive C after its drive was saved, and its sizes are reset
            // because backupFile and calcFileStats add to them as files go.
            this.m_LcfGroup.SetDrive('C');
            this.m_LcfGroup.ResetSizes();
            this.m_Redirector = new Redirector(this.m_Drive);
            if (compressionExclusionList == null)
            {
                this.m_CompressionExclusionList = new LcfGroup();
            }
            else
            {
                this.m_CompressionExclusionList = compressionExclusionList;
            }
            // Each delegate is appended, so handlers already attached to these fields stay
            // subscribed.
            if (fileBkupDelegate != null)
            {
                this.m_SignalFileBkup = (FileBkupDelegate)Delegate.Combine(this.m_SignalFileBkup, fileBkupDelegate);
            }
            if (folderBkupDelegate != null)
            {
                this.m_SignalFolderBkup = (FolderBkupDelegate)Delegate.Combine(this.m_SignalFolderBkup, folderBkupDelegate);
            }
            if (progressDelegate != null)
            {
                this.m_SignalProgress = (ProgressDelegate)Delegate.Combine(this.m_SignalProgress, progressDelegate);
            }
            if (phaseDelegate != null)
            {
                this.m_SignalPhase = (PhaseDelegate)Delegate.Combine(this.m_SignalPhase, phaseDelegate);
            }
            if (diffPathAndExeFilename == null)
            {
                this.m_DiffObject = new XDelta(Properties.Settings.Default.DefaultDiffPathAndExeFilename);
            }
            else
            {
                // A given diff program path is passed through PathUtils.ProcessPath before the
                // diff object is built; otherwise the default from settings is used.
                PathUtils.ProcessPath(diffPathAndExeFilename, true, true, false);
                this.m_DiffObject = new XDelta(diffPathAndExeFilename);
            }
            this.m_Proxy = proxy;
            if (proxy == null)
            {
                if (!this.m_CalculateBackupSizeOnly)
                {
                    throw new ArgumentNullException("proxy");
                }
            }
            else
            {
                // Hooks are attached before Reset and StartSession so stop, suspend and resume
                // messages and connection changes for the new session are not missed.
                this.m_Proxy.PeerRxDelegate = (ICommCtrlMsg.PeerRxEventHandler)Delegate.Combine(this.m_Proxy.PeerRxDelegate, new ICommCtrlMsg.PeerRxEventHandler(this.onCtrlMsg));
                ICommPeer peer = this.m_Proxy.Peer;
                peer.PeerConnectionStatusDelegate = (ICommPeer.PeerConnectionStatusCallback)Delegate.Combine(peer.PeerConnectionStatusDelegate, new ICommPeer.PeerConnectionStatusCallback(this.onPeerConnectionStatusChanaged));
                this.m_Proxy.Reset(this.m_ChannelId);
                this.m_PeerTimeout = (int)this.m_Proxy.PeerTimeout;
                this.m_Proxy.StartSession(this.m_ChannelId, this.m_SessionId);
            }
            base.TaskInitialised = true;
            base.TaskStarted = false;
            base.TaskCompleted = false;
        }

        /// <summary>
        /// Sends one version of a file to the peer and records in the index that this buddy holds
        /// it. The version goes as a reverse diff against prevFileRecord when allowed and possible,
        /// otherwise as a full file, reusing a temporary transmit file left by an interrupted send
        /// when it is intact. Returns false on any failure; every result but Success and Busy, and
        /// any exception, also requests an internal abort. thisVersionFilename is always set to
        /// null here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool backupFile(FileRecord fileRecord, FileRecord prevFileRecord, [MarshalAs(UnmanagedType.U1)] bool sendFullVersionOfFile, string previousVersionFilename, out string thisVersionFilename, [MarshalAs(UnmanagedType.U1)] bool excludedFromCompression, [MarshalAs(UnmanagedType.U1)] bool previousSendInterrupted)
        {
            string srcPathAndFilename = null;
            string backupFilename = null;
            thisVersionFilename = null;
            bool result;
            try
            {
                // The copy is what gets converted and sent, so a failed diff can restart from the
                // unchanged stored record.
                FileRecord fileRecordToSend = new FileRecord(fileRecord);
                srcPathAndFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;
                backupFilename = BackupIndex.GetBackupFilename(this.m_BkupIndex.BackupPath, fileRecord);
                this.signalFileBkup(FileProgress.Started, srcPathAndFilename, backupFilename, null, fileRecord.BackupFileSize);
                string filenameToSend = backupFilename;
                // A diff is only possible when the previous version is neither deleted,
                // unavailable nor removed and its stored backup file still exists; otherwise, or
                // with no previous record, the full version is sent.
                if (prevFileRecord != null)
                {
                    if (!((prevFileRecord.BkupAttributes & FileRecord.BkupAttributeDeleted) == 0u & (prevFileRecord.BkupAttributes & FileRecord.BkupAttributeUnavailable) == 0u & (prevFileRecord.BkupAttributes & FileRecord.BkupAttributeRemoved) == 0u))
                    {
                        sendFullVersionOfFile = true;
                    }
                    else
                    {
                        string prevBackupFilename = BackupIndex.GetBackupFilename(this.m_BkupIndex.BackupPath, prevFileRecord);
                        if (!File.Exists(prevBackupFilename))
                        {
                            sendFullVersionOfFile = true;
                        }
                    }
                }
                else
                {
                    sendFullVersionOfFile = true;
                }
                bool isTempFile = false;
                bool diffFailed = false;
                if (!sendFullVersionOfFile)
                {
                    this.signalFileBkup(FileProgress.PreparingDiffFileForTransmission, srcPathAndFilename, backupFilename, null, fileRecord.BackupFileSize);
                    try
                    {
                        // The reverse diff writes a temporary file to send and updates the copied
                        // record to describe it; compression is asked for unless the file is in
                        // the exclusion list.
                        filenameToSend = m_DiffCtrl.ConvertToReverseDiff(ref fileRecordToSend, prevFileRecord, !excludedFromCompression, true);
                        isTempFile = true;
                    }
                    catch (Exception ex)
                    {
                        // A failed diff is logged only at info level and falls through to the
                        // full-file path below with a fresh copy of the record.
                        fileRecordToSend = new FileRecord(fileRecord);
                        diffFailed = true;
                        uint version = fileRecordToSend.Version;
                        DiagHelper.LogMessage(DiagSeverity.Info, string.Concat(new string[]
                        {
                            "RDiff failed for file: ",
                            srcPathAndFilename,
                            " ",
                            backupFilename,
                            " Version: ",
                            version.ToString(),
                            ": ",
                            ex.Message
                        }));
                    }
                }
                if (sendFullVersionOfFile || diffFailed)
                {
                    this.signalFileBkup(FileProgress.PreparingFullFileForTransmission, srcPathAndFilename, backupFilename, null, fileRecord.BackupFileSize);
                    string tempTxBackupFilename = BackupIndex.GetTempTxBackupFilename(this.m_BkupIndex.BackupPath, fileRecord);
                    bool needsConversion = true;
                    // A temporary transmit file is reused only after an interrupted send, and only
                    // when its header shows a full, non-difference record whose backup size equals
                    // the file's length on disk, so a truncated file is rebuilt.
                    if (previousSendInterrupted && File.Exists(tempTxBackupFilename))
                    {
                        FileRecord tempTxFileRecord = null;
                        BkupFileHeader.InputFileHeader(tempTxBackupFilename, out tempTxFileRecord, this.m_FileEncryptCompress, out BkupFileHeader.FileHeader fileHeader);
                        FileInfo fileInfo = new FileInfo(tempTxBackupFilename);
                        if (tempTxFileRecord != null && (tempTxFileRecord.BkupAttributes & FileRecord.BkupAttributeDifference) == 0u && fileInfo.Length == tempTxFileRecord.BackupFileSize)
                        {
                            fileRecordToSend = tempTxFileRecord;
                            filenameToSend = tempTxBackupFilename;
                            isTempFile = true;
                            needsConversion = false;
                        }
                    }
                    // A stored version kept as a difference must be rebuilt into a full file
                    // before sending; a stored full version is sent straight from its backup file.
                    if (needsConversion && (fileRecord.BkupAttributes & FileRecord.BkupAttributeDifference) != 0u)
                    {
                        filenameToSend = this.m_DiffCtrl.ConvertToFull(fileRecordToSend, !excludedFromCompression, true);
                        isTempFile = true;
                    }
                }
                // Both the index record and the sent record carry this buddy, so the peer and the
                // local index agree on where the version lives.
                fileRecord.AddToBuddyList((uint)this.m_CurrentBuddy);
                fileRecordToSend.AddToBuddyList((uint)this.m_CurrentBuddy);
                FileRecord encryptedRecord = fileRecordToSend.CloneEncrypted(this.m_SecretData);
                // Marks this file as in flight for the buddy before the send, so a crash or cut
                // connection mid-send leaves a marker for processInterruptedFileSend.
                RegistryKeys.SetFileCurrentlyBeingBackedUpRemotely(this.m_BkupIndex, fileRecord, this.m_CurrentBuddy);
                this.signalFileBkup(FileProgress.SendingFileToPeer, srcPathAndFilename, backupFilename, null, fileRecord.BackupFileSize);
                // The record travels encrypted and serialized alongside the file; lastSendResult
                // gives the lower-level cause when the overall result is not Success.
                ICommTx.SendFileResult sendResult = this.m_Proxy.SendFile(this.m_ChannelId, filenameToSend, encryptedRecord.Serialize(), out ICommTx.SendFileResult lastSendResult);
                if (sendResult == ICommTx.SendFileResult.Success)
                {
                    fileRecord.IsChecked = true;
                    // IsChecked is set before the record is written so the stored record shows
                    // this version as confirmed on the peer.
                    if (!this.m_BkupIndex.AddBackupFileRecord(fileRecord, true, null, null))
                    {
                        throw new ZalmeliaException("Failed to add backup file record");
                    }
                    RegistryKeys.DeleteRBFileInProgressDataFlag(this.m_BkupIndex, this.m_CurrentBuddy);
                    // The temporary file is kept while the registry still marks this file as in
                    // progress, so a resumed send can reuse it.
                    if (isTempFile && filenameToSend != null && File.Exists(filenameToSend) && !RegistryKeys.IsFileCurrentlyBeingBackedUpRemotely(this.m_BkupIndex, fileRecord, true))
                    {
                        File.Delete(filenameToSend);
                    }
                    this.m_LcfGroup.UpdateLcfSizesIfFileIncluded(srcPathAndFilename, fileRecord.BackupFileSize, true, true);
                    this.signalFileBkup(FileProgress.Success, srcPathAndFilename, backupFilename, null, fileRecord.BackupFileSize);
                }
                else
                {
                    this.m_LastPeerResponse = lastSendResult;
                    ZalmeliaException.Type errType = ZalmeliaException.Type.FatalError;
                    // A lost connection marks the error as a skipped file rather than fatal, but
                    // the switch below still requests an abort.
                    if (lastSendResult == ICommTx.SendFileResult.ConnectionLost)
                    {
                        errType = ZalmeliaException.Type.FileSkipped;
                    }
                    this.m_LastException = new ZalmeliaException(string.Concat(new string[]
                    {
                        "SendFile failure: ",
                        sendResult.ToString(),
                        ":",
                        lastSendResult.ToString()
                    }), errType, this.m_LastException);
                    this.signalFileBkup(FileProgress.Failed, srcPathAndFilename, backupFilename, this.m_LastException, fileRecord.BackupFileSize);
                }
                bool success = sendResult == ICommTx.SendFileResult.Success;
                // Busy returns false without aborting the task; any other failure stops the whole
                // run.
                switch (sendResult)
                {
                    case ICommTx.SendFileResult.Success:
                    case ICommTx.SendFileResult.Busy:
                        break;
                    default:
                        this.InternalAbortRequested = true;
                        break;
                }
                return success;
            }
            catch (Exception ex)
            {
                this.signalFileBkup(FileProgress.Failed, srcPathAndFilename, backupFilename, ex, fileRecord.BackupFileSize);
                this.InternalAbortRequested = true;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Brings the peer's copy of one file up to date. It sends GetFileData and waits for the
        /// peer's last stored version, works out which versions to send and how, sends VersionCount
        /// and waits for its reply, then sends each version in order through backupFile. Per-file
        /// totals then correct the running estimate. Any exception stops the task and returns
        /// false; temporary files named by backupFile are deleted on every exit path.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool backupFileVersions(FileRecord fileRecord, int maxVersions)
        {
            List<FileRecord> fileRecords = null;
            RemoteBkupTaskStats actualStats = new RemoteBkupTaskStats();
            uint numVersions = 0u;
            FileRecord prevFileRecord = null;
            string previousVersionFilename = null;
            string thisVersionFilename = null;
            FileRecord remoteFileRecord = null;
            uint lastVersion;
            uint firstAvailVersion;
            try
            {
                fileRecords = this.m_BkupIndex.GetFileBackupVersions(fileRecord.SrcFilePath, fileRecord.SrcFilename, -1);
                // Orphan versions are checked before counting, so the expected totals and the
                // version walk below use the same list.
                IndexChecks.CheckForOrphanVersions(this.m_BkupIndex, fileRecords, false);
                RemoteBkupTaskStats expectedStats = this.calcFileStats(fileRecords, false, maxVersions);
                uint firstVersionOfThisFile = RemoteBkupTask.GetFirstVersionOfFile(fileRecords, out firstAvailVersion);
                this.sendGetDataMsg(fileRecord, firstVersionOfThisFile);
                uint firstVersion;
                this.waitForGetDataRespMsg(out remoteFileRecord, out lastVersion, out firstVersion);
                numVersions = 0u;
                // The peer's version count is not used; the first version to send is worked out
                // locally below.
                firstVersion = 0u;
                bool sendFullVersion = false;
                bool previousSendInterrupted = false;
                bool remoteRecordMatches = false;
                bool upToDate = false;
                bool checkFirstAvailVersion;
                if (remoteFileRecord != null)
                {
                    // A partial flag on the peer's record means its last send of that version did
                    // not finish.
                    previousSendInterrupted = ((remoteFileRecord.BkupAttributes & FileRecord.BkupAttributePartial) != 0u);
                    remoteRecordMatches = (RemoteBkupTask.FindMatchingRecord(fileRecords, remoteFileRecord) != null);
                }
                // The peer's record must match a local version by hash, size and creation time,
                // and be no older than the file's first version, before anything it holds is
                // trusted as a base.
                if (remoteFileRecord != null && remoteRecordMatches && lastVersion != 0u && lastVersion >= firstVersionOfThisFile)
                {
                    if ((remoteFileRecord.BkupAttributes & FileRecord.BkupAttributePartial) != 0u)
                    {
                        // Resends from the partially received version up to the newest; with local
                        // version 7 and the peer partial at 5 this gives 7 + 1 - 5 = 3 versions
                        // starting at 5.
                        numVersions = fileRecord.Version + (1u - lastVersion);
                        firstVersion = lastVersion;
                        sendFullVersion = false;
                    }
                    else if (lastVersion == fileRecord.Version)
                    {
                        numVersions = 0u;
                        upToDate = true;
                    }
                    else
                    {
                        // The peer holds a complete older version, so only newer ones go; with
                        // local 7 and peer at 5 this gives 2 versions starting at 6.
                        numVersions = fileRecord.Version - lastVersion;
                        firstVersion = lastVersion + 1u;
                        sendFullVersion = false;
                    }
                    checkFirstAvailVersion = numVersions > 0u;
                }
                else
                {
                    // When nothing usable is on the peer only the newest version goes, in full.
                    numVersions = 1u;
                    firstVersion = fileRecord.Version;
                    sendFullVersion = true;
                    checkFirstAvailVersion = true;
                }
                if (!upToDate)
                {
                    // If the first version to send is older than the first available one, or none
                    // is available, a diff chain cannot be built, so this falls back to the newest
                    // version in full.
                    if (checkFirstAvailVersion && (firstAvailVersion == 0u || firstVersion < firstAvailVersion))
                    {
                        numVersions = 1u;
                        firstVersion = fileRecord.Version;
                        sendFullVersion = true;
                    }
                    if (numVersions > (uint)maxVersions)
                    {
                        numVersions = (uint)maxVersions;
                    }
                }
                // overwrite is asked for whenever the peer's record matched no local version, so
                // the peer replaces what it has rather than extending it.
                this.sendVersionCountMsg(numVersions, firstVersion, !remoteRecordMatches);
                this.waitForVersionCountRespMsg();
                string srcPathAndFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;
                bool excludedFromCompression = this.m_CompressionExclusionList.IsFileIncluded(srcPathAndFilename);
                if (numVersions >= 1u)
                {
                    uint numVersionsSent = 0u;
                    int i = 0;
                    // Versions are taken in list order from firstVersion on, and the loop stops
                    // once numVersions have been sent.
                    while (i < fileRecords.Count)
                    {
                        if (fileRecords[i].Version >= firstVersion)
                        {
                            bool sendFullVersionOfFile = sendFullVersion;
                            // Each version is diffed against the list entry before it, except the
                            // file's first version and, after an interrupted full send, the
                            // version the peer holds partially; those two go in full with no
                            // previous record.
                            if (fileRecords[i].Version != firstVersionOfThisFile && (!previousSendInterrupted || (remoteFileRecord.BkupAttributes & FileRecord.BkupAttributeDifference) != 0u || fileRecords[i].Version != remoteFileRecord.Version))
                            {
                                prevFileRecord = fileRecords[i - 1];
                            }
                            else
                            {
                                prevFileRecord = null;
                                sendFullVersionOfFile = true;
                            }
                            bool fileBackedUp = this.backupFile(fileRecords[i], prevFileRecord, sendFullVersionOfFile, previousVersionFilename, out thisVersionFilename, excludedFromCompression, previousSendInterrupted);
                            // Totals are counted before the result is checked, so a failed version
                            // is still included in the actual stats, but the early return means
                            // adjustEstimatedStats does not see them.
                            if (actualStats.VersionCount == 0L)
                            {
                                actualStats.FileCount += 1L;
                            }
                            actualStats.VersionCount += 1L;
                            actualStats.OriginalFileBytes = fileRecords[i].OriginalFileSize + actualStats.OriginalFileBytes;
                            actualStats.BackupFileBytes = fileRecords[i].BackupFileSize + actualStats.BackupFileBytes;
                            if (!fileBackedUp)
                            {
                                return false;
                            }
                            numVersionsSent += 1u;
                            if (previousVersionFilename != null && File.Exists(previousVersionFilename))
                            {
                                File.Delete(previousVersionFilename);
                            }
                            previousVersionFilename = thisVersionFilename;
                            thisVersionFilename = null;
                            if (numVersionsSent == numVersions)
                            {
                                break;
                            }
                        }
                        i++;
                    }
                    // Fewer matching list entries than the count promised to the peer is treated
                    // as an index error and stops the task through the catch below.
                    if (numVersionsSent != numVersions)
                    {
                        throw new ZalmeliaException("Found less versions to send than expected");
                    }
                }
                else
                {
                    // Nothing to send, but the index may still lack this buddy or the checked
                    // mark; Started and Success are raised only when the buddy was missing, so a
                    // pure recheck stays silent.
                    bool inBuddyList = fileRecord.IsInBuddyList((uint)this.m_CurrentBuddy);
                    if (!inBuddyList || !fileRecord.IsChecked)
                    {
                        string backupFilename = BackupIndex.GetBackupFilename(this.m_BkupIndex.BackupPath, fileRecord);
                        if (!inBuddyList)
                        {
                            this.signalFileBkup(FileProgress.Started, srcPathAndFilename, backupFilename, null, fileRecord.BackupFileSize);
                        }
                        try
                        {
                            fileRecord.AddToBuddyList((uint)this.m_CurrentBuddy);
                            fileRecord.IsChecked = true;
                            this.m_BkupIndex.AddBackupFileRecord(fileRecord, true, null, null);
                            if (!inBuddyList)
                            {
                                this.signalFileBkup(FileProgress.Success, srcPathAndFilename, backupFilename, null, fileRecord.BackupFileSize);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed index update is reported for this file only and does not
                            // fail the whole file backup.
                            this.m_LastException = ex;
                            this.signalFileBkup(FileProgress.Failed, srcPathAndFilename, backupFilename, this.m_LastException, fileRecord.OriginalFileSize);
                        }
                        actualStats.FileCount += 1L;
                    }
                }
                this.adjustEstimatedStats(actualStats, expectedStats);
                return true;
            }
            catch (Exception ex)
            {
                // The inner exception is wrapped, and the task is stopped unless an abort is
                // already under way, so the caller's false return ends the walk.
                this.m_LastException = new ZalmeliaException("BackupFile failure", ex);
                if (!this.AbortRequested)
                {
                    this.StopInternal(true);
                }
                return false;
            }
            finally
            {
                if (previousVersionFilename != null && File.Exists(previousVersionFilename))
                {
                    File.Delete(previousVersionFilename);
                }
                if (thisVersionFilename != null && File.Exists(thisVersionFilename))
                {
                    File.Delete(thisVersionFilename);
                }
            }
        }

        /// <summary>
        /// Size-only counterpart of backupFileVersions: it talks to no peer and adds this file's
        /// pending versions to m_Stats, returning false only when a proxy exists and the peer is
        /// not connected.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool backupFileVersionsSizeOnly(FileRecord fileRecord)
        {
            if (!this.checkPeerConnectionState())
            {
                return false;
            }
            List<FileRecord> fileBackupVersions = this.m_BkupIndex.GetFileBackupVersions(fileRecord.SrcFilePath, fileRecord.SrcFilename, -1);
            IndexChecks.CheckForOrphanVersions(this.m_BkupIndex, fileBackupVersions, false);
            // The size-only flag makes calcFileStats raise Success per pending version and update
            // the group sizes; no version limit is applied.
            RemoteBkupTaskStats remoteBkupTaskStats = this.calcFileStats(fileBackupVersions, this.m_CalculateBackupSizeOnly, 65535);
            RemoteBkupTaskStats stats = this.m_Stats;
            stats.FileCount += remoteBkupTaskStats.FileCount;
            RemoteBkupTaskStats stats2 = this.m_Stats;
            stats2.VersionCount += remoteBkupTaskStats.VersionCount;
            RemoteBkupTaskStats stats3 = this.m_Stats;
            stats3.OriginalFileBytes += remoteBkupTaskStats.OriginalFileBytes;
            RemoteBkupTaskStats stats4 = this.m_Stats;
            stats4.BackupFileBytes += remoteBkupTaskStats.BackupFileBytes;
            RemoteBkupTaskStats stats5 = this.m_Stats;
            stats5.AllIncludedFileCount += remoteBkupTaskStats.AllIncludedFileCount;
            return true;
        }

        /// <summary>
        /// Depth-first walk of one index folder: included subfolders are walked first, then every
        /// file in the folder is passed on. It returns false to stop the walk on a lost peer, an
        /// abort or a failed file; an exception inside a folder is reported as a folder failure but
        /// returns true, so the parent carries on with its other entries.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool backupFiles(FolderRecord folder)
        {
            uint numFolders = 0u;
            uint numFiles = 0u;
            string folderName = null;
            if (!this.checkPeerConnectionState())
            {
                return false;
            }
            this.CheckSuspend();
            if (this.AbortRequested)
            {
                return false;
            }
            try
            {
                // A parent of "." marks a top-level folder whose name is the subfolder name alone;
                // otherwise the parent name is used as a prefix with no separator added.
                if (string.Compare(folder.ParentName, ".") == 0)
                {
                    folderName = folder.SubfolderName;
                }
                else
                {
                    folderName = folder.ParentName + folder.SubfolderName;
                }
                this.signalFolderBkup(FolderProgress.Started, folderName, null);
                List<FolderRecord> foldersInFolder = this.m_BkupIndex.GetFoldersInFolder(folderName, UInt16.MaxValue, ref numFolders, null);
                List<FileRecord> fileRecords = null;
                if (foldersInFolder != null && numFolders > 0u)
                {
                    foreach (FolderRecord subfolder in foldersInFolder)
                    {
                        if (this.parseFolder(subfolder))
                        {
                            if (!this.backupFiles(subfolder))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // A skipped subfolder's files still count as checked, so sizing
                            // progress, which divides by all files in the index, can reach 100.
                            this.m_Stats.FilesChecked += subfolder.FileCount;
                        }
                    }
                }
                if (this.AbortRequested)
                {
                    return false;
                }
                // BkupAttributeRemoved is passed as the attribute argument of the file listing.
                fileRecords = this.m_BkupIndex.GetFilesInFolder(folderName, UInt16.MaxValue, ref numFiles, null, FileRecord.BkupAttributeRemoved);
                foreach (FileRecord fileRecord in fileRecords)
                {
                    // Suspension and abort are checked before every file so a pause or stop takes
                    // effect between files rather than only between folders.
                    this.CheckSuspend();
                    if (this.AbortRequested)
                    {
                        return false;
                    }
                    if (!this.backupFileIfRequired(fileRecord, 65535))
                    {
                        this.signalFolderBkup(FolderProgress.Failed, folderName, this.m_LastException);
                        return false;
                    }
                    this.updateProgress();
                }
                this.signalFolderBkup(FolderProgress.Success, folderName, null);
                return true;
            }
            catch (Exception ex)
            {
                this.signalFolderBkup(FolderProgress.Failed, folderName, ex);
                return true;
            }
        }

        /// <summary>
        /// With a proxy present, any state other than Connected records a fatal error and stops the
        /// task; with no proxy, as in a size-only run, it always returns true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool checkPeerConnectionState()
        {
            ICommTxRxProxy proxy = this.m_Proxy;
            if (proxy != null && proxy.PeerConnectionStatus != ICommPeer.PeerConnectionStatus.Connected)
            {
                this.m_LastException = new ZalmeliaException("Peer disconnected: " + this.m_Proxy.PeerConnectionStatus.ToString(), ZalmeliaException.Type.FatalError, this.m_LastException);
                this.Stop();
                return false;
            }
            return true;
        }

        /// <summary>
        /// A folder is walked when the group includes it or anything below it. Outside the verify
        /// phase and a pending check, folders whose index record was last written before the last
        /// completed backup are skipped; when that time could not be read it is 0, so no folder is
        /// skipped for age.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool parseFolder(FolderRecord folder)
        {
            bool result = false;
            string folderOrFilename;
            if (folder.ParentName == ".")
            {
                folderOrFilename = folder.SubfolderName;
            }
            else
            {
                folderOrFilename = folder.ParentName + folder.SubfolderName;
            }
            PathData pathData = this.m_LcfGroup.GetPathData(folderOrFilename);
            if (pathData.IsIncluded || pathData.HasIncludedSubfolders || pathData.HasIncludedFiles)
            {
                result = true;
            }
            if (!this.m_RunVerifyPhase && !this.m_CheckInProgress && folder.LastRecordWriteTime < this.m_LastCompletedBackupTime)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Clamps the given value to 0 to 100, stores it as the current phase's progress and
        /// reports it only if it beats the last reported value. In single-percentage mode the
        /// report is the weighted sum: with weights 5, 70 and 25 and progress 100, 40 and 0, it is
        /// 5 + 28 + 0 = 33. Under phase None the value is not stored, but it can still be reported.
        /// </summary>
        private void updateProgress(long newProgress)
        {
            long progress = newProgress;
            if (newProgress < 0L)
            {
                progress = 0L;
            }
            else
            {
                if (newProgress > 100L)
                {
                    progress = 100L;
                }
            }
            RemoteBkupPhase phase = this.m_Stats.Phase;
            if (phase != RemoteBkupPhase.Sizing)
            {
                if (phase != RemoteBkupPhase.NormalBackup)
                {
                    if (phase == RemoteBkupPhase.Verify)
                    {
                        this.m_VerifyProgress = progress;
                    }
                }
                else
                {
                    this.m_NormalBackupProgress = progress;
                }
            }
            else
            {
                this.m_SizingProgress = progress;
            }
            // Each product is divided by 100 separately, so integer rounding can leave the
            // combined total one or two short of the weights' sum.
            if (this.m_ReportSinglePercentageOnly)
            {
                progress = this.m_VerifyProgressTotal * this.m_VerifyProgress / 100L + this.m_NormalBackupProgressTotal * this.m_NormalBackupProgress / 100L + this.m_SizingProgressTotal * this.m_SizingProgress / 100L;
            }
            if (this.m_LastReportedProgress < progress)
            {
                this.m_LastReportedProgress = progress;
                this.signalProgress((uint)progress);
            }
        }

        /// <summary>
        /// Derives the current phase's progress from the running totals and passes it on for
        /// reporting; other phases report nothing. Sizing uses files checked over all files in the
        /// index, so 250 of 1000 gives 25. The normal backup uses backup bytes sent over estimated
        /// bytes, with a divisor of 1 when the estimate is 0, which caps the result at 100. Verify
        /// uses files handled over all included files. A total of zero or less counts as complete.
        /// </summary>
        private void updateProgress()
        {
            RemoteBkupTaskStats stats = this.m_Stats;
            long progress;
            if (stats.Phase == RemoteBkupPhase.Sizing)
            {
                long totalFiles = this.m_TotalFilesInIndex;
                if (totalFiles <= 0L)
                {
                    progress = 100L;
                }
                else
                {
                    progress = stats.FilesChecked * 100L / totalFiles;
                    if (progress > 100L)
                    {
                        progress = 100L;
                    }
                }
                this.m_SizingProgress = progress;
            }
            else if (stats.Phase == RemoteBkupPhase.NormalBackup)
            {
                long totalBytes = 1L;
                RemoteBkupTaskStats estimatedStats = this.m_EstimatedStats;
                if (estimatedStats.BackupFileBytes > 0L)
                {
                    totalBytes = estimatedStats.BackupFileBytes;
                }
                progress = stats.BackupFileBytes * 100L / totalBytes;
                if (progress > 100L)
                {
                    progress = 100L;
                }
                this.m_NormalBackupProgress = progress;
            }
            else if (stats.Phase == RemoteBkupPhase.Verify)
            {
                RemoteBkupTaskStats estimatedStats2 = this.m_EstimatedStats;
                if (estimatedStats2.AllIncludedFileCount <= 0L)
                {
                    progress = 100L;
                }
                else
                {
                    progress = stats.FileCount * 100L / estimatedStats2.AllIncludedFileCount;
                    if (progress > 100L)
                    {
                        progress = 100L;
                    }
                }
                this.m_VerifyProgress = progress;
            }
            else
            {
                return;
            }
            this.updateProgress(progress);
        }

        /// <summary>
        /// Counts every event, but during the sizing phase of a full backup the delegate is not
        /// called, because sizing repeats work the normal phase will report. A throwing delegate
        /// blocks all later callbacks, stops the task and its exception is rethrown to the caller.
        /// </summary>
        private void signalFileBkup(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize)
        {
            try
            {
                switch (progress)
                {
                    case FileProgress.Started:
                        this.m_NumFileStarted++;
                        break;
                    case FileProgress.Success:
                        this.m_NumFileSuccess++;
                        break;
                    case FileProgress.Failed:
                        this.m_NumFileFailed++;
                        break;
                    case FileProgress.NoAction:
                        this.m_NumFileNoAction++;
                        break;
                }
                if (this.m_Stats.Phase != RemoteBkupPhase.Sizing || this.m_CalculateBackupSizeOnly)
                {
                    if (!this.m_CallbackPreviouslyFailed && this.m_SignalFileBkup != null)
                    {
                        this.m_SignalFileBkup(progress, fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize);
                    }
                }
            }
            catch (Exception lastException)
            {
                this.m_CallbackPreviouslyFailed = true;
                this.m_LastException = lastException;
                if (!this.AbortRequested)
                {
                    this.StopInternal(true);
                }
                throw;
            }
        }

        /// <summary>
        /// Same suppression and failure rules as signalFileBkup, without counters.
        /// </summary>
        private void signalFolderBkup(FolderProgress progress, string folder, Exception exception)
        {
            try
            {
                if (this.m_Stats.Phase != RemoteBkupPhase.Sizing || this.m_CalculateBackupSizeOnly)
                {
                    if (this.m_SignalFolderBkup != null && !this.m_CallbackPreviouslyFailed)
                    {
                        this.m_SignalFolderBkup(progress, folder, exception);
                    }
                }
            }
            catch (Exception lastException)
            {
                this.m_LastException = lastException;
                this.m_CallbackPreviouslyFailed = true;
                if (!this.AbortRequested)
                {
                    this.StopInternal(true);
                }
                throw;
            }
        }

        /// <summary>
        /// Calls the progress delegate unless an earlier callback failed; a throwing delegate stops
        /// the task and its exception is rethrown.
        /// </summary>
        private void signalProgress(uint percentageComplete)
        {
            try
            {
                if (this.m_SignalProgress != null && !this.m_CallbackPreviouslyFailed)
                {
                    this.m_SignalProgress(percentageComplete);
                }
            }
            catch (Exception lastException)
            {
                this.m_LastException = lastException;
                this.m_CallbackPreviouslyFailed = true;
                if (!this.AbortRequested)
                {
                    this.StopInternal(true);
                }
                throw;
            }
        }

        /// <summary>
        /// Wraps the phase pair in a new data object per call; failure handling matches the other
        /// signal methods.
        /// </summary>
        private void signalPhase(RemoteBkupPhase currentPhase, RemoteBkupSubphase currentSubphase)
        {
            try
            {
                if (this.m_SignalPhase != null && !this.m_CallbackPreviouslyFailed)
                {
                    this.m_SignalPhase(new RemoteBkupPhaseData(currentPhase, currentSubphase));
                }
            }
            catch (Exception lastException)
            {
                this.m_LastException = lastException;
                this.m_CallbackPreviouslyFailed = true;
                if (!this.AbortRequested)
                {
                    this.StopInternal(true);
                }
                throw;
            }
        }

        /// <summary>
        /// Handles control messages from the peer for this channel and session only. A remote stop
        /// ends the task unless one is already in hand, and suspend and resume pass false so the
        /// base and proxy treat them as remote requests.
        /// </summary>
        private void onCtrlMsg(ICommPeer peer, int channelId, PeerMsg msg)
        {
            if (channelId == this.m_ChannelId && msg.SessionId == this.m_SessionId)
            {
                if (msg.MsgType == PeerMsg.Msg.StopTask)
                {
                    if (!this.RemoteAbortRequested)
                    {
                        this.StopInternal(false);
                    }
                }
                else
                {
                    if (msg.MsgType == PeerMsg.Msg.SuspendTask)
                    {
                        this.Suspend(false);
                    }
                    else
                    {
                        if (msg.MsgType == PeerMsg.Msg.ResumeTask)
                        {
                            this.Resume(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits up to the peer timeout for the reply to GetFileData. Any receive result other than
        /// OK, no message, or a result other than Success or NotFound throws a fatal error. The
        /// peer's record is decrypted with the task's secrets; lastVersion is its version, or 0
        /// when it has no record or the file was not found, so the caller treats the file as absent
        /// on the peer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool waitForGetDataRespMsg(out FileRecord remoteFileRecord, out uint lastVersion, out uint expectedVersions)
        {
            PeerMsg msgResponse = null;
            PeerMsg.Msg[] msgTypes = new PeerMsg.Msg[]
            {
                PeerMsg.Msg.GetFileDataResp
            };
            ICommCtrlMsg.RxResult rxResult = this.m_Proxy.WaitForMsg(this.m_ChannelId, msgTypes, this.m_PeerTimeout, out msgResponse, true);
            if (rxResult != ICommCtrlMsg.RxResult.OK)
            {
                string errorMessage = "RemoteBkupTask wait for GetFileDataResp failed: " + rxResult.ToString();
                if (msgResponse != null)
                {
                    errorMessage = errorMessage + ":" + msgResponse.Result.ToString();
                }
                throw new ZalmeliaException(errorMessage, ZalmeliaException.Type.FatalError, this.m_LastException);
            }
            if (msgResponse == null)
            {
                throw new ZalmeliaException("RemoteBkupTask wait for GetFileDataResp failed: No msg received", ZalmeliaException.Type.FatalError, this.m_LastException);
            }
            if (msgResponse.Result != PeerMsg.MsgResult.Success && msgResponse.Result != PeerMsg.MsgResult.NotFound)
            {
                throw new ZalmeliaException("RemoteBkupTask wait for GetFileDataResp failed: Msg Result: " + msgResponse.Result.ToString(), ZalmeliaException.Type.FatalError, this.m_LastException);
            }
            TaskMessages.GetDataRespMsg getDataRespMsg = (TaskMessages.GetDataRespMsg)StringUtils.BinDeserialize(msgResponse.Buffer);
            remoteFileRecord = getDataRespMsg.FileRecordData;
            if (remoteFileRecord != null)
            {
                FileRecord fileRecord = remoteFileRecord.CloneDecrypted(this.m_SecretData);
                remoteFileRecord = fileRecord;
                lastVersion = fileRecord.Version;
            }
            else
            {
                lastVersion = 0u;
            }
            expectedVersions = getDataRespMsg.VersionsToRetrieve;
            if (msgResponse.Result == PeerMsg.MsgResult.NotFound)
            {
                lastVersion = 0u;
            }
            return true;
        }

        /// <summary>
        /// Waits up to the peer timeout for the peer to accept the version count; it throws on the
        /// same conditions as waitForGetDataRespMsg and carries no data back.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool waitForVersionCountRespMsg()
        {
            PeerMsg msgResponse = null;
            PeerMsg.Msg[] msgTypes = new PeerMsg.Msg[]
            {
                PeerMsg.Msg.VersionCountResp
            };
            ICommCtrlMsg.RxResult rxResult = this.m_Proxy.WaitForMsg(this.m_ChannelId, msgTypes, this.m_PeerTimeout, out msgResponse, true);
            if (rxResult != ICommCtrlMsg.RxResult.OK)
            {
                string errorMessage = "RemoteBkupTask wait for VersionCountResp failed: " + rxResult.ToString();
                if (msgResponse != null)
                {
                    errorMessage = errorMessage + ":" + msgResponse.Result.ToString();
                }
                throw new ZalmeliaException(errorMessage, ZalmeliaException.Type.FatalError, this.m_LastException);
            }
            if (msgResponse == null)
            {
                throw new ZalmeliaException("RemoteBkupTask wait for VersionCountResp failed: No msg received", ZalmeliaException.Type.FatalError, this.m_LastException);
            }
            if (msgResponse.Result != PeerMsg.MsgResult.Success && msgResponse.Result != PeerMsg.MsgResult.NotFound)
            {
                throw new ZalmeliaException("RemoteBkupTask wait for VersionCountResp failed: Msg Result: " + msgResponse.Result.ToString(), ZalmeliaException.Type.FatalError, this.m_LastException);
            }
            return true;
        }

        /// <summary>
        /// Asks the peer for its stored data on this file, sending the encrypted record and the
        /// file's first local version so the peer can compare. The serialized message is copied
        /// into a buffer sized exactly to it; any send result other than OK throws a fatal error.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool sendGetDataMsg(FileRecord fileRecord, uint firstVersionOfThisFile)
        {
            TaskMessages.GetDataMsg getDataMsg = new TaskMessages.GetDataMsg(fileRecord.CloneEncrypted(this.m_SecretData), firstVersionOfThisFile);
            byte[] msgData = StringUtils.BinSerialize(getDataMsg);
            PeerMsg peerMsg = new PeerMsg(PeerMsg.Msg.GetFileData, 1, msgData.Length);
            peerMsg.DataSize = msgData.Length;
            peerMsg.Result = PeerMsg.MsgResult.Success;
            Array.Copy(msgData, peerMsg.Buffer, msgData.Length);
            ICommCtrlMsg.TxResult txResult = this.m_Proxy.SendCtrlMsg(this.m_ChannelId, peerMsg, true, this.m_PeerTimeout);
            if (txResult != ICommCtrlMsg.TxResult.OK)
            {
                throw new ZalmeliaException("RemoteBkupTask: Failed to send GetFileData: " + txResult.ToString(), ZalmeliaException.Type.FatalError, this.m_LastException);
            }
            return true;
        }

        /// <summary>
        /// Tells the peer how many versions will follow, from which version, and whether to
        /// overwrite its copy; it must be sent after the GetFileData reply and before the first
        /// file.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool sendVersionCountMsg(uint numVersions, uint firstVersion, [MarshalAs(UnmanagedType.U1)] bool overwrite)
        {
            TaskMessages.VersionCountMsg versionCountMsg = new TaskMessages.VersionCountMsg(numVersions, firstVersion, overwrite);
            byte[] msgData = StringUtils.BinSerialize(versionCountMsg);
            PeerMsg peerMsg = new PeerMsg(PeerMsg.Msg.VersionCount, 1, msgData.Length);
            peerMsg.DataSize = msgData.Length;
            peerMsg.Result = PeerMsg.MsgResult.Success;
            Array.Copy(msgData, peerMsg.Buffer, msgData.Length);
            ICommCtrlMsg.TxResult txResult = this.m_Proxy.SendCtrlMsg(this.m_ChannelId, peerMsg, true, this.m_PeerTimeout);
            if (txResult != ICommCtrlMsg.TxResult.OK)
            {
                throw new ZalmeliaException("RemoteBkupTask: Failed to send GetFileData: " + txResult.ToString(), ZalmeliaException.Type.FatalError, this.m_LastException);
            }
            return true;
        }

        /// <summary>
        /// On any status but Connected it lifts every suspension, local and remote, on both the
        /// proxy channel and the thread, so a paused task wakes and reaches
        /// checkPeerConnectionState, which stops it.
        /// </summary>
        private void onPeerConnectionStatusChanaged(ICommPeer peer, ICommPeer.PeerConnectionStatus status)
        {
            if (status != ICommPeer.PeerConnectionStatus.Connected)
            {
                this.m_Proxy.Resume(this.m_ChannelId, true, false);
                this.m_Proxy.Resume(this.m_ChannelId, false, false);
                base.Resume(false);
                base.Resume(true);
            }
        }

        /// <summary>
        /// Reads the per-buddy check flag into m_CheckInProgress; a failed read is ignored and
        /// leaves the previous value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool getCheckInProgressFlag()
        {
            try
            {
                this.m_CheckInProgress = RegistryKeys.GetBool(this.m_BkupIndex, 4609u, (uint)this.m_CurrentBuddy, 0u);
            }
            catch (Exception)
            {
            }
            return this.m_CheckInProgress;
        }

        /// <summary>
        /// The field is zeroed first, so a failed read yields 0.
        /// </summary>
        private long getLastCompletedBackupTime()
        {
            this.m_LastCompletedBackupTime = 0L;
            try
            {
                this.m_LastCompletedBackupTime = RegistryKeys.GetTime(this.m_BkupIndex, 4610u, (uint)this.m_CurrentBuddy, 0u);
            }
            catch (Exception)
            {
            }
            return this.m_LastCompletedBackupTime;
        }

        private long getLastRegistrySendTime()
        {
            this.m_LastCompletedRegistrySendTime = 0L;
            try
            {
                this.m_LastCompletedRegistrySendTime = RegistryKeys.GetTime(this.m_BkupIndex, 4613u, (uint)this.m_CurrentBuddy, 0u);
            }
            catch (Exception)
            {
            }
            return this.m_LastCompletedRegistrySendTime;
        }

        /// <summary>
        /// Writes the current UTC time in ticks to the per-buddy registry value that
        /// getLastRegistrySendTime reads; a failure is only logged.
        /// </summary>
        private void setLastRegistrySendTime()
        {
            this.m_LastCompletedRegistrySendTime = 0L;
            try
            {
                long ticks = DateTime.Now.ToUniversalTime().Ticks;
                RegistryKeys.SetTime(this.m_BkupIndex, 4613u, (uint)this.m_CurrentBuddy, 0u, ticks);
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Info, "Failed to set BuddyLastRegistrySendTime", ex);
            }
        }

        /// <summary>
        /// The field only changes when the registry write succeeds; a failure is logged at info
        /// level.
        /// </summary>
        private void setCheckInProgressFlag([MarshalAs(UnmanagedType.U1)] bool value)
        {
            try
            {
                RegistryKeys.SetBool(this.m_BkupIndex, 4609u, (uint)this.m_CurrentBuddy, 0u, value);
                this.m_CheckInProgress = value;
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Info, "Failed to set RBCheckInProgress", ex);
            }
        }

        private void setLastSuccessfulRemoteBackupTime()
        {
            try
            {
                long ticks = DateTime.Now.ToUniversalTime().Ticks;
                RegistryKeys.SetTime(this.m_BkupIndex, 4610u, (uint)this.m_CurrentBuddy, 0u, ticks);
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Info, "Failed to set RBLastSuccessfulBackupTime", ex);
            }
        }

        /// <summary>
        /// Resumes a file whose remote send was cut off in an earlier run, using the registry
        /// marker written by backupFile. If the file is still included it is passed to
        /// backupFileIfRequired with at most one version, otherwise the marker is just cleared. The
        /// temporary transmit file is then removed unless the marker still names the file. Returns
        /// false only when that backup fails or an exception is caught.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool processInterruptedFileSend()
        {
            bool result;
            try
            {
                bool success = true;
                FileRecord fileRecord = null;
                this.m_FileInProgress = RegistryKeys.GetFileCurrentlyBeingBackedUpRemotely(this.m_BkupIndex, this.m_CurrentBuddy);
                if (this.m_FileInProgress != null)
                {
                    string folderNameAndFilename = this.m_FileInProgress.Folder + this.m_FileInProgress.Filename;
                    fileRecord = null;
                    FileRecord latestFileRecord = null;
                    if (this.m_BkupIndex.GetFileData(folderNameAndFilename, 0L, out latestFileRecord))
                    {
                        // The marker may name an older version than the newest in the index, so
                        // that exact version is looked up; the resume itself still passes the
                        // newest record.
                        if (latestFileRecord.Version != this.m_FileInProgress.Version)
                        {
                            this.m_BkupIndex.GetFileDataVersion(folderNameAndFilename, this.m_FileInProgress.Version, out fileRecord);
                        }
                        else
                        {
                            fileRecord = latestFileRecord;
                        }
                        if (fileRecord != null)
                        {
                            if (this.m_LcfGroup.IsFileIncluded(folderNameAndFilename))
                            {
                                this.signalPhase(RemoteBkupPhase.NormalBackup, RemoteBkupSubphase.ResumingInterruptedFile);
                                success = this.backupFileIfRequired(latestFileRecord, 1);
                            }
                            else
                            {
                                RegistryKeys.DeleteRBFileInProgressDataFlag(this.m_BkupIndex, this.m_CurrentBuddy);
                            }
                            if (!RegistryKeys.IsFileCurrentlyBeingBackedUpRemotely(this.m_BkupIndex, fileRecord, true))
                            {
                                string tempTxBackupFilename = BackupIndex.GetTempTxBackupFilename(this.m_BkupIndex.BackupPath, fileRecord);
                                if (File.Exists(tempTxBackupFilename))
                                {
                                    File.Delete(tempTxBackupFilename);
                                }
                            }
                        }
                    }
                }
                result = success;
            }
            catch (Exception lastException)
            {
                this.m_LastException = lastException;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sends registry records changed since the last registry send to the peer as one
        /// serialized stream, then stores the send time. Peers with major version below 2 are
        /// skipped with success. A failed send throws and leaves the stored send time unchanged.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool sendRegistry()
        {
            if (this.m_Proxy.Peer.PeerMajorVersion < 2u)
            {
                return true;
            }
            this.signalPhase(RemoteBkupPhase.NormalBackup, RemoteBkupSubphase.SendingRegistry);
            List<RegistryRecord> registryRecords = this.m_BkupIndex.GetRegistryRecords(RegistryRecord.Wildcard, RegistryRecord.Wildcard, RegistryRecord.Wildcard, this.m_LastCompletedRegistrySendTime, true, this.m_SecretData);
            int i = 0;
            // Drops every record with an ID of 4608 or more, which includes all the per-buddy keys
            // this class reads and writes, such as 4609, 4610, 4613 and 4614.
            while (i < registryRecords.Count)
            {
                if (registryRecords[i].ID >= 4608u)
                {
                    registryRecords.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            MemoryStream memoryStream = new MemoryStream();
            new BinaryFormatter().Serialize(memoryStream, registryRecords);
            ICommTx.SendFileResult sendResult = this.m_Proxy.SendStream(this.m_ChannelId, memoryStream, null, out ICommTx.SendFileResult lastSendResult);
            if (sendResult != ICommTx.SendFileResult.Success)
            {
                int count = registryRecords.Count;
                throw new ZalmeliaException(string.Concat(new string[]
                {
                    "Unable to send registry records: ",
                    count.ToString(),
                    ":",
                    sendResult.ToString(),
                    ":",
                    lastSendResult.ToString()
                }));
            }
            this.setLastRegistrySendTime();
            return true;
        }

        /// <summary>
        /// Totals the versions of one file not yet held by this buddy, starting at the first
        /// available version and stopping after maxVersions of them. With no version available
        /// firstAvailVersion is 0, so every version is considered. AllIncludedFileCount is always 1
        /// and FileCount is 1 only when some version needs sending; the caller adds these per-file
        /// totals up.
        /// </summary>
        private RemoteBkupTaskStats calcFileStats(List<FileRecord> fileRecords, [MarshalAs(UnmanagedType.U1)] bool signalFileBkupDelegate, int maxVersions)
        {
            uint firstAvailVersion;
            RemoteBkupTask.GetFirstVersionOfFile(fileRecords, out firstAvailVersion);
            bool needsBackup = false;
            RemoteBkupTaskStats remoteBkupTaskStats = new RemoteBkupTaskStats();
            foreach (FileRecord current in fileRecords)
            {
                if (current.Version >= firstAvailVersion)
                {
                    if (!current.IsInBuddyList((uint)this.m_CurrentBuddy))
                    {
                        // Only a size-only run passes true here; each pending version is then
                        // reported as a success and its size added to the group, since no real
                        // send will do so.
                        if (signalFileBkupDelegate)
                        {
                            this.signalFileBkup(FileProgress.Success, current.PathAndFilename, BackupIndex.GetBackupFilename(this.m_BkupIndex.BackupPath, current), null, current.BackupFileSize);
                            this.m_LcfGroup.UpdateLcfSizesIfFileIncluded(current.PathAndFilename, current.BackupFileSize, true, true);
                        }
                        needsBackup = true;
                        remoteBkupTaskStats.VersionCount += 1L;
                        remoteBkupTaskStats.BackupFileBytes = current.BackupFileSize + remoteBkupTaskStats.BackupFileBytes;
                        remoteBkupTaskStats.OriginalFileBytes = current.OriginalFileSize + remoteBkupTaskStats.OriginalFileBytes;
                        if (remoteBkupTaskStats.VersionCount == (long)maxVersions)
                        {
                            break;
                        }
                    }
                }
            }
            remoteBkupTaskStats.AllIncludedFileCount += 1L;
            if (needsBackup)
            {
                remoteBkupTaskStats.FileCount += 1L;
            }
            return remoteBkupTaskStats;
        }

        /// <summary>
        /// Adds the file's actual totals to m_Stats and, during the normal backup, swaps the file's
        /// expected share of the estimate for what was actually sent. With an estimate of 1000
        /// bytes, 200 expected and 150 sent for this file, the estimate becomes 950. This keeps the
        /// byte progress and RemainingStats in step with reality.
        /// </summary>
        private void adjustEstimatedStats(RemoteBkupTaskStats actualFileStats, RemoteBkupTaskStats expectedFileStats)
        {
            RemoteBkupTaskStats stats = this.m_Stats;
            stats.FileCount += actualFileStats.FileCount;
            RemoteBkupTaskStats stats2 = this.m_Stats;
            stats2.VersionCount += actualFileStats.VersionCount;
            RemoteBkupTaskStats stats3 = this.m_Stats;
            stats3.OriginalFileBytes += actualFileStats.OriginalFileBytes;
            RemoteBkupTaskStats stats4 = this.m_Stats;
            stats4.BackupFileBytes += actualFileStats.BackupFileBytes;
            if (this.m_Stats.Phase == RemoteBkupPhase.NormalBackup)
            {
                RemoteBkupTaskStats estimatedStats = this.m_EstimatedStats;
                estimatedStats.FileCount += -expectedFileStats.FileCount + actualFileStats.FileCount;
                RemoteBkupTaskStats estimatedStats2 = this.m_EstimatedStats;
                estimatedStats2.VersionCount += -expectedFileStats.VersionCount + actualFileStats.VersionCount;
                RemoteBkupTaskStats estimatedStats3 = this.m_EstimatedStats;
                estimatedStats3.OriginalFileBytes += -expectedFileStats.OriginalFileBytes + actualFileStats.OriginalFileBytes;
                RemoteBkupTaskStats estimatedStats4 = this.m_EstimatedStats;
                estimatedStats4.BackupFileBytes += -expectedFileStats.BackupFileBytes + actualFileStats.BackupFileBytes;
            }
        }

        /// <summary>
        /// First pass of a full run: it clears the stored stats record and the totals, walks every
        /// root folder to total what is pending, then makes those totals the estimate used for
        /// progress in the later phases.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool executePhaseSizing()
        {
            this.removeStatsFromRegistry(4614u);
            this.m_Stats.Clear();
            this.m_Stats.Phase = RemoteBkupPhase.Sizing;
            this.signalPhase(RemoteBkupPhase.Sizing, RemoteBkupSubphase.None);
            this.updateProgress(0L);
            this.m_MinVersionOnThisPass = 0u;
            this.m_MaxVersionOnThisPass = 65535u;
            FolderRecord folderRecord;
            if (!this.backupRootFolders())
            {
                return false;
            }
            this.updateProgress(100L);
            this.m_EstimatedStats = this.m_Stats.Clone();
            return true;
        }

        /// <summary>
        /// Runs only when requested or when a check flag was left set by an earlier run. The flag
        /// is set at the start and cleared in the finally block unless an internal abort was
        /// requested, so a check cut short by an error is taken up again next time. Progress
        /// restarts from 0 unless a single combined percentage is being reported.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool executePhaseVerify()
        {
            bool result;
            if (!this.m_RunVerifyPhase && !this.m_CheckInProgress)
            {
                result = true;
                return result;
            }
            byte success;
            try
            {
                this.signalPhase(RemoteBkupPhase.Verify, RemoteBkupSubphase.None);
                this.m_Stats.Clear();
                this.m_Stats.Phase = RemoteBkupPhase.Verify;
                if (!this.m_ReportSinglePercentageOnly)
                {
                    this.m_LastReportedProgress = -1L;
                }
                this.updateProgress(0L);
                this.setCheckInProgressFlag(true);
                this.m_MinVersionOnThisPass = 0u;
                this.m_MaxVersionOnThisPass = 65535u;
                FolderRecord folderRecord;
                if (!this.backupRootFolders())
                {
                    success = 0;
                }
                else
                {
                    success = 1;
                }
            }
            finally
            {
                this.updateProgress(100L);
                if (!this.InternalAbortRequested)
                {
                    this.setCheckInProgressFlag(false);
                }
            }
            return success != 0;
        }

        /// <summary>
        /// Stores the totals, stamped with the current UTC ticks, as a binary-serialized registry
        /// record under the given key for this buddy; the result is whether the index accepted it.
        /// The stream is closed even when serialization throws.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool saveStatsInRegistry(uint registryKey, RemoteBkupTaskStats stats)
        {
            RegistryRecord registryRecord = null;
            MemoryStream memoryStream = null;
            bool result;
            try
            {
                stats.LastWriteTime = DateTime.Now.ToUniversalTime().Ticks;
                memoryStream = new MemoryStream();
                new BinaryFormatter().Serialize(memoryStream, stats);
                registryRecord = new RegistryRecord();
                registryRecord.Data = memoryStream.GetBuffer();
                registryRecord.ID = registryKey;
                registryRecord.Type = (uint)this.m_CurrentBuddy;
                registryRecord.SubType = 0u;
                bool added = this.m_BkupIndex.AddRegistryRecord(registryRecord);
                result = added;
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes every record under the key for this buddy; it always returns true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool removeStatsFromRegistry(uint registryKey)
        {
            this.m_BkupIndex.RemoveRegistryRecords(registryKey, (uint)this.m_CurrentBuddy, 0u);
            return true;
        }

        /// <summary>
        /// Splits 100 percent across the phases that will run. A size-only run gives sizing all of
        /// it. With verify, sizing takes 5, the backup 70 and verify 25, or 75 and 25 without
        /// sizing. Without verify the backup gets 95 after 5 for sizing, or all 100. A pending
        /// check counts as verify even when no verify was asked for.
        /// </summary>
        private void calculateProgressWeightings()
        {
            int verifyPhaseFlag;
            if (!this.m_RunVerifyPhase && !this.m_CheckInProgress)
            {
                verifyPhaseFlag = 0;
            }
            else
            {
                verifyPhaseFlag = 1;
            }
            bool runVerifyPhase = (byte)verifyPhaseFlag != 0;
            if (this.m_CalculateBackupSizeOnly)
            {
                this.m_SizingProgressTotal = 100L;
                this.m_NormalBackupProgressTotal = 0L;
                this.m_VerifyProgressTotal = 0L;
                return;
            }
            if (runVerifyPhase)
            {
                if (this.m_RunSizingPhase)
                {
                    this.m_SizingProgressTotal = 5L;
                    this.m_NormalBackupProgressTotal = 70L;
                    this.m_VerifyProgressTotal = 25L;
                    return;
                }
                this.m_SizingProgressTotal = 0L;
                this.m_NormalBackupProgressTotal = 75L;
                this.m_VerifyProgressTotal = 25L;
                return;
            }
            else
            {
                if (!this.m_RunSizingPhase)
                {
                    this.m_SizingProgressTotal = 0L;
                    this.m_NormalBackupProgressTotal = 100L;
                    this.m_VerifyProgressTotal = 0L;
                    return;
                }
                this.m_SizingProgressTotal = 5L;
                this.m_NormalBackupProgressTotal = 95L;
                this.m_VerifyProgressTotal = 0L;
                return;
            }
        }
    }
}

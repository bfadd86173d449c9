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
        public delegate void FileBkupDelegate(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize);

        public delegate void FolderBkupDelegate(FolderProgress progress, string folder, Exception exception);

        public delegate void PhaseDelegate(RemoteBkupPhaseData p0);

        public delegate void ProgressDelegate(uint percentageComplete);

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

        private char m_Drive;

        private int m_ChannelId;

        private int m_CurrentBuddy;

        private LcfGroup m_LcfGroup;

        private string m_LcfGroupFilename;

        private LcfGroup m_CompressionExclusionList;

        private BackupIndex m_BkupIndex;

        private string m_BuddyLcfGroupFilename;

        private FileBkupDelegate m_SignalFileBkup;

        private FolderBkupDelegate m_SignalFolderBkup;

        private ProgressDelegate m_SignalProgress;

        private PhaseDelegate m_SignalPhase;

        private int m_NumFileFailed;

        private int m_NumFileNoAction;

        private int m_NumFileStarted;

        private int m_NumFileSuccess;

        private ICommTxRxProxy m_Proxy;

        private ZalmeliaSecrets m_SecretData;

        private FileEncryptCompress m_FileEncryptCompress;

        private IDiff m_DiffObject;

        private int m_PeerTimeout;

        private long m_LastReportedProgress;

        private long m_SizingProgress;

        private long m_NormalBackupProgress;

        private long m_VerifyProgress;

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

        private bool m_CallbackPreviouslyFailed;

        private bool m_CheckInProgress;

        private long m_LastCompletedBackupTime;

        private long m_LastCompletedRegistrySendTime;

        private ushort m_SessionId;

        private long m_TotalFilesInIndex;

        private uint m_MinVersionOnThisPass;

        private uint m_MaxVersionOnThisPass;

        private RemoteBkupTaskStats m_Stats;

        private RemoteBkupTaskStats m_EstimatedStats;

        private RBFileInProgressData m_FileInProgress;

        private bool m_ReportSinglePercentageOnly;

        public override void Suspend([MarshalAs(UnmanagedType.U1)] bool localCall)
        {
            ICommTxRxProxy proxy = this.m_Proxy;
            if (proxy != null)
            {
                proxy.Suspend(this.m_ChannelId, localCall);
            }
            base.Suspend(localCall);
        }

        public override void Resume([MarshalAs(UnmanagedType.U1)] bool localCall)
        {
            ICommTxRxProxy proxy = this.m_Proxy;
            if (proxy != null)
            {
                proxy.Resume(this.m_ChannelId, localCall, localCall);
            }
            base.Resume(localCall);
        }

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

        public RemoteBkupPhase PassCount
        {
            get
            {
                return this.m_Stats.Phase;
            }
        }

        public static uint GetFirstVersionOfFile(List<FileRecord> versionList, out uint firstAvailVersion)
        {
            uint num = 0u;
            firstAvailVersion = 0u;
            bool flag = true;
            for (int num2 = versionList.Count - 1; num2 >= 0; num2--)
            {
                if (versionList[num2].IsUnavailable || versionList[num2].IsRemoved)
                {
                    flag = false;
                }
                if (versionList[num2].IsDeleted)
                {
                    if (num2 == versionList.Count - 1)
                    {
                        flag = false;
                    }
                    else
                    {
                        break;
                    }
                }
                num = versionList[num2].Version;
                if (flag)
                {
                    firstAvailVersion = versionList[num2].Version;
                }
            }
            return num;
        }

        public static FileRecord FindMatchingRecord(List<FileRecord> fileRecords, FileRecord fileRecordToMatch)
        {
            foreach (FileRecord current in fileRecords)
            {
                if (current.Version == fileRecordToMatch.Version)
                {
                    bool flag = true;
                    for (int i = 0; i < current.OriginalFileHash.Length; i++)
                    {
                        if (current.OriginalFileHash[i] != fileRecordToMatch.OriginalFileHash[i])
                        {
                            flag = false;
                            break;
                        }
                    }
                    if (current.OriginalFileSize == fileRecordToMatch.OriginalFileSize && current.CreationTime == fileRecordToMatch.CreationTime && flag)
                    {
                        return current;
                    }
                    break;
                }
            }
            return null;
        }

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
            int num = buddyId;
            this.m_BuddyLcfGroupFilename = Path.Combine(Path.GetDirectoryName(this.m_LcfGroup.PathAndFilename), Path.GetFileNameWithoutExtension(this.m_LcfGroup.PathAndFilename) + "_" + num.ToString() + ".LAS");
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
            if (this.m_SecretData == null)
            {
                this.m_SecretData = ZalmeliaSecrets.Default();
            }
            this.m_Drive = lcfGroup.Drive;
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

        [return: MarshalAs(UnmanagedType.U1)]
        private bool backupFile(FileRecord fileRecord, FileRecord prevFileRecord, [MarshalAs(UnmanagedType.U1)] bool sendFullVersionOfFile, string previousVersionFilename, out string thisVersionFilename, [MarshalAs(UnmanagedType.U1)] bool excludedFromCompression, [MarshalAs(UnmanagedType.U1)] bool previousSendInterrupted)
        {
            string str = null;
            string backupFilename = null;
            thisVersionFilename = null;
            bool result;
            try
            {
                FileRecord fileRecord2 = new FileRecord(fileRecord);
                str = fileRecord.SrcFilePath + fileRecord.SrcFilename;
                backupFilename = BackupIndex.GetBackupFilename(this.m_BkupIndex.BackupPath, fileRecord);
                this.signalFileBkup(FileProgress.Started, str, backupFilename, null, fileRecord.BackupFileSize);
                string text = backupFilename;
                if (prevFileRecord != null)
                {
                    if (!((prevFileRecord.BkupAttributes & FileRecord.BkupAttributeDeleted) == 0u & (prevFileRecord.BkupAttributes & FileRecord.BkupAttributeUnavailable) == 0u & (prevFileRecord.BkupAttributes & FileRecord.BkupAttributeRemoved) == 0u))
                    {
                        sendFullVersionOfFile = true;
                    }
                    else
                    {
                        string backupFilename2 = BackupIndex.GetBackupFilename(this.m_BkupIndex.BackupPath, prevFileRecord);
                        if (!File.Exists(backupFilename2))
                        {
                            sendFullVersionOfFile = true;
                        }
                    }
                }
                else
                {
                    sendFullVersionOfFile = true;
                }
                bool flag = false;
                bool diffFailed = false;
                if (!sendFullVersionOfFile)
                {
                    this.signalFileBkup(FileProgress.PreparingDiffFileForTransmission, str, backupFilename, null, fileRecord.BackupFileSize);
                    try
                    {
                        text = m_DiffCtrl.ConvertToReverseDiff(ref fileRecord2, prevFileRecord, !excludedFromCompression, true);
                        flag = true;
                    }
                    catch (Exception ex)
                    {
                        Exception ex2 = ex;
                        fileRecord2 = new FileRecord(fileRecord);
                        diffFailed = true;
                        uint version = fileRecord2.Version;
                        DiagHelper.LogMessage(DiagSeverity.Info, string.Concat(new string[]
                        {
                            "RDiff failed for file: ",
                            str,
                            " ",
                            backupFilename,
                            " Version: ",
                            version.ToString(),
                            ": ",
                            ex2.Message
                        }));
                    }
                }
                if (sendFullVersionOfFile || diffFailed)
                {
                    this.signalFileBkup(FileProgress.PreparingFullFileForTransmission, str, backupFilename, null, fileRecord.BackupFileSize);
                    string tempTxBackupFilename = BackupIndex.GetTempTxBackupFilename(this.m_BkupIndex.BackupPath, fileRecord);
                    bool flag2 = true;
                    if (previousSendInterrupted && File.Exists(tempTxBackupFilename))
                    {
                        FileRecord fileRecord3 = null;
                        BkupFileHeader.InputFileHeader(tempTxBackupFilename, out fileRecord3, this.m_FileEncryptCompress, out BkupFileHeader.FileHeader fileHeader);
                        FileInfo fileInfo = new FileInfo(tempTxBackupFilename);
                        if (fileRecord3 != null && (fileRecord3.BkupAttributes & FileRecord.BkupAttributeDifference) == 0u && fileInfo.Length == fileRecord3.BackupFileSize)
                        {
                            fileRecord2 = fileRecord3;
                            text = tempTxBackupFilename;
                            flag = true;
                            flag2 = false;
                        }
                    }
                    if (flag2 && (fileRecord.BkupAttributes & FileRecord.BkupAttributeDifference) != 0u)
                    {
                        text = this.m_DiffCtrl.ConvertToFull(fileRecord2, !excludedFromCompression, true);
                        flag = true;
                    }
                }
                fileRecord.AddToBuddyList((uint)this.m_CurrentBuddy);
                fileRecord2.AddToBuddyList((uint)this.m_CurrentBuddy);
                FileRecord obj = fileRecord2.CloneEncrypted(this.m_SecretData);
                RegistryKeys.SetFileCurrentlyBeingBackedUpRemotely(this.m_BkupIndex, fileRecord, this.m_CurrentBuddy);
                this.signalFileBkup(FileProgress.SendingFileToPeer, str, backupFilename, null, fileRecord.BackupFileSize);
                ICommTx.SendFileResult sendFileResult2 = this.m_Proxy.SendFile(this.m_ChannelId, text, obj.Serialize(), out ICommTx.SendFileResult sendFileResult);
                if (sendFileResult2 == ICommTx.SendFileResult.Success)
                {
                    fileRecord.IsChecked = true;
                    if (!this.m_BkupIndex.AddBackupFileRecord(fileRecord, true, null, null))
                    {
                        throw new ZalmeliaException("Failed to add backup file record");
                    }
                    RegistryKeys.DeleteRBFileInProgressDataFlag(this.m_BkupIndex, this.m_CurrentBuddy);
                    if (flag && text != null && File.Exists(text) && !RegistryKeys.IsFileCurrentlyBeingBackedUpRemotely(this.m_BkupIndex, fileRecord, true))
                    {
                        File.Delete(text);
                    }
                    this.m_LcfGroup.UpdateLcfSizesIfFileIncluded(str, fileRecord.BackupFileSize, true, true);
                    this.signalFileBkup(FileProgress.Success, str, backupFilename, null, fileRecord.BackupFileSize);
                }
                else
                {
                    this.m_LastPeerResponse = sendFileResult;
                    ZalmeliaException.Type errType = ZalmeliaException.Type.FatalError;
                    if (sendFileResult == ICommTx.SendFileResult.ConnectionLost)
                    {
                        errType = ZalmeliaException.Type.FileSkipped;
                    }
                    this.m_LastException = new ZalmeliaException(string.Concat(new string[]
                    {
                        "SendFile failure: ",
                        sendFileResult2.ToString(),
                        ":",
                        sendFileResult.ToString()
                    }), errType, this.m_LastException);
                    this.signalFileBkup(FileProgress.Failed, str, backupFilename, this.m_LastException, fileRecord.BackupFileSize);
                }
                bool result2 = sendFileResult2 == ICommTx.SendFileResult.Success;
                switch (sendFileResult2)
                {
                    case ICommTx.SendFileResult.Success:
                    case ICommTx.SendFileResult.Busy:
                        break;
                    default:
                        this.InternalAbortRequested = true;
                        break;
                }
                return result2;
            }
            catch (Exception ex3)
            {
                this.signalFileBkup(FileProgress.Failed, str, backupFilename, ex3, fileRecord.BackupFileSize);
                this.InternalAbortRequested = true;
                result = false;
            }
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool backupFileVersions(FileRecord fileRecord, int maxVersions)
        {
            List<FileRecord> fileRecords = null;
            RemoteBkupTaskStats a = new RemoteBkupTaskStats();
            uint num = 0u;
            FileRecord prevFileRecord = null;
            string previousVersionFilename = null;
            string thisVersionFilename = null;
            FileRecord fileRecord25 = null;
            uint num4;
            uint num3;
            try
            {
                fileRecords = this.m_BkupIndex.GetFileBackupVersions(fileRecord.SrcFilePath, fileRecord.SrcFilename, -1);
                IndexChecks.CheckForOrphanVersions(this.m_BkupIndex, fileRecords, false);
                RemoteBkupTaskStats expectedStats = this.calcFileStats(fileRecords, false, maxVersions);
                uint num2 = RemoteBkupTask.GetFirstVersionOfFile(fileRecords, out num3);
                this.sendGetDataMsg(fileRecord, num2);
                uint num5;
                this.waitForGetDataRespMsg(out fileRecord25, out num4, out num5);
                num = 0u;
                num5 = 0u;
                bool flag8 = false;
                bool flag7 = false;
                bool flag6 = false;
                bool upToDate = false;
                bool checkFirstAvailVersion;
                if (fileRecord25 != null)
                {
                    flag7 = ((fileRecord25.BkupAttributes & FileRecord.BkupAttributePartial) != 0u);
                    flag6 = (RemoteBkupTask.FindMatchingRecord(fileRecords, fileRecord25) != null);
                }
                if (fileRecord25 != null && flag6 && num4 != 0u && num4 >= num2)
                {
                    if ((fileRecord25.BkupAttributes & FileRecord.BkupAttributePartial) != 0u)
                    {
                        num = fileRecord.Version + (1u - num4);
                        num5 = num4;
                        flag8 = false;
                    }
                    else if (num4 == fileRecord.Version)
                    {
                        num = 0u;
                        upToDate = true;
                    }
                    else
                    {
                        num = fileRecord.Version - num4;
                        num5 = num4 + 1u;
                        flag8 = false;
                    }
                    checkFirstAvailVersion = num > 0u;
                }
                else
                {
                    num = 1u;
                    num5 = fileRecord.Version;
                    flag8 = true;
                    checkFirstAvailVersion = true;
                }
                if (!upToDate)
                {
                    if (checkFirstAvailVersion && (num3 == 0u || num5 < num3))
                    {
                        num = 1u;
                        num5 = fileRecord.Version;
                        flag8 = true;
                    }
                    if (num > (uint)maxVersions)
                    {
                        num = (uint)maxVersions;
                    }
                }
                this.sendVersionCountMsg(num, num5, !flag6);
                this.waitForVersionCountRespMsg();
                string b = fileRecord.SrcFilePath + fileRecord.SrcFilename;
                bool excludedFromCompression = this.m_CompressionExclusionList.IsFileIncluded(b);
                if (num >= 1u)
                {
                    uint num6 = 0u;
                    int i = 0;
                    while (i < fileRecords.Count)
                    {
                        if (fileRecords[i].Version >= num5)
                        {
                            bool flag5 = flag8;
                            if (fileRecords[i].Version != num2 && (!flag7 || (fileRecord25.BkupAttributes & FileRecord.BkupAttributeDifference) != 0u || fileRecords[i].Version != fileRecord25.Version))
                            {
                                prevFileRecord = fileRecords[i - 1];
                            }
                            else
                            {
                                prevFileRecord = null;
                                flag5 = true;
                            }
                            bool flag4 = this.backupFile(fileRecords[i], prevFileRecord, flag5, previousVersionFilename, out thisVersionFilename, excludedFromCompression, flag7);
                            if (a.VersionCount == 0L)
                            {
                                a.FileCount += 1L;
                            }
                            a.VersionCount += 1L;
                            a.OriginalFileBytes = fileRecords[i].OriginalFileSize + a.OriginalFileBytes;
                            a.BackupFileBytes = fileRecords[i].BackupFileSize + a.BackupFileBytes;
                            if (!flag4)
                            {
                                return false;
                            }
                            num6 += 1u;
                            if (previousVersionFilename != null && File.Exists(previousVersionFilename))
                            {
                                File.Delete(previousVersionFilename);
                            }
                            previousVersionFilename = thisVersionFilename;
                            thisVersionFilename = null;
                            if (num6 == num)
                            {
                                break;
                            }
                        }
                        i++;
                    }
                    if (num6 != num)
                    {
                        throw new ZalmeliaException("Found less versions to send than expected");
                    }
                }
                else
                {
                    bool flag2 = fileRecord.IsInBuddyList((uint)this.m_CurrentBuddy);
                    if (!flag2 || !fileRecord.IsChecked)
                    {
                        string backupFilename = BackupIndex.GetBackupFilename(this.m_BkupIndex.BackupPath, fileRecord);
                        if (!flag2)
                        {
                            this.signalFileBkup(FileProgress.Started, b, backupFilename, null, fileRecord.BackupFileSize);
                        }
                        try
                        {
                            fileRecord.AddToBuddyList((uint)this.m_CurrentBuddy);
                            fileRecord.IsChecked = true;
                            this.m_BkupIndex.AddBackupFileRecord(fileRecord, true, null, null);
                            if (!flag2)
                            {
                                this.signalFileBkup(FileProgress.Success, b, backupFilename, null, fileRecord.BackupFileSize);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.m_LastException = ex;
                            this.signalFileBkup(FileProgress.Failed, b, backupFilename, this.m_LastException, fileRecord.OriginalFileSize);
                        }
                        a.FileCount += 1L;
                    }
                }
                this.adjustEstimatedStats(a, expectedStats);
                return true;
            }
            catch (Exception ex3)
            {
                this.m_LastException = new ZalmeliaException("BackupFile failure", ex3);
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

        [return: MarshalAs(UnmanagedType.U1)]
        private bool backupFileVersionsSizeOnly(FileRecord fileRecord)
        {
            if (!this.checkPeerConnectionState())
            {
                return false;
            }
            List<FileRecord> fileBackupVersions = this.m_BkupIndex.GetFileBackupVersions(fileRecord.SrcFilePath, fileRecord.SrcFilename, -1);
            IndexChecks.CheckForOrphanVersions(this.m_BkupIndex, fileBackupVersions, false);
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

        [return: MarshalAs(UnmanagedType.U1)]
        private bool backupFiles(FolderRecord folder)
        {
            uint num2 = 0u;
            uint num3 = 0u;
            string text = null;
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
                if (string.Compare(folder.ParentName, ".") == 0)
                {
                    text = folder.SubfolderName;
                }
                else
                {
                    text = folder.ParentName + folder.SubfolderName;
                }
                this.signalFolderBkup(FolderProgress.Started, text, null);
                List<FolderRecord> foldersInFolder = this.m_BkupIndex.GetFoldersInFolder(text, 65535u, ref num2, null);
                List<FileRecord> fileRecords = null;
                if (foldersInFolder != null && num2 > 0u)
                {
                    foreach (FolderRecord current in foldersInFolder)
                    {
                        if (this.parseFolder(current))
                        {
                            if (!this.backupFiles(current))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            this.m_Stats.FilesChecked += current.FileCount;
                        }
                    }
                }
                if (this.AbortRequested)
                {
                    return false;
                }
                fileRecords = this.m_BkupIndex.GetFilesInFolder(text, 65535u, ref num3, null, FileRecord.BkupAttributeRemoved);
                foreach (FileRecord current2 in fileRecords)
                {
                    this.CheckSuspend();
                    if (this.AbortRequested)
                    {
                        return false;
                    }
                    if (!this.backupFileIfRequired(current2, 65535))
                    {
                        this.signalFolderBkup(FolderProgress.Failed, text, this.m_LastException);
                        return false;
                    }
                    this.updateProgress();
                }
                this.signalFolderBkup(FolderProgress.Success, text, null);
                return true;
            }
            catch (Exception ex)
            {
                Exception ex2 = ex;
                this.signalFolderBkup(FolderProgress.Failed, text, ex2);
                return true;
            }
        }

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

        private void updateProgress(long newProgress)
        {
            long num = newProgress;
            if (newProgress < 0L)
            {
                num = 0L;
            }
            else
            {
                if (newProgress > 100L)
                {
                    num = 100L;
                }
            }
            RemoteBkupPhase phase = this.m_Stats.Phase;
            if (phase != RemoteBkupPhase.Sizing)
            {
                if (phase != RemoteBkupPhase.NormalBackup)
                {
                    if (phase == RemoteBkupPhase.Verify)
                    {
                        this.m_VerifyProgress = num;
                    }
                }
                else
                {
                    this.m_NormalBackupProgress = num;
                }
            }
            else
            {
                this.m_SizingProgress = num;
            }
            if (this.m_ReportSinglePercentageOnly)
            {
                num = this.m_VerifyProgressTotal * this.m_VerifyProgress / 100L + this.m_NormalBackupProgressTotal * this.m_NormalBackupProgress / 100L + this.m_SizingProgressTotal * this.m_SizingProgress / 100L;
            }
            if (this.m_LastReportedProgress < num)
            {
                this.m_LastReportedProgress = num;
                this.signalProgress((uint)num);
            }
        }

        private void updateProgress()
        {
            RemoteBkupTaskStats stats = this.m_Stats;
            long num2;
            if (stats.Phase == RemoteBkupPhase.Sizing)
            {
                long num = this.m_TotalFilesInIndex;
                if (num <= 0L)
                {
                    num2 = 100L;
                }
                else
                {
                    num2 = stats.FilesChecked * 100L / num;
                    if (num2 > 100L)
                    {
                        num2 = 100L;
                    }
                }
                this.m_SizingProgress = num2;
            }
            else if (stats.Phase == RemoteBkupPhase.NormalBackup)
            {
                long num = 1L;
                RemoteBkupTaskStats estimatedStats = this.m_EstimatedStats;
                if (estimatedStats.BackupFileBytes > 0L)
                {
                    num = estimatedStats.BackupFileBytes;
                }
                num2 = stats.BackupFileBytes * 100L / num;
                if (num2 > 100L)
                {
                    num2 = 100L;
                }
                this.m_NormalBackupProgress = num2;
            }
            else if (stats.Phase == RemoteBkupPhase.Verify)
            {
                RemoteBkupTaskStats estimatedStats2 = this.m_EstimatedStats;
                if (estimatedStats2.AllIncludedFileCount <= 0L)
                {
                    num2 = 100L;
                }
                else
                {
                    num2 = stats.FileCount * 100L / estimatedStats2.AllIncludedFileCount;
                    if (num2 > 100L)
                    {
                        num2 = 100L;
                    }
                }
                this.m_VerifyProgress = num2;
            }
            else
            {
                return;
            }
            this.updateProgress(num2);
        }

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
                string text = "RemoteBkupTask wait for GetFileDataResp failed: " + rxResult.ToString();
                if (msgResponse != null)
                {
                    text = text + ":" + msgResponse.Result.ToString();
                }
                throw new ZalmeliaException(text, ZalmeliaException.Type.FatalError, this.m_LastException);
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
                string text = "RemoteBkupTask wait for VersionCountResp failed: " + rxResult.ToString();
                if (msgResponse != null)
                {
                    text = text + ":" + msgResponse.Result.ToString();
                }
                throw new ZalmeliaException(text, ZalmeliaException.Type.FatalError, this.m_LastException);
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

        [return: MarshalAs(UnmanagedType.U1)]
        private bool sendGetDataMsg(FileRecord fileRecord, uint firstVersionOfThisFile)
        {
            TaskMessages.GetDataMsg getDataMsg = new TaskMessages.GetDataMsg(fileRecord.CloneEncrypted(this.m_SecretData), firstVersionOfThisFile);
            byte[] array = StringUtils.BinSerialize(getDataMsg);
            PeerMsg peerMsg = new PeerMsg(PeerMsg.Msg.GetFileData, 1, array.Length);
            peerMsg.DataSize = array.Length;
            peerMsg.Result = PeerMsg.MsgResult.Success;
            Array.Copy(array, peerMsg.Buffer, array.Length);
            ICommCtrlMsg.TxResult txResult = this.m_Proxy.SendCtrlMsg(this.m_ChannelId, peerMsg, true, this.m_PeerTimeout);
            if (txResult != ICommCtrlMsg.TxResult.OK)
            {
                throw new ZalmeliaException("RemoteBkupTask: Failed to send GetFileData: " + txResult.ToString(), ZalmeliaException.Type.FatalError, this.m_LastException);
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool sendVersionCountMsg(uint numVersions, uint firstVersion, [MarshalAs(UnmanagedType.U1)] bool overwrite)
        {
            TaskMessages.VersionCountMsg versionCountMsg = new TaskMessages.VersionCountMsg(numVersions, firstVersion, overwrite);
            byte[] array = StringUtils.BinSerialize(versionCountMsg);
            PeerMsg peerMsg = new PeerMsg(PeerMsg.Msg.VersionCount, 1, array.Length);
            peerMsg.DataSize = array.Length;
            peerMsg.Result = PeerMsg.MsgResult.Success;
            Array.Copy(array, peerMsg.Buffer, array.Length);
            ICommCtrlMsg.TxResult txResult = this.m_Proxy.SendCtrlMsg(this.m_ChannelId, peerMsg, true, this.m_PeerTimeout);
            if (txResult != ICommCtrlMsg.TxResult.OK)
            {
                throw new ZalmeliaException("RemoteBkupTask: Failed to send GetFileData: " + txResult.ToString(), ZalmeliaException.Type.FatalError, this.m_LastException);
            }
            return true;
        }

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

        [return: MarshalAs(UnmanagedType.U1)]
        private bool processInterruptedFileSend()
        {
            bool result;
            try
            {
                bool flag = true;
                FileRecord fileRecord = null;
                this.m_FileInProgress = RegistryKeys.GetFileCurrentlyBeingBackedUpRemotely(this.m_BkupIndex, this.m_CurrentBuddy);
                if (this.m_FileInProgress != null)
                {
                    string folderNameAndFilename = this.m_FileInProgress.Folder + this.m_FileInProgress.Filename;
                    fileRecord = null;
                    FileRecord fileRecord2 = null;
                    if (this.m_BkupIndex.GetFileData(folderNameAndFilename, 0L, out fileRecord2))
                    {
                        if (fileRecord2.Version != this.m_FileInProgress.Version)
                        {
                            this.m_BkupIndex.GetFileDataVersion(folderNameAndFilename, this.m_FileInProgress.Version, out fileRecord);
                        }
                        else
                        {
                            fileRecord = fileRecord2;
                        }
                        if (fileRecord != null)
                        {
                            if (this.m_LcfGroup.IsFileIncluded(folderNameAndFilename))
                            {
                                this.signalPhase(RemoteBkupPhase.NormalBackup, RemoteBkupSubphase.ResumingInterruptedFile);
                                flag = this.backupFileIfRequired(fileRecord2, 1);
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
                result = flag;
            }
            catch (Exception lastException)
            {
                this.m_LastException = lastException;
                result = false;
            }
            return result;
        }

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
            ICommTx.SendFileResult sendFileResult2 = this.m_Proxy.SendStream(this.m_ChannelId, memoryStream, null, out ICommTx.SendFileResult sendFileResult);
            if (sendFileResult2 != ICommTx.SendFileResult.Success)
            {
                int count = registryRecords.Count;
                throw new ZalmeliaException(string.Concat(new string[]
                {
                    "Unable to send registry records: ",
                    count.ToString(),
                    ":",
                    sendFileResult2.ToString(),
                    ":",
                    sendFileResult.ToString()
                }));
            }
            this.setLastRegistrySendTime();
            return true;
        }

        private RemoteBkupTaskStats calcFileStats(List<FileRecord> fileRecords, [MarshalAs(UnmanagedType.U1)] bool signalFileBkupDelegate, int maxVersions)
        {
            uint num;
            RemoteBkupTask.GetFirstVersionOfFile(fileRecords, out num);
            bool flag = false;
            RemoteBkupTaskStats remoteBkupTaskStats = new RemoteBkupTaskStats();
            foreach (FileRecord current in fileRecords)
            {
                if (current.Version >= num)
                {
                    if (!current.IsInBuddyList((uint)this.m_CurrentBuddy))
                    {
                        if (signalFileBkupDelegate)
                        {
                            this.signalFileBkup(FileProgress.Success, current.PathAndFilename, BackupIndex.GetBackupFilename(this.m_BkupIndex.BackupPath, current), null, current.BackupFileSize);
                            this.m_LcfGroup.UpdateLcfSizesIfFileIncluded(current.PathAndFilename, current.BackupFileSize, true, true);
                        }
                        flag = true;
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
            if (flag)
            {
                remoteBkupTaskStats.FileCount += 1L;
            }
            return remoteBkupTaskStats;
        }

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

        [return: MarshalAs(UnmanagedType.U1)]
        private bool executePhaseVerify()
        {
            bool result;
            if (!this.m_RunVerifyPhase && !this.m_CheckInProgress)
            {
                result = true;
                return result;
            }
            byte result2;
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
                    result2 = 0;
                }
                else
                {
                    result2 = 1;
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
            return result2 != 0;
        }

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
                bool flag = this.m_BkupIndex.AddRegistryRecord(registryRecord);
                result = flag;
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

        [return: MarshalAs(UnmanagedType.U1)]
        private bool removeStatsFromRegistry(uint registryKey)
        {
            this.m_BkupIndex.RemoveRegistryRecords(registryKey, (uint)this.m_CurrentBuddy, 0u);
            return true;
        }

        private void calculateProgressWeightings()
        {
            int num;
            if (!this.m_RunVerifyPhase && !this.m_CheckInProgress)
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            bool flag = (byte)num != 0;
            if (this.m_CalculateBackupSizeOnly)
            {
                this.m_SizingProgressTotal = 100L;
                this.m_NormalBackupProgressTotal = 0L;
                this.m_VerifyProgressTotal = 0L;
                return;
            }
            if (flag)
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

using System;
using System.Collections.Generic;
using LocalCtrl;
using ZalvoRix;
using ElvaTor;
using IComm;

namespace BackupTasks
{
    public partial class RemoteBkupTask
    {
        /// <summary>
        /// The user's side of a remote backup: sends the versions the partner lacks of the files
        /// in the LCF group from the local index, over the channel of the given session.
        /// </summary>
        public RemoteBkupTask(bool calculateBackupSizeOnly, bool separateThread, bool isBackgroundTask,
            string lcfGroupFilename, string compressionExclusionList, string bkupIndexFilename, string bkupFilesPath,
            ZalmeliaSecrets secretData, FileBkupDelegate fileBkupDelegate, FolderBkupDelegate folderBkupDelegate,
            ProgressDelegate progressDelegate, string diffPathAndExeFilename, ICommTxRxProxy proxy, int channelId,
            int buddyId, ushort sessionId, bool runVerifyPhase, bool runSizingPhase, RemoteBkupTaskStats estimatedStats,
            PhaseDelegate phaseDelegate, bool reportSinglePercentageOnly)
            : base(separateThread, isBackgroundTask, "RemoteBkupTask")
        {
            m_LcfGroupFilename = lcfGroupFilename;
            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;
            LcfGroup lcfGroup = new LcfGroup(lcfGroupFilename);
            LcfGroup exclusions = compressionExclusionList != null ? new LcfGroup(compressionExclusionList) : null;
            initialise(calculateBackupSizeOnly, lcfGroup, exclusions, null, secretData, fileBkupDelegate, folderBkupDelegate,
                progressDelegate, diffPathAndExeFilename, proxy, channelId, buddyId, sessionId, runVerifyPhase,
                runSizingPhase, estimatedStats, phaseDelegate, reportSinglePercentageOnly);
        }

        /// <summary>
        /// Sizing (when asked), then the registry, an interrupted file, the normal pass and the
        /// verify pass; the conversation ends with EndTask.
        /// </summary>
        public override void EntryPoint()
        {
            bool indexOpened = false;
            TaskStarted = true;
            DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
            try
            {
                if (m_Proxy != null)
                    m_Proxy.SetLocalChannelState(m_ChannelId, true);
                if (m_BkupIndex == null)
                {
                    m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, m_SecretData);
                    indexOpened = true;
                }
                m_FileEncryptCompress = new FileEncryptCompress(m_SecretData);
                m_DiffCtrl = new DiffCtrl(m_BkupIndex, m_Redirector, null, m_DiffObject, m_FileEncryptCompress, null);
                if (m_EstimatedStats == null)
                    m_EstimatedStats = new RemoteBkupTaskStats();

                getCheckInProgressFlag();
                getLastCompletedBackupTime();
                getLastRegistrySendTime();
                calculateProgressWeightings();
                m_TotalFilesInIndex = 0;
                foreach (FolderRecord folder in m_BkupIndex.GetFoldersInFolder(".", null))
                    m_TotalFilesInIndex += folder.FileCount;

                bool ok = true;
                if (m_RunSizingPhase || m_CalculateBackupSizeOnly)
                {
                    ok = executePhaseSizing();
                    if (ok)
                        saveStatsInRegistry(RegistryKeys.RBEstimatedStats, m_EstimatedStats);
                }
                if (ok && !m_CalculateBackupSizeOnly && !AbortRequested)
                {
                    sendRegistry();
                    m_Stats.Phase = RemoteBkupPhase.NormalBackup;
                    ok = processInterruptedFileSend() && executePhaseNormalBackup() && !AbortRequested && executePhaseVerify();
                    if (ok && !AbortRequested)
                        setLastSuccessfulRemoteBackupTime();
                }
            }
            catch (Exception e)
            {
                m_LastException = e;
            }
            finally
            {
                finishTask(indexOpened);
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private bool executePhaseNormalBackup()
        {
            m_Stats.Clear();
            m_Stats.Phase = RemoteBkupPhase.NormalBackup;
            signalPhase(RemoteBkupPhase.NormalBackup, RemoteBkupSubphase.None);
            if (!m_ReportSinglePercentageOnly)
                m_LastReportedProgress = -1L;
            updateProgress(0L);
            m_MinVersionOnThisPass = 0u;
            m_MaxVersionOnThisPass = 65535u;
            bool result = backupRootFolders();
            updateProgress(100L);
            return result;
        }

        /// <summary>
        /// Walks every top folder of the index (the drive roots it stores).
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private bool backupRootFolders()
        {
            foreach (FolderRecord folder in m_BkupIndex.GetFoldersInFolder(".", null))
            {
                if (!backupFiles(folder))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A file the LCF group includes is sized in the sizing pass, sent in the normal pass when
        /// its last version has not gone to this partner, and checked with the partner in the
        /// verify pass. False when the task must stop.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private bool backupFileIfRequired(FileRecord fileRecord, int maxVersions)
        {
            m_Stats.FilesChecked++;
            if (!m_LcfGroup.IsFileIncluded(fileRecord.SrcFilePath + fileRecord.SrcFilename))
                return true;
            if (m_Stats.Phase == RemoteBkupPhase.Sizing)
                return backupFileVersionsSizeOnly(fileRecord);
            if (m_Stats.Phase == RemoteBkupPhase.NormalBackup && fileRecord.IsInBuddyList((uint)m_CurrentBuddy))
                return true;
            if (!checkPeerConnectionState())
                return false;
            return backupFileVersions(fileRecord, maxVersions);
        }

        private void finishTask(bool indexOpened)
        {
            PeerMsg rxMsg;
            try
            {
                // A stop the task asked of itself is told to the partner.
                if (InternalAbortRequested && !LocalAbortRequested && !RemoteAbortRequested)
                    Stop(true);
                if (m_Proxy != null)
                {
                    m_Proxy.SetLocalChannelState(m_ChannelId, false);
                    m_Proxy.PeerRxDelegate -= new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);
                    m_Proxy.Peer.PeerConnectionStatusDelegate -= new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);
                    if (!AbortRequested && m_Proxy.PeerConnectionStatus == ICommPeer.PeerConnectionStatus.Connected &&
                        !ZalmeliaException.ContainsCommsException(m_LastException))
                    {
                        PeerMsg endMsg = new PeerMsg(PeerMsg.Msg.EndTaskMsg, 1, 0);
                        if (m_Proxy.SendCtrlMsg(m_ChannelId, endMsg, true, m_PeerTimeout) != ICommCtrlMsg.TxResult.Success)
                            throw new ZalmeliaException("RemoteBkupTask - Failed send EndTask", ZalmeliaException.Type.Comms, m_LastException);
                        ICommCtrlMsg.RxResult rx = m_Proxy.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.TaskEndRespMsg }, 10000, out rxMsg, true);
                        if (rx != ICommCtrlMsg.RxResult.Success || rxMsg == null || rxMsg.Result != PeerMsg.MsgResult.Success)
                            throw new ZalmeliaException("RemoteBkupTask wait for EndTaskResp failed: " + rx.ToString(), ZalmeliaException.Type.Comms, m_LastException);
                    }
                }
            }
            catch (Exception e)
            {
                m_LastException = e;
            }
            finally
            {
                if (m_Proxy != null)
                    m_Proxy.EndSession(m_ChannelId);
                if (indexOpened && m_BkupIndex != null)
                {
                    BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                    m_BkupIndex = null;
                }
                m_Stats.Phase = RemoteBkupPhase.Done;
                TaskCompleted = true;
                DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
            }
        }
    }
}

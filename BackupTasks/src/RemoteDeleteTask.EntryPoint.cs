using System;
using LocalCtrl;
using ZalvoRix;
using ElvaTor;
using IComm;

namespace BackupTasks
{
    public partial class RemoteDeleteTask
    {
        /// <summary>
        /// The user's side of a remote purge: the purge LCF and parameters pick the versions of
        /// the index named here that the partner removes, sent on the channel of the given session.
        /// </summary>
        public RemoteDeleteTask(bool separateThread, bool isBackgroundTask, bool isLocalIndex,
            String bkupIndexFilename, String bkupFilesPath, String localBkupIndexFilename, String localBkupFilesPath,
            String lcfFilename, bool calcSizeOnly, PurgeParams purgeParams, ZalmeliaSecrets secretData,
            FileDeleteDelegate fileDeleteDelegate, FolderProgressDelegate folderProgressDelegate,
            ProgressDelegate progressDelegate, ICommTxRxProxy proxy, int channelId, int buddyId,
            int minRecordsPerTransmission, ushort sessionId)
            : base(separateThread, isBackgroundTask, "RemoteDeleteTask")
        {
            initialise(separateThread, isBackgroundTask, isLocalIndex, bkupIndexFilename, bkupFilesPath,
                localBkupIndexFilename, localBkupFilesPath, lcfFilename, calcSizeOnly, purgeParams, secretData,
                fileDeleteDelegate, folderProgressDelegate, progressDelegate, proxy, channelId, buddyId,
                minRecordsPerTransmission, sessionId);
        }

        /// <summary>
        /// DeleteStart and its answer, then the batches of versions to remove: the versions the
        /// purge LCF names when it names versions, else those its rules pick from the whole
        /// index; the conversation ends with DeleteTaskEnd.
        /// </summary>
        public override void EntryPoint()
        {
            PeerMsg msg = null;
            TaskStarted = true;
            DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
            try
            {
                m_Proxy.SetLocalChannelState(m_ChannelId, true);
                m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, m_SecretData);
                m_UnloadBkupIndexWhenComplete = true;
                if (!m_IsLocalIndex && m_LocalBkupIndexFilename != null)
                    m_LocalBkupIndex = BackupIndex.OpenBackupIndexObject(m_LocalBkupIndexFilename, m_LocalBkupFilesPath, false, m_SecretData);

                if (!m_CalculateSizeOnly)
                {
                    int numFileRecords = 0;
                    foreach (FolderRecord folder in m_BkupIndex.GetFoldersInFolder(".", null))
                        numFileRecords += (int)folder.FileCount;
                    if (!sendDeleteStartMsg(PeerMsg.MsgResult.Success, m_PeerTimeout, numFileRecords))
                        throw new ZalmeliaException("RemoteDeleteTask send DeleteStart failed", ZalmeliaException.Type.Comms, m_LastException);
                    ICommCtrlMsg.RxResult rx = m_Proxy.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.DeleteTaskResp }, m_PeerTimeout, out msg, true);
                    if (rx != ICommCtrlMsg.RxResult.Success || msg == null)
                        throw new ZalmeliaException("RemoteDeleteTask wait for DeleteTaskResp failed: " + rx.ToString(), ZalmeliaException.Type.Comms, m_LastException);
                    if (msg.Result != PeerMsg.MsgResult.Success)
                        throw new ZalmeliaException("RemoteDeleteTask wait for DeleteTaskResp failed: Msg Result: " + msg.Result.ToString(), m_LastException);
                }

                if (m_LcfGroup.IncludedVersionedFileListCount() > 0)
                    deleteFilesUsingLCFGroup(m_LcfGroup);
                else
                    deleteFilesUsingBackupIndex();
            }
            catch (Exception e)
            {
                m_LastException = e;
            }
            finally
            {
                try
                {
                    m_Proxy.SetLocalChannelState(m_ChannelId, false);
                    m_Proxy.PeerRxDelegate -= new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);
                    m_Proxy.Peer.PeerConnectionStatusDelegate -= new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);
                    if (!m_CalculateSizeOnly && !AbortRequested &&
                        m_Proxy.PeerConnectionStatus == ICommPeer.PeerConnectionStatus.Connected &&
                        !ZalmeliaException.ContainsCommsException(m_LastException))
                    {
                        if (!peerSendMsg(new PeerMsg(PeerMsg.Msg.DeleteTaskEnd, 1, 0), m_PeerTimeout))
                            throw new ZalmeliaException("RemoteDeleteTask - Failed send DeleteTaskEnd", ZalmeliaException.Type.Comms, m_LastException);
                        ICommCtrlMsg.RxResult rx = m_Proxy.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.DeleteTaskEndResp }, 10000, out msg, true);
                        if (rx != ICommCtrlMsg.RxResult.Success || msg == null || msg.Result != PeerMsg.MsgResult.Success)
                            throw new ZalmeliaException("RemoteDeleteTask wait for DeleteTaskEndResp failed: " + rx.ToString(), ZalmeliaException.Type.Comms, m_LastException);
                    }
                }
                catch (Exception e)
                {
                    m_LastException = e;
                }
                finally
                {
                    m_Proxy.EndSession(m_ChannelId);
                    if (m_LocalBkupIndex != null)
                    {
                        BackupIndex.ReleaseBackupIndexObject(m_LocalBkupIndex);
                        m_LocalBkupIndex = null;
                    }
                    if (m_UnloadBkupIndexWhenComplete && m_BkupIndex != null)
                    {
                        BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                        m_BkupIndex = null;
                    }
                    TaskCompleted = true;
                    DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
                }
            }
        }
    }
}

using System;
using ZalvoRix;
using ElvaTor;
using IComm;

namespace BackupTasks
{
    public partial class SendIndexTask
    {
        /// <summary>
        /// The partner's side of getting an index back: the records and registry of the index named
        /// here go to the user's GetBkupIndexTask on the channel of the given session.
        /// </summary>
        public SendIndexTask(Boolean separateThread, Boolean isBackgroundTask, String bkupIndexFilename, String bkupFilesPath,
            ZalmeliaSecrets secretData, FileBkupDelegate fileBkupDelegate, FolderBkupDelegate folderBkupDelegate,
            ProgressDelegate progressDelegate, ICommTxRxProxy proxy, Int32 channelId, Int32 buddyId,
            Int32 minRecordsPerTransmission, UInt16 sessionId)
            : base(separateThread, isBackgroundTask, "SendIndexTask")
        {
            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;
            m_UnloadBkupIndexWhenComplete = true;
            m_RunningInService = false;
            initialise(null, fileBkupDelegate, folderBkupDelegate, progressDelegate, proxy, channelId, minRecordsPerTransmission, sessionId);
        }

        /// <summary>
        /// Waits for the user's request, answers it with the number of records, sends the registry
        /// and then the records folder by folder; the conversation ends with EndTaskReq.
        /// </summary>
        public override void EntryPoint()
        {
            PeerMsg msg = null;
            ushort remoteSessionId;
            TaskStarted = true;
            DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
            try
            {
                m_Proxy.SetLocalChannelState(m_ChannelId, true);
                if (m_BkupIndex == null)
                    m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, m_SecretData);

                ICommCtrlMsg.RxResult rx;
                do
                {
                    rx = m_Proxy.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.GetIndexResp }, m_PeerTimeout, out msg, true);
                }
                while (rx == ICommCtrlMsg.RxResult.Timeout && !AbortRequested &&
                       m_Proxy.GetRemoteChannelState(m_ChannelId, out remoteSessionId) && remoteSessionId == m_SessionId);
                if (rx != ICommCtrlMsg.RxResult.Success || msg == null || msg.Result != PeerMsg.MsgResult.Success)
                    throw new ZalmeliaException("SendIndexTask wait for the index request failed: " + rx.ToString(), ZalmeliaException.Type.Comms, m_LastException);

                m_NumFileRecords = 0;
                foreach (FolderRecord folder in m_BkupIndex.GetFoldersInFolder(".", null))
                    m_NumFileRecords += (Int32)folder.FileCount;
                if (sendGetIndexRespMsg(PeerMsg.MsgResult.Success, m_PeerTimeout, m_NumFileRecords) != ICommCtrlMsg.TxResult.Success)
                    throw new ZalmeliaException("SendIndexTask send GetIndexResp failed", ZalmeliaException.Type.Comms, m_LastException);

                sendRegistry();
                foreach (FolderRecord folder in m_BkupIndex.GetFoldersInFolder(".", null))
                {
                    if (!sendFileRecords(folder))
                        throw new ZalmeliaException("SendIndexTask - Failed sending records to peer", m_LastException);
                }
                ICommTx.SendFileResult lastSendRes;
                ICommTx.SendFileResult sendRes = sendRecordsToPeer(null, out lastSendRes);
                if (sendRes != ICommTx.SendFileResult.Success)
                    throw new ZalmeliaException("Failed to send final records " + sendRes.ToString() + ":" + lastSendRes.ToString(), ZalmeliaException.Type.Comms, m_LastException);
                upDateProgress();

                if (peerSendMsg(new PeerMsg(PeerMsg.Msg.EndTaskReq, 1, 0), m_PeerTimeout) != ICommCtrlMsg.TxResult.Success)
                    throw new ZalmeliaException("SendIndexTask - Failed send EndTaskReq", ZalmeliaException.Type.Comms, m_LastException);
                rx = m_Proxy.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.EndTaskResp }, 10000, out msg, true);
                if (rx != ICommCtrlMsg.RxResult.Success || msg == null || msg.Result != PeerMsg.MsgResult.Success)
                    throw new ZalmeliaException("SendIndexTask wait for EndTaskResp failed: " + rx.ToString(), ZalmeliaException.Type.Comms, m_LastException);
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
                    m_Proxy.PeerRxDelegate -= onCtrlMsg;
                    m_Proxy.Peer.PeerConnectionStatusDelegate -= onPeerConnectionStatusChanaged;
                    m_Proxy.EndSession(m_ChannelId);
                    if (m_UnloadBkupIndexWhenComplete && m_BkupIndex != null)
                    {
                        BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                        m_BkupIndex = null;
                    }
                }
                catch (Exception e)
                {
                    DiagHelper.LogException(DiagSeverity.Warning, "SendIndexTask end", e);
                }
                TaskCompleted = true;
                DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
            }
        }
    }
}

namespace BackupTasks
{
    using System;
    using ElvaTor;
    using IComm;
    using ZalvoRix;

    public partial class GetBkupIndexTask
    {
        /// <summary>
        /// The user's side of getting an index back from the partner: the records and registry the
        /// partner's SendIndexTask sends on the channel of the given session go into the index named here.
        /// </summary>
        public GetBkupIndexTask(bool separateThread, bool isBackgroundTask, string bkupIndexFilename, string bkupFilesPath,
                                ZalmeliaSecrets secretData, FileBkupDelegate fileBkupDelegate, ProgressDelegate progressDelegate,
                                ICommTxRxProxy proxy, int channelId, int buddyId, ushort sessionId)
            : base(separateThread, isBackgroundTask, "GetBkupIndexTask")
        {
            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;
            m_UnloadBkupIndexWhenComplete = true;
            initialise(null, secretData, fileBkupDelegate, progressDelegate, proxy, channelId, sessionId);
        }

        /// <summary>
        /// Asks for the index, learns the number of records from the answer, receives the registry
        /// and then the batches of records until the partner ends the task.
        /// </summary>
        public override void EntryPoint()
        {
            PeerMsg msg = null;
            TaskStarted = true;
            DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
            try
            {
                m_Proxy.SetLocalChannelState(m_ChannelId, true);
                if (m_BkupIndex == null)
                    m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, true, m_SecretData);
                if (!isDiskSpaceAvailable())
                    throw new ZalmeliaException("No disk space for the index");

                if (sendGetIndexMsg(PeerMsg.MsgResult.Success, m_PeerTimeout) != ICommCtrlMsg.TxResult.Success)
                    throw new ZalmeliaException("GetBkupIndexTask send GetIndex failed", ZalmeliaException.Type.NetComms, m_LastException);
                ICommCtrlMsg.RxResult rx = m_Proxy.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.GetIndexResp }, (int)m_PeerTimeout, out msg, true);
                if (rx != ICommCtrlMsg.RxResult.Success || msg == null)
                    throw new ZalmeliaException("GetBkupIndexTask wait for GetIndexResp failed: " + rx.ToString(), ZalmeliaException.Type.NetComms, m_LastException);
                if (msg.Result != PeerMsg.MsgResult.Success)
                    throw new ZalmeliaException("GetBkupIndexTask wait for GetIndexResp failed: Msg Result: " + msg.Result.ToString(), m_LastException);
                m_NumFileRecordsExpected = (int)msg.Param1;

                getRegistry();
                while (!AbortRequested && !m_NormalCompletion)
                {
                    ICommRx.GetFileResult lastResult;
                    ICommRx.GetFileResult result = m_Proxy.GetFile(m_ChannelId, m_PeerTimeout, out lastResult);
                    if (result != ICommRx.GetFileResult.Success && !m_NormalCompletion)
                        throw new ZalmeliaException("GetBkupIndexTask failed: " + result.ToString() + ":" + lastResult.ToString(), ZalmeliaException.Type.NetComms, m_LastException);
                }
                if (m_NormalCompletion)
                    signalProgress(100);
            }
            catch (Exception e)
            {
                if (!m_NormalCompletion)
                    m_LastException = e;
            }
            finally
            {
                try
                {
                    // Polled: under Mono 6.8 a Thread.Join racing the end of the end-task thread crashes the runtime.
                    if (m_EndTaskThread != null)
                        for (int i = 0; i < 1000 && m_EndTaskThread.IsAlive; i++) System.Threading.Thread.Sleep(10);
                    m_Proxy.SetLocalChannelState(m_ChannelId, false);
                    m_Proxy.FileStartCallback -= new ICommRx.FileStartDelegate(FileStartCallback);
                    m_Proxy.FileEndCallback -= new ICommRx.FileEndDelegate(FileEndCallback);
                    m_Proxy.PeerRxDelegate -= new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);
                    m_Proxy.Peer.PeerConnectionStatusDelegate -= new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);
                    m_Proxy.EndSession(m_ChannelId);
                    dh();
                    if (m_UnloadBkupIndexWhenComplete && m_BkupIndex != null)
                    {
                        BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                        m_BkupIndex = null;
                    }
                }
                catch (Exception e)
                {
                    DiagHelper.LogException(DiagSeverity.Warning, "GetBkupIndexTask end", e);
                }
                TaskCompleted = true;
                DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
            }
        }

        /// <summary>
        /// Runs when the partner ends the task: answers the end message, then ends the receive
        /// loop without telling the partner.
        /// </summary>
        private void endTask()
        {
            try
            {
                sendTaskEndRespMsg(PeerMsg.MsgResult.Success, m_PeerTxTimeout);
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "GetBkupIndexTask endTask", e);
            }
            finally
            {
                Stop(false);
            }
        }
    }
}

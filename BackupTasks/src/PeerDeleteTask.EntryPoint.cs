using System;
using IComm;
using ElvaTor;
using ZalvoRix;

namespace BackupTasks
{
    public partial class PeerDeleteTask
    {
        /// <summary>
        /// The partner's side of a remote purge: the index named here has the versions the user's
        /// RemoteDeleteTask sends on the channel of the given session removed with their files.
        /// </summary>
        public PeerDeleteTask(bool separateThread, bool isBackgroundTask, string bkupIndexFilename, string bkupFilesPath,
            ZalmeliaSecrets secretData, FileBkupDelegate fileBkupDelegate, ProgressDelegate progressDelegate,
            ICommTxRxProxy proxy, int channelId, int buddyId, int waitForRequestTimeInMilliseconds, ushort sessionId)
            : base(separateThread, isBackgroundTask, "PeerDeleteTask")
        {
            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;
            m_UnloadBkupIndexWhenComplete = true;
            initialise(null, fileBkupDelegate, progressDelegate, proxy, channelId, waitForRequestTimeInMilliseconds, sessionId);
            m_PeerTxTimeout = (int)m_Proxy.PeerTimeout;
        }

        /// <summary>
        /// Answers DeleteStart with DeleteTaskResp, then receives the batches of records to remove
        /// until the end of the task is asked for.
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
                    m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, ZalmeliaSecrets.Default());

                ICommCtrlMsg.RxResult rx;
                do
                {
                    rx = m_Proxy.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.DeleteStart }, m_WaitForRequestTimeInMilliseconds, out msg, true);
                }
                while (rx == ICommCtrlMsg.RxResult.Timeout && !AbortRequested &&
                       m_Proxy.GetRemoteChannelState(m_ChannelId, out remoteSessionId) && remoteSessionId == m_SessionId);
                if (rx != ICommCtrlMsg.RxResult.Success || msg == null || msg.Result != PeerMsg.MsgResult.Success)
                    throw new ZalmeliaException("PeerDeleteTask wait for DeleteStart failed: " + rx.ToString(), m_LastException);
                m_NumFileRecordsExpected = (int)msg.Param1;
                if (!sendDeleteTaskRespMsg(PeerMsg.MsgResult.Success, m_PeerTxTimeout))
                    throw new ZalmeliaException("PeerDeleteTask send DeleteTaskResp failed", m_LastException);

                while (!AbortRequested && !m_NormalCompletion)
                {
                    ICommRx.GetFileResult lastResult;
                    ICommRx.GetFileResult result = m_Proxy.GetFile(m_ChannelId, m_WaitForRequestTimeInMilliseconds, out lastResult);
                    if (result == ICommRx.GetFileResult.Success)
                        continue;
                    if (result == ICommRx.GetFileResult.FileStartWaitFailed &&
                        m_Proxy.GetRemoteChannelState(m_ChannelId, out remoteSessionId) && remoteSessionId == m_SessionId)
                        continue;
                    if (!m_NormalCompletion)
                        throw new ZalmeliaException("PeerDeleteTask failed: " + result.ToString() + ":" + lastResult.ToString(), m_LastException);
                }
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
                    if (m_UnloadBkupIndexWhenComplete && m_BkupIndex != null)
                    {
                        BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                        m_BkupIndex = null;
                    }
                }
                catch (Exception e)
                {
                    DiagHelper.LogException(DiagSeverity.Warning, "PeerDeleteTask end", e);
                }
                TaskCompleted = true;
                DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
            }
        }

        /// <summary>
        /// Runs when the user ends the task: answers the end message, then ends the receive loop
        /// without telling the user.
        /// </summary>
        void endTask()
        {
            try
            {
                sendTaskEndRespMsg(PeerMsg.MsgResult.Success, m_PeerTxTimeout);
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "PeerDeleteTask endTask", e);
            }
            finally
            {
                Stop(false);
            }
        }
    }
}

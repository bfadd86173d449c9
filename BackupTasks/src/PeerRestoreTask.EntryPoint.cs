using System;
using System.IO;
using IComm;
using ElvaTor;
using ZalvoRix;

namespace BackupTasks
{
    public partial class PeerRestoreTask
    {
        /// <summary>
        /// The partner's side of a remote restore: serves the backup files of the index named
        /// here that the user's RestoreTask asks for on the channel of the given session.
        /// </summary>
        public PeerRestoreTask(bool separateThread, bool isBackgroundTask, string bkupIndexFilename, string bkupFilesPath,
            ZalmeliaSecrets secretData, FileBkupDelegate fileBkupDelegate, ProgressDelegate progressDelegate,
            ICommTxRxProxy proxy, int channelId, int buddyId, long peerTimeout, UInt16 sessionId)
            : base(separateThread, isBackgroundTask, "PeerRestoreTask")
        {
            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;
            initialise(null, fileBkupDelegate, progressDelegate, proxy, channelId, peerTimeout, sessionId);
        }

        /// <summary>
        /// Answers each GetFileReq with GetFileResp (Ok or NotFound) and, when found, sends the
        /// backup file with its stored record, until the end of the task is asked for.
        /// </summary>
        public override void EntryPoint()
        {
            TaskStarted = true;
            DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
            try
            {
                m_Proxy.SetLocalChannelState(m_ChannelId, true);
                if (m_BkupIndex == null)
                    m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, ZalmeliaSecrets.Default());

                while (!AbortRequested && !m_NormalCompletion)
                {
                    PeerMsg msg;
                    ushort remoteSessionId;
                    ICommCtrlMsg.RxResult rx = m_Proxy.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.GetFileReq }, m_WaitForRequestTimeInMilliseconds, out msg, true);
                    if (rx == ICommCtrlMsg.RxResult.Timeout && m_Proxy.GetRemoteChannelState(m_ChannelId, out remoteSessionId) && remoteSessionId == m_SessionId)
                        continue;
                    if (rx != ICommCtrlMsg.RxResult.Success || msg == null)
                        throw new ZalmeliaException("PeerRestoreTask wait for GetFileReq failed: " + rx.ToString(), m_LastException);

                    TaskMessages.RestoreFileDataReq req;
                    using (MemoryStream stream = new MemoryStream(msg.Buffer, 0, msg.DataSize))
                        req = (TaskMessages.RestoreFileDataReq)StringUtils.BinDeserialize(stream);
                    FileRecord wanted = req.FileRecordData;
                    FileRecord fileRecord = null;
                    string bkupFilename = null;
                    if (wanted != null && m_BkupIndex.GetFileDataVersion(wanted.SrcFilePath + wanted.SrcFilename, wanted.Version, out fileRecord) &&
                        fileRecord != null && !fileRecord.IsUnavailable)
                    {
                        bkupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
                    }
                    if (bkupFilename == null || !File.Exists(bkupFilename))
                    {
                        if (!sendGetFileRespMsg(null, PeerMsg.MsgResult.NotFound))
                            throw new ZalmeliaException("PeerRestoreTask: Failed to send GetFileResp", m_LastException);
                        continue;
                    }
                    if (!sendGetFileRespMsg(null, PeerMsg.MsgResult.Ok))
                        throw new ZalmeliaException("PeerRestoreTask: Failed to send GetFileResp", m_LastException);
                    if (!sendFile(bkupFilename, fileRecord.Serialize()))
                        throw new ZalmeliaException("PeerRestoreTask: Failed to send " + bkupFilename, m_LastException);
                    m_FilesSent++;
                    m_Progress += fileRecord.BackupFileSize;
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
                    signalProgress(100);
                    m_Proxy.SetLocalChannelState(m_ChannelId, false);
                    m_Proxy.PeerRxDelegate -= new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);
                    m_Proxy.Peer.PeerConnectionStatusDelegate -= new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);
                    m_Proxy.EndSession(m_ChannelId);
                    if (m_BkupIndexFilename != null && m_BkupIndex != null)
                    {
                        BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                        m_BkupIndex = null;
                    }
                }
                catch (Exception e)
                {
                    DiagHelper.LogException(DiagSeverity.Warning, "PeerRestoreTask end", e);
                }
                TaskCompleted = true;
                DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
            }
        }

        /// <summary>
        /// Runs when the user ends the session: answers the end message, then ends the wait for
        /// the next request without telling the user.
        /// </summary>
        void endTask()
        {
            try
            {
                sendTaskEndRespMsg(PeerMsg.MsgResult.Success, m_PeerTimeout);
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "PeerRestoreTask endTask", e);
            }
            finally
            {
                Stop(false);
            }
        }
    }
}

using System;
using IComm;
using ElvaTor;

namespace BackupTasks
{
    public partial class PeerCheckDeletedTask
    {
        /// <summary>
        /// The partner's side of a remote check for deleted files: the index named here takes the
        /// deleted states the user's RemoteCheckDeletedTask sends on the channel of the given session.
        /// </summary>
        public PeerCheckDeletedTask(bool separateThread, bool isBackgroundTask, string bkupIndexFilename, string bkupFilesPath,
            ZalmeliaSecrets secretData, FileBkupDelegate fileBkupDelegate, ProgressDelegate progressDelegate,
            ICommTxRxProxy proxy, int channelId, int buddyId, int waitForRequestTimeInMilliseconds, UInt16 sessionId)
            : base(separateThread, isBackgroundTask, "PeerCheckDeletedTask")
        {
            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;
            m_UnloadBkupIndexWhenComplete = true;
            initialise(null, fileBkupDelegate, progressDelegate, proxy, channelId, waitForRequestTimeInMilliseconds, sessionId);
            m_PeerTxTimeout = (Int32)m_Proxy.PeerTimeout;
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
                DiagHelper.LogException(DiagSeverity.Warning, "PeerCheckDeletedTask endTask", e);
            }
            finally
            {
                Stop(false);
            }
        }

        /// <summary>
        /// After a normal end, clears the stop that ended the receive loop from the task and its channel.
        /// </summary>
        void Reset()
        {
            // Polled: under Mono 6.8 a Thread.Join racing the end of the end-task thread crashes the runtime.
            if (m_EndTaskThread != null)
                for (int i = 0; i < 1000 && m_EndTaskThread.IsAlive; i++) System.Threading.Thread.Sleep(10);
            LocalAbortRequested = false;
            RemoteAbortRequested = false;
            InternalAbortRequested = false;
            m_Proxy.Reset(m_ChannelId);
        }
    }
}

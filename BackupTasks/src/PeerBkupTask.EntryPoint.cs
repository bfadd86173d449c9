using System;
using System.IO;
using ZalvoRix;
using IComm;
using ElvaTor;

namespace BackupTasks
{
    public partial class PeerBkupTask
    {
        /// <summary>
        /// The partner's side of a remote backup: the index named here receives the files the
        /// user's RemoteBkupTask sends on the channel of the given session.
        /// </summary>
        public PeerBkupTask(bool separateThread, bool isBackgroundTask, string bkupIndexFilename, string bkupFilesPath,
            ZalmeliaSecrets secretData, FileBkupDelegate fileBkupDelegate, ProgressDelegate progressDelegate,
            ICommTxRxProxy proxy, int channelId, int buddyId, int waitForRequestTimeInMilliseconds, ushort sessionId)
            : base(separateThread, isBackgroundTask, "PeerBkupTask")
        {
            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;
            m_UnloadBkupIndexWhenComplete = true;
            initialise(null, fileBkupDelegate, progressDelegate, proxy, channelId, waitForRequestTimeInMilliseconds, sessionId);
        }

        /// <summary>
        /// Receives the registry, then answers each file's GetFileData and VersionCount and
        /// receives the versions the user sends, until the end of the task is asked for.
        /// </summary>
        public override void EntryPoint()
        {
            TaskStarted = true;
            DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);
            try
            {
                m_Proxy.SetLocalChannelState(m_ChannelId, true);
                if (m_BkupIndex == null)
                    m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, true, ZalmeliaSecrets.Default());

                getRegistry();
                while (!AbortRequested && !m_NormalCompletion)
                {
                    FileRecord fileRecord;
                    FileRecord lastRecord = null;
                    uint firstVersion, numVersions, fromVersion;
                    bool overwrite;

                    waitForGetDataMsg(out fileRecord, out firstVersion);
                    m_NumFilesChecked++;
                    uint lastVersion = mostRecentVersionAvailable(fileRecord, ref lastRecord);
                    // A version whose backup file is gone is answered as no copy, so the whole file comes again.
                    sendGetFileDataRespMsg(lastVersion != 0 ? lastRecord : null, true, 0);

                    waitForVersionCountMsg(out numVersions, out fromVersion, out overwrite);
                    if (overwrite)
                    {
                        deleteOldVersions(fileRecord, 0);
                        deleteOldFiles(fileRecord);
                    }
                    else if (numVersions > 0)
                        deleteOldVersions(fileRecord, fromVersion);
                    sendVersionCountRespMsg();

                    for (uint i = 0; i < numVersions; i++)
                    {
                        ICommRx.GetFileResult lastResult;
                        m_LastPeerResponse = m_Proxy.GetFile(m_ChannelId, m_WaitForRequestTimeInMilliseconds, out lastResult);
                        if (m_LastPeerResponse != ICommRx.GetFileResult.Success)
                            throw new ZalmeliaException("PeerBkupTask: Failed to receive file " + m_LastPeerResponse.ToString() + ":" + lastResult.ToString(), m_LastException);
                    }
                }
            }
            catch (Exception e)
            {
                if (!m_NormalCompletion)
                    m_LastException = e;
            }
            finally
            {
                finishTask();
            }
        }

        /// <summary>
        /// Runs when the user ends the task: answers the end message, then ends the wait for
        /// the next request without telling the user.
        /// </summary>
        void endTask()
        {
            try
            {
                sendTaskEndRespMsg(PeerMsg.MsgResult.Success, m_WaitForRequestTimeInMilliseconds);
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "PeerBkupTask endTask", e);
            }
            finally
            {
                Stop(false);
            }
        }

        void finishTask()
        {
            try
            {
                // Polled: under Mono 6.8 a Thread.Join racing the end of the end-task thread crashes the runtime.
                if (m_EndTaskThread != null)
                    for (int i = 0; i < 1000 && m_EndTaskThread.IsAlive; i++) System.Threading.Thread.Sleep(10);
                signalProgress(100);
                m_Proxy.SetLocalChannelState(m_ChannelId, false);
                UnhookEvents();
                m_Proxy.EndSession(m_ChannelId);
                if (m_UnloadBkupIndexWhenComplete && m_BkupIndex != null)
                {
                    BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                    m_BkupIndex = null;
                }
            }
            catch (Exception e)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "PeerBkupTask end", e);
            }
            finally
            {
                TaskCompleted = true;
                DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
            }
        }
    }
}

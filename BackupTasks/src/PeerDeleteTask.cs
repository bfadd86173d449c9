/*
 * Receives, over one proxy channel and session, a serialized array of file records naming backup
 * versions to delete. It marks each matching version in the backup index as removed and
 * unavailable, deletes its backup file and companion .xml, and reports the outcome per file and as
 * a percentage through callbacks. initialise hooks the receive callbacks onto the proxy and starts
 * the session. FileStartCallback hands the proxy a fresh MemoryStream for each incoming file, and
 * FileEndCallback processes and disposes that stream. A DeleteTaskEnd control message marks normal
 * completion and runs endTask on a background thread, while Suspend, Resume and Stop act on both
 * the proxy channel and the base thread.
 */
#region Using directives

using System.IO;
using ZalvoRix;
using IComm;
using System.Runtime.InteropServices;
using ElvaTor;

#endregion

namespace BackupTasks
{

    public partial class PeerDeleteTask : ZalmeliaThread, System.IDisposable
    {


        #region Constants and Datatypes

        /// <summary>
        /// Public, static and writable, so a change here affects every instance.
        /// </summary>
        public static long DefaultPeerTimeout = 125000;

        /// <summary>
        /// Raised once per received record with its outcome, the source path (SrcFilePath +
        /// SrcFilename), the backup file path, an exception, the backup size and the version.
        /// </summary>
        public delegate void FileBkupDelegate(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, System.Exception exception, long filesize, uint version);

        public delegate void ProgressDelegate(uint percentageComplete);

        /// <summary>
        /// Updated means the version was found, marked and its files deleted. UpdateFailed means
        /// the index rejected the marked record. RecordNotFound means the index has no such path
        /// and version.
        /// </summary>
        public enum FileProgress
        {
            Updated, UpdateFailed, AlreadyUpToDate
                , RecordNotFound
        }

        #endregion


        #region Member Variables

        /// <summary>
        /// Divisor for the percentage in upDateProgress; while it is zero or less, no progress is
        /// reported.
        /// </summary>
        int m_NumFileRecordsExpected;

        /// <summary>
        /// Incremented once for every deserialized record, whether or not it was found.
        /// </summary>
        int m_NumFileRecordsRxed;

        int m_NumFileRecordsUpdated;

        /// <summary>
        /// Post-incremented for every control message sent, wrapping at the ushort limit.
        /// </summary>
        ushort m_MsgId;

        int m_ChannelId;

        BackupIndex m_BkupIndex = null;

        FileBkupDelegate m_SignalFileBkup = null;

        ProgressDelegate m_SignalProgress = null;

        ICommTxRxProxy m_Proxy = null;

        bool m_UnloadBkupIndexWhenComplete;

        /// <summary>
        /// Highest percentage already reported, so the progress callback fires only when the value
        /// rises.
        /// </summary>
        long m_LastPercentage;

        /// <summary>
        /// MemoryStream the proxy writes the current file into; it exists between FileStartCallback
        /// and FileEndCallback and is disposed by this task.
        /// </summary>
        Stream m_Stream = null;

        /// <summary>
        /// Becomes true only when a DeleteTaskEnd message for this channel and session arrives.
        /// </summary>
        bool m_NormalCompletion;

        int m_PeerTxTimeout;

        System.Threading.Thread m_EndTaskThread;

        string m_BkupIndexFilename;

        string m_BkupFilesPath;

        /// <summary>
        /// Latch: once any callback throws, neither callback is invoked again.
        /// </summary>
        bool m_CallbackPreviouslyFailed;

        /// <summary>
        /// Messages whose SessionId differs from this value are ignored by the start and control
        /// handlers.
        /// </summary>
        ushort m_SessionId;

        /// <summary>
        /// A zero argument is replaced by 125000 in initialise.
        /// </summary>
        int m_WaitForRequestTimeInMilliseconds;

        #endregion


        #region Public C# methods

        /// <summary>
        /// Only the per-file stream is released; the proxy and the index are left untouched.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
        {
            if (t == true)
            {
                if (m_Stream != null)
                    m_Stream.Dispose();
                m_Stream = null;
            }
        }

        public sealed override void Dispose()
        {

            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion


        #region Public C++/CLI methods


        /// <summary>
        /// The proxy channel is suspended before the base thread, with localCall passed through to
        /// both.
        /// </summary>
        public override void Suspend([MarshalAs(UnmanagedType.U1)] bool localCall)
        {
            if (m_Proxy != null)
                m_Proxy.Suspend(m_ChannelId, localCall);
            base.Suspend(localCall);
        }

        public override void Resume([MarshalAs(UnmanagedType.U1)] bool localCall)
        {
            // localCall is passed to both boolean arguments of the proxy.
            if (m_Proxy != null)
                m_Proxy.Resume(m_ChannelId, localCall, localCall);
            base.Resume(localCall);
        }

        /// <summary>
        /// When the base reports a remote abort, the stop is treated as non-local for both the base
        /// and the proxy abort. The base thread is stopped before the channel is aborted.
        /// </summary>
        public override void Stop([MarshalAs(UnmanagedType.U1)] bool localCall)
        {
            if (base.RemoteAbortRequested)
            {

                localCall = false;

            }
            base.Stop(localCall);
            if (m_Proxy != null)
                m_Proxy.Abort(m_ChannelId, localCall);
        }

        public override bool Suspended
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // True if either the proxy channel or the base thread is suspended.
                return (m_Proxy != null && m_Proxy.IsSuspended(m_ChannelId)) || base.Suspended;
            }
        }

        public bool NormalCompletion
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_NormalCompletion;
            }
        }

        #endregion


        #region Task Initialisation

        /// <summary>
        /// Resets per-run state, stores the callbacks, then checks the proxy before any use of it.
        /// Handlers are appended with Delegate.Combine, so calling this twice on the same proxy
        /// would make each handler run twice per event. Reset clears the channel before
        /// StartSession opens the session.
        /// </summary>
        private void initialise(BackupIndex bkupIndex, FileBkupDelegate fileBkupDelegate, ProgressDelegate progressDelegate, ICommTxRxProxy proxy, int channelId, int waitForRequestTimeInMilliseconds, ushort sessionId)
        {
            m_CallbackPreviouslyFailed = false;
            m_NumFileRecordsExpected = m_NumFileRecordsRxed = 0;
            m_EndTaskThread = null;
            m_ChannelId = channelId;
            m_LastPercentage = 0;
            m_BkupIndex = bkupIndex;
            m_Proxy = proxy;
            m_Stream = null;
            m_NormalCompletion = false;
            m_SessionId = sessionId;
            // Example: 0 gives 125000, while 5000 stays 5000.
            m_WaitForRequestTimeInMilliseconds = (waitForRequestTimeInMilliseconds == 0) ? 125000 : waitForRequestTimeInMilliseconds;

            m_SignalFileBkup = null;
            m_SignalProgress = null;
            // Combining with a null delegate yields the other operand, so this amounts to
            // assigning the caller's delegate.
            if (fileBkupDelegate != null)
                m_SignalFileBkup = (FileBkupDelegate)System.Delegate.Combine(m_SignalFileBkup, fileBkupDelegate);
            if (progressDelegate != null)
                m_SignalProgress = (ProgressDelegate)System.Delegate.Combine(m_SignalProgress, progressDelegate);

            if (m_Proxy == null)
            {
                throw new System.ArgumentNullException("RxProxy not specified");
            }

            // set up RX callbacks
            m_Proxy.SetFolder(m_BkupFilesPath);
            m_Proxy.FileStartCallback =
                (ICommRx.FileStartDelegate)System.Delegate.Combine(m_Proxy.FileStartCallback, (ICommRx.FileStartDelegate)new ICommRx.FileStartDelegate(FileStartCallback));
            m_Proxy.FileEndCallback =
                (ICommRx.FileEndDelegate)System.Delegate.Combine(m_Proxy.FileEndCallback, new ICommRx.FileEndDelegate(FileEndCallback));
            m_Proxy.PeerRxDelegate =
                (ICommCtrlMsg.PeerRxEventHandler)System.Delegate.Combine(m_Proxy.PeerRxDelegate, new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg));
            m_Proxy.Peer.PeerConnectionStatusDelegate =
                (ICommPeer.PeerConnectionStatusCallback)System.Delegate.Combine(m_Proxy.Peer.PeerConnectionStatusDelegate, new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged));

            m_Proxy.Reset(m_ChannelId);

            // started and ready to go
            TaskInitialised = true;
            TaskStarted = false;
            TaskCompleted = false;
            m_Proxy.StartSession(m_ChannelId, m_SessionId);
        }

        #endregion
  

        #region Background Tasks


        /// <summary>
        /// Returns false and stores the exception on any failure, including an index rejection or a
        /// callback exception rethrown by signalFileBkup. Any remaining records are then skipped,
        /// and FileEndCallback stops the task. An empty stream returns true without touching the
        /// index or reporting progress.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool updateFileRecords()
        {
            FileRecord[] oldFileRecs = null;
            try
            {
                FileRecord fileRec;
                string filePath, oldFilePath, xmlFilePath = null;
                FileRecord fr = null;

                if (m_Stream.Length > 0)
                {
                    // The proxy leaves the position at the end after writing, so it must rewind
                    // before the whole stream is deserialized as one FileRecord array.
                    m_Stream.Seek(0, System.IO.SeekOrigin.Begin);
                    oldFileRecs = (FileRecord[])StringUtils.BinDeserialize(m_Stream);

                    foreach (var fileRec1 in oldFileRecs)
                    {
                        fileRec = fileRec1;
                        m_NumFileRecordsRxed = m_NumFileRecordsRxed + 1;

                        // The path and the name are concatenated directly, with no separator
                        // inserted.
                        filePath = fileRec.SrcFilePath + fileRec.SrcFilename;
                        // compute filepath of corresponding .bk
                        oldFilePath = BackupIndex.GetBackupFilename(this.m_BkupIndex.BackupPath, fileRec);

                        // fr receives the index's own record for this path and version, and that
                        // record is what gets marked and re-added.
                        if (this.m_BkupIndex.GetFileDataVersion(fileRec.SrcFilePath + fileRec.SrcFilename, fileRec.Version, out fr))
                        {
                            // Recomputed from the index record, so the file deleted is the one the
                            // index names.
                            oldFilePath = BackupIndex.GetBackupFilename(this.m_BkupIndex.BackupPath, fr);

                            // Both bits are OR'd in, so any attributes already on the record are
                            // kept.
                            fr.BkupAttributes |= FileRecord.BkupAttributeRemoved;
                            fr.BkupAttributes |= FileRecord.BkupAttributeUnavailable;

                            // The failure is reported first, and the throw then lands in the catch
                            // below, ending the batch.
                            if (!this.m_BkupIndex.AddBackupFileRecord(fr, true))
                            {
                                signalFileBkup(FileProgress.UpdateFailed, filePath, oldFilePath, null, fileRec.BackupFileSize, fileRec.Version);
                                throw new ZalmeliaException("Failed to add backup record to retrieved index");
                            }

                            // delete the file and the XML that was replaced
                            if (System.IO.File.Exists(oldFilePath))
                                System.IO.File.Delete(oldFilePath);

                            // Example: a backup file D:\bk\a.bk gives D:\bk\a.xml.
                            xmlFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(oldFilePath), System.IO.Path.GetFileNameWithoutExtension(oldFilePath) + ".xml");
                            // delete the backup XML if it exists
                            if (System.IO.File.Exists(xmlFilePath))
                                System.IO.File.Delete(xmlFilePath);

                            signalFileBkup(FileProgress.Updated, filePath, oldFilePath, null, fileRec.BackupFileSize, fileRec.Version);

                            m_NumFileRecordsUpdated = m_NumFileRecordsUpdated + 1;
                        }
                        else
                        {
                            signalFileBkup(FileProgress.RecordNotFound, filePath, oldFilePath, null, fileRec.BackupFileSize, fileRec.Version);
                        }

                    }
                    // Runs once per received file, after all of its records have been processed.
                    upDateProgress();
                }

                return true;

            }
            catch (System.Exception e)
            {
                m_LastException = e;
                return false;
            }
        }


        /// <summary>
        /// If the callback throws, the latch is set, the exception is stored, the task is stopped
        /// and the exception is rethrown to the caller. Later calls return without invoking
        /// anything.
        /// </summary>
        private void signalFileBkup(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, System.Exception exception, long filesize, uint version)
        {
            try
            {
                if (m_SignalFileBkup != null && !m_CallbackPreviouslyFailed)
                    m_SignalFileBkup(progress, fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize, version);
            }
            catch (System.Exception e)
            {
                // Don't do a callback once one fails
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }
        }

        /// <summary>
        /// Same latch and stop-and-rethrow behaviour as signalFileBkup, for the percentage
        /// callback.
        /// </summary>
        private void signalProgress(uint percentageComplete)
        {
            try
            {
                if (m_SignalProgress != null && !m_CallbackPreviouslyFailed)
                    m_SignalProgress(percentageComplete);
            }
            catch (System.Exception e)
            {
                // Don't do a callback once one fails
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }
        }

        #endregion


        #region Control message callbacks


        /// <summary>
        /// Always returns Unprocessed, even after taking the file. Any previous stream is disposed
        /// before a new one is handed to the proxy.
        /// </summary>
        PeerMsg.MsgResult FileStartCallback(ICommPeer peer, int channelId, PeerMsg msg)
        {
            // check for messages from other channels, this is normal for peer without virtual channels
            if (channelId != m_ChannelId)
                return PeerMsg.MsgResult.Unprocessed;
            if (msg.SessionId != m_SessionId)
                return PeerMsg.MsgResult.Unprocessed;

            // set up per file ICommRx stuff
            if (m_Stream != null)
                m_Stream.Dispose();
            m_Stream = new System.IO.MemoryStream();
            m_Proxy.SetCurrentStream(m_ChannelId, m_Stream);
            return PeerMsg.MsgResult.Unprocessed;
        }

        /// <summary>
        /// Unlike the start handler, this checks only the channel and not the session. On success
        /// with no stream in place, nothing happens. Any other result wraps the previous
        /// m_LastException as the inner exception and stops the task locally.
        /// </summary>
        void FileEndCallback(ICommPeer peer, int channelId, string filename, ICommRx.FileRxResult result)
        {
            if (channelId != m_ChannelId) return;
            switch (result)
            {
                case ICommRx.FileRxResult.Success:
                    if (m_Stream != null)
                    {
                        if (!updateFileRecords()) Stop(true);
                        if (m_Stream != null)
                            ((System.IDisposable)m_Stream).Dispose();
                        m_Stream = null;
                    }
                    return;
                default:
                    m_LastException = new ZalmeliaException("FileEnd failed:" + result.ToString(), m_LastException);
                    Stop(true);
                    break;
            }
        }

        /// <summary>
        /// Peer-originated commands are applied with localCall false, so this side does not send
        /// the same command back to the peer.
        /// </summary>
        void onCtrlMsg(ICommPeer peer, int channelId, PeerMsg msg)
        {
            // check for messages from other channels, this is normal for peer without virtual channels
            if (channelId != m_ChannelId)
                return;
            if (msg.SessionId != m_SessionId)
                return;

            switch (msg.MsgType)
            {
                case PeerMsg.Msg.TaskAbort:
                    Stop(false);	// no need to cancel receive, peer will be aborting
                    break;
                case PeerMsg.Msg.Suspend:
                    Suspend(false);	// no need to cancel receive, peer will be suspending
                    break;
                case PeerMsg.Msg.Resume:
                    Resume(false);	// no need to cancel receive, peer will be resuming
                    break;
                // ************ normal end of transfer step 1
                case PeerMsg.Msg.DeleteTaskEnd:
                    {
                        // Set before the end-task thread starts, so the flag is already visible
                        // while endTask runs.
                        m_NormalCompletion = true;
                        ResumeNoMsging();
                        m_EndTaskThread = new System.Threading.Thread(new System.Threading.ThreadStart(endTask));
                        m_EndTaskThread.Name = Name + "EndTask";
                        // A background thread does not keep the process alive if the application
                        // exits first.
                        m_EndTaskThread.IsBackground = true;
                        m_EndTaskThread.Start();
                    }
                    break;
            }
        }

        /// <summary>
        /// Any status other than Connected resumes both directions on the proxy and both local and
        /// remote suspension on the base, so no suspended wait is left pending for a peer that is
        /// gone.
        /// </summary>
        void onPeerConnectionStatusChanaged(ICommPeer peer, ICommPeer.PeerConnectionStatus status)
        {
            if (status != ICommPeer.PeerConnectionStatus.Connected)
            {
                m_Proxy.Resume(m_ChannelId, true, false);
                m_Proxy.Resume(m_ChannelId, false, false);
                base.Resume(false);
                base.Resume(true);
            }
        }

        #endregion


        #region	Utility methods
        [return: MarshalAs(UnmanagedType.U1)]
        bool sendTaskEndRespMsg(PeerMsg.MsgResult result, long peerTimeout)
        {
            // An end-of-task reply with no payload that carries only the result.
            PeerMsg taskEndMsg = new PeerMsg(PeerMsg.Msg.DeleteTaskEndResp, 1, 0);
            taskEndMsg.DataSize = 0;
            taskEndMsg.Result = result;
            return peerSendMsg(taskEndMsg, (int)peerTimeout);
        }

        /// <summary>
        /// Assigns the next message id and returns true only when the proxy reports TxResult.Sent.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool peerSendMsg(PeerMsg msg, int timeout)
        {
            msg.MsgId = m_MsgId++;
            return m_Proxy.SendCtrlMsg(m_ChannelId, msg, true, timeout) == ICommCtrlMsg.TxResult.Sent ? true : false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool sendDeleteTaskRespMsg(PeerMsg.MsgResult result, long peerTimeout)
        {
            PeerMsg backupTaskMsg = new PeerMsg(PeerMsg.Msg.DeleteTaskResp, 1, 0);
            backupTaskMsg.DataSize = 0;
            backupTaskMsg.Result = result;
            return peerSendMsg(backupTaskMsg, (int)peerTimeout);
        }



        /// <summary>
        /// Example: 3 of 8 records received gives 3*100/8 = 37 by integer division. A count above
        /// the expected total is clamped to 100.
        /// </summary>
        private void upDateProgress()
        {
            if (m_NumFileRecordsExpected <= 0)
                return;

            int progress = m_NumFileRecordsRxed * 100 / m_NumFileRecordsExpected;
            if (progress > 100)
                progress = 100;

            long percentage = progress;
            if (percentage > m_LastPercentage)
            {
                m_LastPercentage = percentage;
                signalProgress((uint)progress);
            }
        }

        #endregion

    }

}

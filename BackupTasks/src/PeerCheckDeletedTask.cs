/*
 * Receives a list of file records from a remote peer over a communication channel and applies each
 * record's deleted flag and file-set membership to the local backup index. The worker entry point
 * waits for a CheckDeleted request on this task's session and answers with the last import time
 * and the index creation time. It then calls the proxy's Start and checks the outcome afterwards.
 * Proxy callbacks carry the data: a file start gives the proxy a fresh in-memory stream, a file
 * end deserialises that stream and updates the index, and control messages stop, suspend, resume
 * or end the task. initialise must run before the entry point, because it registers the callbacks
 * and starts the session that the entry point later unregisters and ends.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ZalvoRix;
using ElvaTor;
using IComm;
using static BackupTasks.TaskMessages;

#endregion

namespace BackupTasks
{
    public partial class PeerCheckDeletedTask : ZalmeliaThread, IDisposable
    {
        public static Int64 DefaultPeerTimeout = 125000;

        /// <summary>
        /// Outcome reported for each received record through the file callback: Updated after a
        /// successful index write, UpdateFailed just before the write failure is thrown,
        /// AlreadyUpToDate when nothing would change, and RecordNotFound when the index holds no
        /// record for the source path.
        /// </summary>
        public enum FileProgress
        {
            Updated,
            UpdateFailed,
            AlreadyUpToDate,
            RecordNotFound,
        }

        public delegate void ProgressDelegate(UInt32 percentageComplete);

        /// <summary>
        /// In the shown calls, exception is always null, and filesize and version come from the
        /// received record rather than from the local one.
        /// </summary>
        public delegate void FileBkupDelegate(FileProgress progress, string fullSrcPathAndFilename,
            string fullBkupPathAndFilename, Exception exception, Int64 filesize, UInt32 version);

        private Int32 m_NumFilesReceived;
        /// <summary>
        /// Taken from Param1 of the CheckDeleted request and raised to 1 when that is 0. It is the
        /// divisor for progress.
        /// </summary>
        private Int32 m_NumFileRecordsExpected;
        /// <summary>
        /// Counts every deserialised record, including ones not found or already up to date, so
        /// that progress advances for each of them.
        /// </summary>
        private Int32 m_NumFileRecordsRxed;
        private Int32 m_NumFileRecordsUpdated;
        /// <summary>
        /// Stamped on each outgoing control message and then incremented. Being a UInt16 in an
        /// unchecked context, it wraps from 65535 back to 0.
        /// </summary>
        private UInt16 m_MsgId;
        private Int32 m_ChannelId;
        private BackupIndex m_BkupIndex;
        private FileBkupDelegate m_SignalFileBkup;
        private ProgressDelegate m_SignalProgress;
        private ICommTxRxProxy m_Proxy;
        /// <summary>
        /// When true, the entry point releases the backup index during cleanup and clears the
        /// field.
        /// </summary>
        private bool m_UnloadBkupIndexWhenComplete;
        /// <summary>
        /// Starts at -1 so that the first report of 0 passes the strictly-greater check in
        /// upDateProgress.
        /// </summary>
        private Int64 m_LastPercentage;
        /// <summary>
        /// The stream for the file currently being received. It is replaced on every file start and
        /// disposed and cleared once a file end has been processed.
        /// </summary>
        private Stream m_Stream;
        /// <summary>
        /// Set true only when the peer sends TaskEnd. EntryPoint then calls Reset instead of
        /// treating a non-success result from Start as an error.
        /// </summary>
        private bool m_NormalCompletion;
        private Int32 m_PeerTxTimeout;
        private Thread m_EndTaskThread;
        private string m_BkupIndexFilename;
        private string m_BkupFilesPath;
        /// <summary>
        /// Once either caller callback has thrown, both signal methods stay silent for the rest of
        /// the task.
        /// </summary>
        private bool m_CallbackPreviouslyFailed;
        private UInt16 m_SessionId; //for incoming sessions
        /// <summary>
        /// Timeout for each wait for the CheckDeleted request. initialise replaces 0 or -1 with
        /// 125000.
        /// </summary>
        private int m_WaitForRequestTimeInMilliseconds;
        private Int64 m_LastImportTime;

        /// <summary>
        /// Disposes and clears the current receive stream; Dispose(true) calls it.
        /// </summary>
        private void di()
        {
            if (m_Stream != null)
                m_Stream.Dispose();
            m_Stream = null;
        }

        /// <summary>
        /// Suspends the proxy channel first and then the base task, passing localCall to both.
        /// </summary>
        public override void Suspend(bool localCall)
        {
            if (m_Proxy != null)
                m_Proxy.Suspend(m_ChannelId, localCall);
            base.Suspend(localCall);
        }

        public override void Resume(bool localCall)
        {
            // localCall is passed as both proxy flags before the base task resumes.
            if (m_Proxy != null)
                m_Proxy.Resume(m_ChannelId, localCall, localCall);
            base.Resume(localCall);
        }

        /// <summary>
        /// A stop is treated as non-local whenever the base reports RemoteAbortRequested. The base
        /// stop runs first, then the proxy channel is aborted with the same flag.
        /// </summary>
        public override void Stop(bool localCall)
        {
            if (RemoteAbortRequested)
                localCall = false;

            base.Stop(localCall);

            if (m_Proxy != null)
                m_Proxy.Abort(m_ChannelId, localCall);
        }

        /// <summary>
        /// All failures are caught and stored in m_LastException instead of propagating, so callers
        /// learn the outcome from that field and from NormalCompletion. Cleanup always runs, and
        /// TaskCompleted is set in a finally block.
        /// </summary>
        public override void EntryPoint()
        {
            PeerMsg peerMsg = null;

            ICommCtrlMsg.RxResult rxRes;
            uint version;

            HeaderRecord headerRecord = null;

            try
            {
                // This report of 0 always reaches the progress callback, because m_LastPercentage
                // starts at -1.
                upDateProgress(0);

                DiagHelper.LogMessage(DiagSeverity.Info, "Task started: " + m_Name);

                // The local channel state is set true here and set back to false in cleanup.
                if (m_Proxy != null)
                    m_Proxy.SetLocalChannelState(m_ChannelId, true);

                // Opens the index from the stored file name and folder only when initialise was
                // given no index object.
                if (m_BkupIndex == null)
                {
                    m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, true,
                        ZalmeliaSecrets.Default());
                }

                headerRecord = null;
                long indexCreationTime = 0;

                // indexCreationTime stays 0 when the index has no header.
                if (m_BkupIndex.GetHeader(out headerRecord))
                {
                    indexCreationTime = headerRecord.CreationTime;
                }

                PeerMsg.Msg[] validMsgs =
                {
                    PeerMsg.Msg.CheckDeleted
                };


                ushort remoteSessionId;
                // The loop exits on any result other than a timeout, when the remote channel state
                // cannot be read, when the remote session differs from ours, or on a timeout once
                // an abort has been requested. Any other timeout simply waits again.
                while (true)
                {
                    rxRes = m_Proxy.WaitForMsg(m_ChannelId, validMsgs, m_WaitForRequestTimeInMilliseconds, out peerMsg, true);
                    if (!m_Proxy.GetRemoteChannelState(m_ChannelId, out remoteSessionId))
                        break;

                    if (remoteSessionId != m_SessionId)
                        break;

                    if (rxRes == ICommCtrlMsg.RxResult.Timeout)
                    {
                        if (AbortRequested)
                            break;
                        continue;
                    }
                    break;
                }

                // When a message did come back, its Result is appended to the error text.
                if (rxRes != ICommCtrlMsg.RxResult.Success)
                {
                    if (peerMsg == null)
                    {
                        throw new ZalmeliaException("PeerCheckDeletedTask wait for CheckDeleted failed: " + rxRes,
                            m_LastException);
                    }
                    throw new ZalmeliaException(
                        "PeerCheckDeletedTask wait for CheckDeleted failed: " + rxRes + ":" + peerMsg.Result,
                        m_LastException);
                }

                if (peerMsg == null)
                {
                    throw new ZalmeliaException("PeerCheckDeletedTask wait for CheckDeleted failed: No msg received");
                }

                if (peerMsg.Result != PeerMsg.MsgResult.Success)
                {
                    throw new ZalmeliaException("PeerCheckDeletedTask wait for CheckDeleted failed: Msg Result: " + peerMsg.Result);
                }

                if (peerMsg.MsgType != PeerMsg.Msg.CheckDeleted)
                {
                    throw new ZalmeliaException(
                        "PeerCheckDeletedTask wait CheckDeleted failed. Unexpected msg " + peerMsg.MsgType +
                        " " +
                        rxRes);
                }

                // Param1 carries the expected number of records. For example, a value of 40 means
                // each record moves progress by 2.5 percent, and a value of 0 becomes 1 so the
                // progress division never divides by zero.
                version = peerMsg.Param1;
                m_NumFileRecordsExpected = (Int32) version;

                if (version == 0)
                    m_NumFileRecordsExpected = 1;

                // Both times sent in the reply may be 0: there may be no registry record, and
                // there may be no header.
                Int64 lastImportTime = getLastImportTime();
                if (!sendCheckDeletedRespMsg(PeerMsg.MsgResult.Success, m_PeerTxTimeout,
                    lastImportTime, indexCreationTime))
                {
                    throw new ZalmeliaException(
                        "PeerCheckDeletedTask send CheckDeletedResp failed: ",
                        m_LastException);
                }

                ICommRx.GetFileResult result2;
                // A failing result is only turned into an exception when no TaskEnd arrived. After
                // TaskEnd, Reset is called whatever Start returned.
                ICommRx.GetFileResult result = m_Proxy.Start(m_ChannelId, out result2);

                if (!m_NormalCompletion)
                {
                    if (result != ICommRx.GetFileResult.Success)
                    {
                        throw new ZalmeliaException("PeerCheckDeletedTask failed: " + result + ":" + result2,
                            m_LastException);
                    }
                }
                else
                {
                    Reset();
                }
            }
            catch (Exception e)
            {
                // The exception is recorded and not rethrown, so cleanup below still runs.
                m_LastException = e;
            }

            try
            {
                if (m_Proxy != null)
                    m_Proxy.SetLocalChannelState(m_ChannelId, false);

                upDateProgress(100);

                // Waits up to 10 seconds for the end-task thread and aborts it if it is still
                // running.
                if (m_EndTaskThread != null)
                {
                    m_EndTaskThread.Join(10000);
                    if (m_EndTaskThread.IsAlive)
                        m_EndTaskThread.Abort();
                }


                // Removes exactly the four handlers that initialise added and ends the session.
                // Any failure here is swallowed, so the finally block still runs.
                try
                {
                    m_Proxy.FileStartCallback -= FileStartCallback;
                    m_Proxy.FileEndCallback -= FileEndCallback;
                    m_Proxy.PeerRxDelegate -= onCtrlMsg;
                    m_Proxy.Peer.PeerConnectionStatusDelegate -= onPeerConnectionStatusChanaged;
                    m_Proxy.EndSession(m_ChannelId);
                    if (m_UnloadBkupIndexWhenComplete && m_BkupIndex != null)
                    {
                        try
                        {
                            // The field is cleared only when the release succeeds; release errors
                            // are ignored.
                            BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
                            m_BkupIndex = null;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Set in finally so that TaskCompleted becomes true even if cleanup throws outside
                // the inner try.
                TaskCompleted = true;
                DiagHelper.LogMessage(DiagSeverity.Info, "Task ended: " + m_Name);
            }
        }

        /// <summary>
        /// Reports suspended when either the proxy channel or the base task is suspended.
        /// </summary>
        public override bool Suspended
        {
            get
            {
                if (m_Proxy != null && m_Proxy.IsSuspended(m_ChannelId))
                {
                    return true;
                }
                if (base.Suspended)
                {
                    return true;
                }
                return false;
            }
        }

        public bool NormalCompletion
        {
            get { return m_NormalCompletion; }
        }

        public int NumFilesReceived
        {
            get { return m_NumFilesReceived; }
        }

        /// <summary>
        /// m_BkupFilesPath must already be set, since initialise does not assign it but passes it
        /// to SetFolder. The proxy null check comes after the field is stored but before any proxy
        /// call. Handlers are attached before Reset and StartSession.
        /// </summary>
        private void initialise(BackupIndex bkupIndex, FileBkupDelegate fileBkupDelegate, ProgressDelegate progressDelegate,
            ICommTxRxProxy proxy, int channelId, int waitForRequestTimeInMilliseconds, UInt16 sessionId)
        {
            m_CallbackPreviouslyFailed = false;
            m_NumFileRecordsExpected = 0;
            m_NumFileRecordsRxed = 0;

            m_EndTaskThread = null;

            m_ChannelId = channelId;

            m_LastPercentage = -1;
            m_BkupIndex = bkupIndex;
            m_Proxy = proxy;
            m_Stream = null;
            m_NormalCompletion = false;
            m_SessionId = sessionId;

            // For example, 0 or -1 becomes 125000, while 5000 is kept as given. Other negative
            // values are also kept.
            if (waitForRequestTimeInMilliseconds != 0 && waitForRequestTimeInMilliseconds != -1)
            {
                m_WaitForRequestTimeInMilliseconds = waitForRequestTimeInMilliseconds;
            }
            else
            {
                m_WaitForRequestTimeInMilliseconds = 125000;
            }

            // Both delegates are cleared first, so calling initialise again replaces earlier
            // handlers instead of adding to them.
            m_SignalFileBkup = null;
            m_SignalProgress = null;

            if (fileBkupDelegate != null)
                m_SignalFileBkup += fileBkupDelegate;
            if (progressDelegate != null)
                m_SignalProgress += progressDelegate;

            if (m_Proxy == null)
                throw new ArgumentNullException("RxProxy not specified");

            m_Proxy.SetFolder(m_BkupFilesPath);
            m_Proxy.FileStartCallback += FileStartCallback;
            m_Proxy.FileEndCallback += FileEndCallback;
            m_Proxy.PeerRxDelegate += onCtrlMsg;
            m_Proxy.Peer.PeerConnectionStatusDelegate += onPeerConnectionStatusChanaged;

            m_Proxy.Reset(m_ChannelId);

            TaskInitialised = true;
            TaskStarted = false;
            TaskCompleted = false;

            m_Proxy.StartSession(m_ChannelId, m_SessionId);

        }

        /// <summary>
        /// Deserialises the whole stream as a FileRecord array. For each record it finds the local
        /// record at the same version, or failing that through GetFileData with 0, merges file
        /// sets, sets or clears the deleted bit, and writes the record back. Any exception, whether
        /// from a failed write or a failing callback, ends the loop and returns false. Records
        /// written before that point stay written.
        /// </summary>
        private bool updateFileRecords()
        {
            FileRecord fileRecord;
            FileRecord bkupFileRecord = null;
            string destinationFilename;
            string sourceFilename;
            bool hasBkupFileRecord;
            bool success;

            Exception ex = null;

            try
            {
                FileRecord[] receivedFileRecords = null;

                // An empty stream skips straight to the progress update and still returns true.
                if (m_Stream.Length != 0)
                {
                    // Rewinds so that deserialisation reads from the start, wherever writing left
                    // the stream position.
                    m_Stream.Seek(0, SeekOrigin.Begin);

                    receivedFileRecords =
                        (FileRecord[])StringUtils.BinDeserialize(m_Stream);


                    foreach (FileRecord tfileRecord in receivedFileRecords)
                    {
                        fileRecord = tfileRecord;
                        // Counted before the lookup, so records that are not found or are
                        // unchanged still advance progress.
                        m_NumFileRecordsRxed++;

                        sourceFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;
                        // The destination name is only used in the callbacks.
                        destinationFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);

                        hasBkupFileRecord = m_BkupIndex.GetFileDataVersion(
                            fileRecord.SrcFilePath + fileRecord.SrcFilename
                            , fileRecord.Version, out bkupFileRecord);
                        // When there is no local record at the received version, the lookup is
                        // retried with GetFileData and 0.
                        if (!hasBkupFileRecord)
                        {
                            hasBkupFileRecord = m_BkupIndex.GetFileData(
                                fileRecord.SrcFilePath + fileRecord.SrcFilename
                                , 0, out bkupFileRecord);
                            if (!hasBkupFileRecord)
                            {
                                signalFileBkup(FileProgress.RecordNotFound,
                                               sourceFilename,
                                               destinationFilename, null,
                                               fileRecord.BackupFileSize, fileRecord.Version);
                                continue;
                            }
                        }

                        bool markDeleted = (fileRecord.BkupAttributes & FileRecord.BkupAttributeDeleted) != 0;
                        uint prevAttrib;

                        // updateFileSetList changes bkupFileRecord in place and returns true only
                        // when at least one new file-set ID was appended.
                        bool fileSetListUpdated = updateFileSetList(bkupFileRecord, fileRecord.FileSetList);
                        if (!fileSetListUpdated)
                        {
                            //check, if deleted state already matches, no need to update
                            prevAttrib = bkupFileRecord.BkupAttributes & FileRecord.BkupAttributeDeleted;
                            // Example: the received record is deleted, the local record is already
                            // deleted and no new sets arrived, so the result is AlreadyUpToDate
                            // with no write. If new sets did arrive, the record is written even
                            // when the deleted bits match.
                            if ((fileRecord.BkupAttributes & FileRecord.BkupAttributeDeleted) == prevAttrib)
                            {
                                //record already records delete state and we have have no new filesetlist to update
                                signalFileBkup(FileProgress.AlreadyUpToDate, sourceFilename,
                                               destinationFilename, null,
                                               fileRecord.BackupFileSize, fileRecord.Version);
                                continue;
                            }
                        }

                        if (markDeleted)
                        {
                            bkupFileRecord.BkupAttributes |= FileRecord.BkupAttributeDeleted;
                        }
                        else
                        {
                            //we remove the deleted state since we assume a subsequent file create event will occure on the peer
                            //then a client monitor or direct file creation call will cause an update of our local filerecord reflecting the
                            //file's presence, note: not the state of the file itself since we do not send or trasfer the file
                            //the file state and metadata (other than the deleted state) will be updated later by another import.
                            //The important maintained feature is that we no longer have not record that the file has been deleted.
                            //we assume such a delete will set it.
                            bkupFileRecord.BkupAttributes &= ~FileRecord.BkupAttributeDeleted;
                        }

                        success = m_BkupIndex.AddBackupFileRecord(bkupFileRecord, true);
                        if (!success)
                        {
                            signalFileBkup(FileProgress.UpdateFailed, sourceFilename,
                                           destinationFilename, null,
                                           fileRecord.BackupFileSize, fileRecord.Version);

                            // This throw leaves the loop; the catch below records it and returns
                            // false.
                            throw new ZalmeliaException("Failed to update local file record with deleted state");
                        }

                        signalFileBkup(FileProgress.Updated, sourceFilename,
                                       destinationFilename, null,
                                       fileRecord.BackupFileSize, fileRecord.Version);
                        m_NumFileRecordsUpdated++;
                    }
                }

                // Progress is reported once per received batch, not once per record.
                upDateProgress();

                return true;
            }
            catch (Exception e)
            {
                ex = e;
                m_LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Appends the IDs in fileSetList that the record lacks, after the existing IDs, which keep
        /// their order. Example: existing {1,3} and incoming {3,5} give {1,3,5} and return true. A
        /// new array is assigned even when nothing is added. Returns false when either argument is
        /// null.
        /// </summary>
        private bool updateFileSetList(FileRecord fileRecord, ushort[] fileSetList)
        {
            if (fileSetList == null) return false;

            if (fileRecord == null) return false;

            int index;
            List<Int16> inNewFilesSetList = new List<short>();
            for (int i = 0; i < fileSetList.Length; i++)
            {
                bool found = false;
                // ReSharper disable once ForCanBeConvertedToForeach
                for (int j = 0; j < fileRecord.FileSetList.Length; j++)
                {
                    if (fileSetList[i] == fileRecord.FileSetList[j])
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    // Casting to Int16 here and back to UInt16 below keeps the same bit pattern in
                    // an unchecked context, so IDs above 32767 survive the round trip.
                    inNewFilesSetList.Add((Int16) fileSetList[i]);
                }
            }

            UInt16 fileSetId;
            int existingFileSetListCount = fileRecord.FileSetList.Length;
            UInt16[] fileSetList2 = new UInt16[inNewFilesSetList.Count + existingFileSetListCount];
            fileRecord.FileSetList.CopyTo(fileSetList2, 0);
            for (index = 0; index < inNewFilesSetList.Count; index++)
            {
                fileSetId = (UInt16) inNewFilesSetList[index];
                fileSetList2[fileRecord.FileSetList.Length + index] = fileSetId;
            }

            fileRecord.FileSetList = fileSetList2;

            return inNewFilesSetList.Count != 0 ? true : false;
        }

        /// <summary>
        /// Once a callback has failed, later calls do nothing. If the callback throws, the task is
        /// stopped and the exception is rethrown, which aborts updateFileRecords.
        /// </summary>
        private void signalFileBkup(FileProgress progress, string fullSrcPathAndFilename,
            string fullBkupPathAndFilename, Exception exception, Int64 filesize, UInt32 version)
        {
            try
            {
                if (m_SignalFileBkup != null && !m_CallbackPreviouslyFailed)
                {
                    m_SignalFileBkup(progress, fullSrcPathAndFilename,
                        fullBkupPathAndFilename, exception, filesize, version);
                }
            }
            catch (Exception e)
            {
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }
        }

        /// <summary>
        /// Same failure handling as signalFileBkup: a throwing progress callback stops the task, is
        /// rethrown, and silences all later signals.
        /// </summary>
        private void signalProgress(UInt32 percentageComplete)
        {
            try
            {
                if (m_SignalProgress != null && !m_CallbackPreviouslyFailed)
                {
                    m_SignalProgress(percentageComplete);
                }
            }
            catch (Exception e)
            {
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }
        }

        /// <summary>
        /// Calls for other channels or sessions are acknowledged with Success and otherwise
        /// ignored. For a matching call, the previous stream is disposed, the file is counted, and
        /// the proxy gets a new MemoryStream to write into.
        /// </summary>
        private PeerMsg.MsgResult FileStartCallback(ICommPeer peer, int channelId, PeerMsg msg)
        {
            if (channelId != m_ChannelId)
                return PeerMsg.MsgResult.Success;

            if (msg.SessionId != m_SessionId)
                return PeerMsg.MsgResult.Success;

            if (m_Stream != null)
                m_Stream.Dispose();

            m_NumFilesReceived++;

            MemoryStream stream = new MemoryStream();
            m_Stream = stream;
            m_Proxy.SetCurrentStream(m_ChannelId, stream);

            return PeerMsg.MsgResult.Success;
        }

        /// <summary>
        /// Filters on channel only, not session. A failed file result is chained onto
        /// m_LastException and stops the task. A successful one processes the buffered records.
        /// </summary>
        private void FileEndCallback(ICommPeer peer, int channelId, string filename, ICommRx.FileRxResult result)
        {
            if (channelId == m_ChannelId)
            {
                if (result != ICommRx.FileRxResult.Success)
                {
                    m_LastException = new ZalmeliaException("FileEnd failed:" + result, m_LastException);
                    Stop(true); //send back stop msg to see if this helps lower streams recovers
                    return;
                }

                if (m_Stream != null)
                {
                    if (!updateFileRecords())
                    {
                        Stop(true); //send back stop msg to see if this helps lower streams recovers
                    }
                    // The stream is disposed and cleared whether or not the update succeeded, so
                    // the next file start begins with a fresh stream.
                    if (m_Stream != null) m_Stream.Dispose();
                    m_Stream = null;
                }
            }
        }

        /// <summary>
        /// Handles control messages for this channel and session. Because they come from the remote
        /// side, Stop, Suspend and Resume run with localCall false.
        /// </summary>
        private void onCtrlMsg(ICommPeer peer, int channelId, PeerMsg msg)
        {
            if (channelId == m_ChannelId && msg.SessionId == m_SessionId)
            {
                if (msg.MsgType == PeerMsg.Msg.Stop)
                {
                    Stop(false);
                }
                else if (msg.MsgType == PeerMsg.Msg.Suspend)
                {
                    Suspend(false);
                }
                else if (msg.MsgType == PeerMsg.Msg.Resume)
                {
                    Resume(false);
                }
                else if (msg.MsgType == PeerMsg.Msg.TaskEnd)
                {
                    // Set before the end-task thread starts. EntryPoint reads this flag after
                    // Start returns to decide between Reset and the error check.
                    m_NormalCompletion = true;
                    ResumeNoMsging();
                    m_EndTaskThread = new Thread(endTask);
                    m_EndTaskThread.Name = Name + "EndTask";
                    m_EndTaskThread.IsBackground = true;
                    m_EndTaskThread.Start();
                }
            }
        }

        /// <summary>
        /// Any status other than Connected resumes the proxy channel in both directions and the
        /// base task both ways, so nothing stays suspended once the peer connection drops.
        /// </summary>
        private void onPeerConnectionStatusChanaged(ICommPeer peer, ICommPeer.PeerConnectionStatus status)
        {
            if (status != ICommPeer.PeerConnectionStatus.Connected)
            {
                m_Proxy.Resume(m_ChannelId, true, false); //resume all local channel
                m_Proxy.Resume(m_ChannelId, false, false); //resume all remote channel
                base.Resume(false);
                base.Resume(true);
            }
        }

        /// <summary>
        /// Sends a TaskEndResp with no payload, carrying only the given result. Returns true only
        /// on a successful send.
        /// </summary>
        private bool sendTaskEndRespMsg(PeerMsg.MsgResult result, Int64 peerTimeout)
        {
            PeerMsg peerMsg = null;
            peerMsg = new PeerMsg(PeerMsg.Msg.TaskEndResp, 1, 0);
            peerMsg.DataSize = 0;
            peerMsg.Result = result;

            return (peerSendMsg(peerMsg, (int)(peerTimeout)) == ICommCtrlMsg.TxResult.Success) ? true : false;
        }

        /// <summary>
        /// Stamps the next message ID and sends on this task's channel, with true as the third
        /// argument.
        /// </summary>
        ICommCtrlMsg.TxResult peerSendMsg(PeerMsg msg, int timeout)
        {
            msg.MsgId = m_MsgId++;
            return m_Proxy.SendCtrlMsg(m_ChannelId, msg, true, timeout);
        }

        /// <summary>
        /// The CheckDeletedRespMsg payload is serialised and copied into a message buffer sized to
        /// match. A failed send is recorded in m_LastException.
        /// </summary>
        private bool sendCheckDeletedRespMsg(PeerMsg.MsgResult result, Int64 peerTimeout, Int64 lastImportTime, Int64 indexCreationTime)
        {
            byte[] msgPayloadBytes = ElvaTor.StringUtils.BinSerialize(new CheckDeletedRespMsg(lastImportTime, indexCreationTime));

            PeerMsg peerMsg = new PeerMsg(PeerMsg.Msg.CheckDeletedResp, 1, msgPayloadBytes.Length);
            Array.Copy(msgPayloadBytes, peerMsg.Buffer, msgPayloadBytes.Length);
            peerMsg.Result = result;

            ICommCtrlMsg.TxResult txRes = peerSendMsg(peerMsg, (int)(peerTimeout));
            if (txRes != ICommCtrlMsg.TxResult.Success)
            {
                m_LastException = new ZalmeliaException("Failed to send CheckDeletedResp: " + txRes);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Forwards a value only when it is higher than the last one reported. Example: with 25
        /// last sent, a new 25 is dropped and 30 is signalled.
        /// </summary>
        private void upDateProgress(int newProgress)
        {
            long newPercentage = newProgress;

            if (newPercentage > m_LastPercentage)
            {
                m_LastPercentage = newPercentage;
                signalProgress((UInt32) newProgress);
            }
        }

        /// <summary>
        /// Example: with 40 records expected and 10 received, 10*100/40 gives 25. With 50 received,
        /// the result of 125 is clamped to 100.
        /// </summary>
        private void upDateProgress()
        {
            int percentage;
            int totalItems = m_NumFileRecordsExpected;
            if (totalItems > 0)
            {
                percentage = m_NumFileRecordsRxed * 100 / totalItems;
                if (percentage > 100)
                    percentage = 100;
                upDateProgress(percentage);
            }
        }

        /// <summary>
        /// Reads the first registry record for key 4618u and decodes its first eight bytes as an
        /// Int64. Returns 0 when no record exists.
        /// </summary>
        private Int64 getLastImportTime()
        {
            Int64 lastImportTime = 0;
            List<RegistryRecord> regRecords = m_BkupIndex.GetRegistryRecords(4618u, 0, 0);
            if (regRecords.Count > 0)
            {
                lastImportTime = BitConverter.ToInt64(regRecords[0].Data, 0);
            }
            return lastImportTime;
        }

        /// <summary>
        /// Only the managed receive stream is released, and only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                di();
            }
        }

        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}

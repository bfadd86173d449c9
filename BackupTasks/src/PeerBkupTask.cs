/*
 * Receives a peer's backup over a communication proxy channel and stores it in a BackupIndex.
 * initialise hooks file-start, file-end, control-message and connection-status handlers onto the
 * proxy and then starts a session; after that, incoming transfers are written either as backup
 * files or, while getRegistry runs, into a memory stream of registry records. Every handler
 * ignores traffic whose channel or session id does not match this task's. FileStartCallback
 * records each incoming file as partial before its data arrives, and FileEndCallback, through
 * backupFile, clears that flag, confirms the record and reports the outcome. Peer payloads are
 * deserialized through a binder that admits only a fixed set of types.
 */
using System;
using System.Collections.Generic;
using ZalvoRix;
using IComm;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using ElvaTor;
using static BackupTasks.TaskMessages;

namespace BackupTasks
{
    public partial class PeerBkupTask : ZalmeliaThread
    {
        public static long DefaultPeerTimeout = 125000;
        static long m_MaxPercentageDone = (uint)100 * 1000000;

        /// <summary>
        /// Proxy channel this task owns; every callback compares against it and drops traffic for
        /// other channels.
        /// </summary>
        int m_ChannelId;

        BackupIndex m_BkupIndex;

        public enum FileProgress
        {
            Started,
            Success,
            Failed,
        };

        public delegate PeerMsg.MsgResult FileBkupDelegate(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize);
        FileBkupDelegate m_SignalFileBkup = null;
        public delegate void ProgressDelegate(uint percentageComplete);
        ProgressDelegate m_SignalProgress = null;

        ICommTxRxProxy m_Proxy = null;

        bool m_UnloadBkupIndexWhenComplete = false;

        /// <summary>
        /// Suspends the proxy channel as well as the thread, so transfers pause together with the
        /// task's own work.
        /// </summary>
        public override void Suspend(bool localCall)
        {
            if (m_Proxy != null)
                m_Proxy.Suspend(m_ChannelId, localCall);
            base.Suspend(localCall);
        }

        public override void Resume(bool localCall)
        {
            if (m_Proxy != null)
                m_Proxy.Resume(m_ChannelId, localCall, localCall);
            base.Resume(localCall);
        }

        /// <summary>
        /// The base stop runs first, then the channel abort. waitForGetDataMsg retries an Aborted
        /// wait unless AbortRequested is already true when it checks.
        /// </summary>
        public override void Stop(bool localCall)
        {
            base.Stop(localCall);
            if (m_Proxy != null)
                m_Proxy.Abort(m_ChannelId, localCall);
        }

        /// <summary>
        /// Reports suspended if either the proxy channel or the base thread is suspended, so a
        /// suspend from either side shows here.
        /// </summary>
        public override bool Suspended
        {
            get
            {
                if ((m_Proxy != null && m_Proxy.IsSuspended(m_ChannelId)) || base.Suspended)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Resets the per-run counters and flags, stores the collaborators, and hooks this task's
        /// handlers onto the proxy before Reset and StartSession. This keeps the handlers in place
        /// for anything that arrives once the session has started.
        /// </summary>
        private void initialise(BackupIndex bkupIndex, FileBkupDelegate fileBkupDelegate, ProgressDelegate progressDelegate, ICommTxRxProxy proxy, int channelId, int waitForRequestTimeInMilliseconds, ushort sessionId)
        {
            m_CallbackPreviouslyFailed = false;
            m_LastPeerResponse = 0;

            m_ChannelId = channelId;
            m_Progress = 0;
            m_NumFilesChecked = 0;
            m_BkupIndex = bkupIndex;
            m_Proxy = proxy;
            m_SessionId = sessionId;
            m_NormalCompletion = false;

            // A value of 0 or -1 falls back to 125000 ms. Because this branch always assigns the
            // field, its initializer of 213750 ms (120000 + 125000*3/4) is replaced on every
            // initialise.
            if (waitForRequestTimeInMilliseconds != 0 && waitForRequestTimeInMilliseconds != -1)   //-1 for infinite (windows value)
                m_WaitForRequestTimeInMilliseconds = waitForRequestTimeInMilliseconds;
            else
                m_WaitForRequestTimeInMilliseconds = 125000;

            // The file delegate is replaced, but the progress delegate is combined with +=.
            // Calling initialise twice with progress handlers therefore invokes both handlers.
            if (fileBkupDelegate != null)
                m_SignalFileBkup = fileBkupDelegate;
            if (progressDelegate != null)
                m_SignalProgress += progressDelegate;

            // This check comes after the delegates are stored, so they remain assigned even when
            // it throws.
            if (m_Proxy == null)
                throw new ArgumentNullException("m_Proxy not specified");
 
            m_Proxy.SetFolder(m_BkupFilesPath);

            m_Proxy.FileStartCallback += FileStartCallback;
            m_Proxy.FileEndCallback += FileEndCallback;
            m_Proxy.PeerRxDelegate += new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);

            m_Proxy.Peer.PeerConnectionStatusDelegate += new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);

            m_Proxy.Reset(m_ChannelId);

            TaskInitialised = true;
            TaskStarted = false;
            TaskCompleted = false;
            m_Proxy.StartSession(m_ChannelId, m_SessionId);
        }

        /// <summary>
        /// Completes one received file. On success it clears the partial flag that
        /// FileStartCallback set, writes the record back, checks that the index returns that
        /// version for the source path, and signals Success. Any other result, or any failure in
        /// those steps, ends in the catch. The catch signals Failed and returns false, and
        /// FileEndCallback then stops the task.
        /// </summary>
        private bool backupFile(FileRecord fileRecord, ICommRx.FileRxResult result)
        {
            string sbkupfile;
            string sorgfile;
            Exception lasterror;

            sorgfile = null;
            sbkupfile = null;
            lasterror = null;
            try
            {
                sorgfile = fileRecord.SrcFilePath + fileRecord.SrcFilename;
                sbkupfile = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
                if (result == ICommRx.FileRxResult.Success)
                {
                    FileRecord frec;

                    fileRecord.BkupAttributes &= (~FileRecord.BkupAttributePartial);
                    if (!m_BkupIndex.AddBackupFileRecord(fileRecord, true))
                        throw new ZalmeliaException("Failed to add backup file record");
                    // Reads the record back by source path and version; a miss means the index did
                    // not keep what was just added.
                    if (!m_BkupIndex.GetFileDataVersion(sorgfile, fileRecord.Version, out frec))
                        throw new ZalmeliaException("Orphaned file record in peer database");
                    signalFileBkup(FileProgress.Success, sorgfile, sbkupfile, null, fileRecord.BackupFileSize);
                }
                else
                    throw new ZalmeliaException("PeerBkupTask: Error receiving file:" + result.ToString(), m_LastException);
                return true;
            }
            catch (Exception e)
            {
                lasterror = e;
                m_LastException = e;
                signalFileBkup(FileProgress.Failed, sorgfile, sbkupfile, lasterror, fileRecord.BackupFileSize);
                return false;
            }
        }

        /// <summary>
        /// Invokes each subscriber separately instead of calling the multicast delegate. That way
        /// the first non-Success answer is returned at once, and later subscribers are not called.
        /// Once any callback has thrown, m_CallbackPreviouslyFailed stays true. From then on no
        /// subscriber is called and the method returns Success.
        /// </summary>
        private PeerMsg.MsgResult signalFileBkup(FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize)
        {
            PeerMsg.MsgResult result;

            try
            {
                if (m_SignalFileBkup != null)
                {
                    if (m_CallbackPreviouslyFailed == false)
                    {
                        Delegate[] invocations;

                        invocations = m_SignalFileBkup.GetInvocationList();
                        for (int i = 0; i < invocations.Length; i++)
                        {
                            result = ((FileBkupDelegate)invocations[i])(progress, fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize);
                            if (result != PeerMsg.MsgResult.Success)
                                return result;
                        }
                    }
                }
                return PeerMsg.MsgResult.Success;
            }
            catch (Exception e)
            {
                // don't keep trying to call back if fails.
                m_LastException = e;
                // A throwing subscriber also stops the task and gives Exception to the caller.
                m_CallbackPreviouslyFailed = true;
                Stop();
                return PeerMsg.MsgResult.Exception;
            }
        }

        /// <summary>
        /// Follows the same rule as signalFileBkup: the first exception disables all later
        /// callbacks and stops the task.
        /// </summary>
        private void signalProgress(uint percentageComplete)
        {
            try
            {
                if (m_SignalProgress != null)
                {
                    if (m_CallbackPreviouslyFailed == false)
                    {
                        m_SignalProgress(percentageComplete);
                    }
                }
            }
            catch (Exception e)
            {
                // don't keep trying to call back if fails.
                m_LastException = e;
                m_CallbackPreviouslyFailed = true;
                Stop();
            }
        }

        /// <summary>
        /// Record of the file currently being received. FileStartCallback sets it and
        /// FileEndCallback consumes it.
        /// </summary>
        FileRecord m_CurrentFileRecord;
        long m_Progress;
        bool m_NormalCompletion;
        Thread m_EndTaskThread;

        public int NumFilesChecked
        {
            get { return m_NumFilesChecked; }
        }

        public int NumRegistryRecordsReceived
        {
            get { return m_NumRegistryRecordsReceived; }
        }

        public bool NormalCompletion
        {
            get { return m_NormalCompletion; }
        }

        /// <summary>
        /// Proxy callback raised before a transfer's data arrives; its result accepts or refuses
        /// the transfer. For other channels or sessions it returns Success, so traffic meant for
        /// another task is not refused here.
        /// </summary>
        private PeerMsg.MsgResult FileStartCallback(ICommPeer peer, int channelId, PeerMsg msg)
        {
            string sbkupfile;
            string sbackupfilename;
            PeerMsg.MsgResult result;
            Exception lasterror;
            FileRecord frnext;

            lasterror = null;

            if (channelId != m_ChannelId) return PeerMsg.MsgResult.Success;

            if (msg.SessionId != m_SessionId)
            {
                return PeerMsg.MsgResult.Success;
            }

            try
            {
                if (m_GettingRegistry == false)
                {
                    FileRecord fr;

                    m_CurrentFileRecord = null;
                    // The message buffer carries the serialized FileRecord describing the incoming
                    // file.
                    fr = FileRecord.Deserialize(msg.Buffer);

                    m_CurrentFileRecord = fr;

                    // Copies the conflict numbers from the index's next record for this path and
                    // name before the backup filename is built. The name then follows the index's
                    // numbering instead of whatever the peer sent.
                    frnext = m_BkupIndex.GetNextBackupFileRecord(m_CurrentFileRecord.SrcFilePath, fr.SrcFilename);
                    m_CurrentFileRecord.FileConflictNum = frnext.FileConflictNum;
                    m_CurrentFileRecord.FolderConflictNum = frnext.FolderConflictNum;
                    m_CurrentFileRecord.BkupFilename = m_CurrentFileRecord.SetGetBkupFilename();

                    sbackupfilename = m_CurrentFileRecord.SrcFilePath + m_CurrentFileRecord.SrcFilename;

                    sbkupfile = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, m_CurrentFileRecord);
                    // A subscriber that answers anything but Success refuses the file, and the
                    // proxy gets that result back.
                    result = signalFileBkup(FileProgress.Started, sbackupfilename, sbkupfile, null, m_CurrentFileRecord.BackupFileSize);

                    if (result != PeerMsg.MsgResult.Success)
                    {
                        DiagHelper.LogMessage(DiagSeverity.Warning, "FileStart error: " + result.ToString());
                        return result;
                    }

                    if (!Directory.Exists(Path.GetDirectoryName(sbkupfile)))
                        Directory.CreateDirectory(Path.GetDirectoryName(sbkupfile));

                    // Tells the proxy the expected size and the target path on disk for the bytes
                    // that follow.
                    m_Proxy.SetExpectedSize(m_ChannelId, m_CurrentFileRecord.BackupFileSize);
                    m_Proxy.SetCurrentFilename(m_ChannelId, sbkupfile);

                    // Recording the file as partial before any data is written means an
                    // interrupted transfer leaves a partial entry, which backupFile clears only on
                    // success.
                    m_CurrentFileRecord.BkupAttributes |= FileRecord.BkupAttributePartial;
                    if (!m_BkupIndex.AddBackupFileRecord(m_CurrentFileRecord, true))
                        throw new ZalmeliaException("Failed to add backup file record");
                }
                else
                {
                    // Registry transfers go into a fresh memory stream for each transfer.
                    // addRegistryRecords reads that stream when the file ends.
                    MemoryStream registryStream = new MemoryStream();
                    m_RegistryStream = registryStream;
                    m_Proxy.SetCurrentStream(m_ChannelId, registryStream);
                }

                return PeerMsg.MsgResult.Success;
            }
            catch (Exception e)
            {
                lasterror = e;
                DiagHelper.LogException(DiagSeverity.Warning, "FileStart", e);
                return PeerMsg.MsgResult.Failed;
            }
        }

        /// <summary>
        /// Proxy callback after a transfer finishes. It routes to registry parsing or to
        /// backupFile, depending on the mode getRegistry set.
        /// </summary>
        void FileEndCallback(ICommPeer peer, int channelId, string filename, ICommRx.FileRxResult result)
        {
            if (channelId != m_ChannelId)
                return;

            if (m_GettingRegistry)
            {
                if (result == ICommRx.FileRxResult.Success)
                    addRegistryRecords();
                else
                    DiagHelper.LogMessage(DiagSeverity.Warning, "Failed to receive registry");
            }
            else
            {
                if (result == ICommRx.FileRxResult.Success)
                {
                    if (m_CurrentFileRecord != null)
                    {
                        // A file that arrived intact but could not be recorded stops the whole
                        // task.
                        if (backupFile(m_CurrentFileRecord, ICommRx.FileRxResult.Success) == false)
                            Stop(true);
                    }
                }
                else
                    signalFileBkup(FileProgress.Failed, filename, filename, null, m_CurrentFileRecord != null ? m_CurrentFileRecord.BackupFileSize : 0);
             }
        }

        /// <summary>
        /// Lets the peer cancel, suspend or resume this task; passing false marks these as remote
        /// requests.
        /// </summary>
        void onCtrlMsg(ICommPeer peer, int channelId, PeerMsg msg)
        {
            if (channelId != m_ChannelId)
                return;
            if (msg.SessionId != m_SessionId)
            {
                return;
            }
            if (msg.MsgType == PeerMsg.Msg.TaskCancelMsg)
                Stop(false);
            else if (msg.MsgType == PeerMsg.Msg.TaskSuspendMsg)
                Suspend(false);
            else if (msg.MsgType == PeerMsg.Msg.TaskResumeMsg)
                Resume(false);
            else if (msg.MsgType == PeerMsg.Msg.EndTaskMsg)
            {
                // Marks a normal end, then runs endTask on its own background thread so this
                // receive callback returns without waiting for it.
                m_NormalCompletion = true;
                ResumeNoMsging();

                m_EndTaskThread = new Thread(new ThreadStart(endTask));
                m_EndTaskThread.Name = this.Name + "EndTask";
                m_EndTaskThread.IsBackground = true;
                m_EndTaskThread.Start();
            }
        }

        /// <summary>
        /// On any status other than Connected, clears both local and remote suspends on the channel
        /// and on the base thread. No suspend state is left in place once the peer is no longer
        /// connected.
        /// </summary>
        void onPeerConnectionStatusChanaged(ICommPeer peer, ICommPeer.PeerConnectionStatus status)
        {
            if (status != ICommPeer.PeerConnectionStatus.Connected)
            {
                m_Proxy.Resume(m_ChannelId, true, false);    //Just clear the local suspend
                m_Proxy.Resume(m_ChannelId, false, false);
                base.Resume(false);
                base.Resume(true);
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the send does not report Success.
        /// </summary>
        private bool peerSendMsg(PeerMsg msg, int timeout)
        {
            if (m_Proxy.SendCtrlMsg(m_ChannelId, msg, true, timeout) == ICommCtrlMsg.TxResult.Success)
                return true;
            return false;
        }

        /// <summary>
        /// The long timeout is cast to int; DefaultPeerTimeout of 125000 fits easily.
        /// </summary>
        private bool sendTaskEndRespMsg(PeerMsg.MsgResult result, long peerTimeout)
        {
            PeerMsg msgResult;

            msgResult = new PeerMsg(PeerMsg.Msg.TaskEndRespMsg, 1, 0);
            msgResult.DataSize = 0;
            msgResult.Result = result;
            return peerSendMsg(msgResult, (int)peerTimeout);
        }

        /// <summary>
        /// Undoes the subscriptions made in initialise. Removing a new delegate instance works
        /// because delegate equality compares target and method.
        /// </summary>
        private void UnhookEvents()
        {
            m_Proxy.FileStartCallback -= FileStartCallback;
            m_Proxy.FileEndCallback -= FileEndCallback;
            m_Proxy.PeerRxDelegate -= new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);
            m_Proxy.Peer.PeerConnectionStatusDelegate -= new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);
        }

        /// <summary>
        /// Replies to a GetFileData request with the file record and the number of versions to
        /// retrieve. backupFileOk false turns the result into NoFileToWrite. The send waits up to
        /// 60*1000/3 = 20000 ms, and a failed send throws, so the return value is always true.
        /// </summary>
        private bool sendGetFileDataRespMsg(FileRecord fileRecord, bool backupFileOk, uint versionsToRetrieve)
        {
            PeerMsg msg;
            byte[] s;

            s = StringUtils.BinSerialize(new GetDataRespMsg(fileRecord, versionsToRetrieve));
            // The message is created with the serialized length, and the bytes are copied into its
            // buffer.
            msg = new PeerMsg(PeerMsg.Msg.GetFileDataRespMsg, (ushort)1, s.Length);
            Array.Copy(s, msg.Buffer, s.Length);
            msg.Result = PeerMsg.MsgResult.Success;
            if (backupFileOk == false)
                msg.Result = PeerMsg.MsgResult.NoFileToWrite;

            ICommCtrlMsg.TxResult result = m_Proxy.SendCtrlMsg(m_ChannelId, msg, true, (60 * 1000) / 3);

            if (result != ICommCtrlMsg.TxResult.Success)
                throw new ZalmeliaException("PeerBkupTask: Failed to send sendGetFileDataRespMsg: " + result.ToString(), m_LastException);

            return true;
        }

        /// <summary>
        /// Sends an empty acknowledgement with the same 20000 ms timeout. A failed send throws, so
        /// the method never returns false.
        /// </summary>
        private bool sendVersionCountRespMsg()
        {
            PeerMsg msg;
            msg = new PeerMsg(PeerMsg.Msg.VersionCountRespMsg, (ushort)1, 0);
            msg.Result = PeerMsg.MsgResult.Success;

            ICommCtrlMsg.TxResult result = m_Proxy.SendCtrlMsg(m_ChannelId, msg, true, 60 * 1000/3);

            if (result != ICommCtrlMsg.TxResult.Success)
                throw new ZalmeliaException("PeerBkupTask: Failed to sendVersionCountRespMsg: " + result.ToString(), m_LastException);

            return true;
        }

        /// <summary>
        /// Waits for the peer's next GetFileData request. It waits again only when the wait
        /// returned Aborted while the remote channel is valid, the session still matches and no
        /// abort was requested. Any other outcome leaves the loop. A non-Success result then
        /// throws, with the channel and session state added for diagnosis.
        /// </summary>
        private bool waitForGetDataMsg(out FileRecord fileRecord, out uint firstVersionOfThisFile)
        {
            IComm.PeerMsg msg = null;
            ICommCtrlMsg.RxResult result;
            GetDataMsg fileMsg;
            ushort remoteSessionId = 0;
            bool isValidRemoteChannel;
            bool isCurrentSession;
            string errString;

            while (true)
            {
                result = m_Proxy.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.GetFileDataMsg }, m_WaitForRequestTimeInMilliseconds, out msg, true);

                // Reads the remote channel's session id after every wait. A channel that has moved
                // to another session ends the loop even on an Aborted result.
                isValidRemoteChannel = m_Proxy.GetRemoteChannelState(m_ChannelId, out remoteSessionId);
                isCurrentSession = (remoteSessionId == m_SessionId);
                if (!isValidRemoteChannel || !isCurrentSession)
                    break;
                if (result == ICommCtrlMsg.RxResult.Aborted)
                {
                    if (AbortRequested)
                        break;
                }
                else
                    break;
            }

            if (result != ICommCtrlMsg.RxResult.Success)
            {
                errString = "Channel: " + m_ChannelId + ":" + isValidRemoteChannel + " Session: " + m_SessionId + "(" + remoteSessionId + ")";
                if (msg == null)
                    throw new ZalmeliaException("PeerBkupTask wait for GetFileData failed: " + result.ToString() + errString, m_LastException);
                else
                    throw new ZalmeliaException("PeerBkupTask wait for GetFileData failed: " + result.ToString() + ":" + msg.Result.ToString() + errString, m_LastException);
            }

            // Even after a Success result, a missing message or a failed message result throws, so
            // the out values are set only from a valid GetDataMsg.
            if (msg == null)
                throw new ZalmeliaException("PeerBkupTask wait for GetFileData failed: No msg received");
            if (msg.Result != PeerMsg.MsgResult.Success)
                throw new ZalmeliaException("PeerBkupTask wait for GetFileData failed: Msg Result: " + msg.Result.ToString());
            fileMsg = (GetDataMsg)peerDeserialize(msg.Buffer);
            fileRecord = fileMsg.FileRecordData;
            firstVersionOfThisFile = fileMsg.FirstVersionOfFile;

            return true;
        }

        /// <summary>
        /// Same contract as waitForGetDataMsg but with a single wait and no retry. It yields the
        /// first version, the version count and the overwrite flag.
        /// </summary>
        private bool waitForVersionCountMsg(out uint numVersions, out uint firstVersion, out bool overwrite)
        {
            IComm.PeerMsg msg = null;
            VersionCountMsg fileMsg;
            ICommCtrlMsg.RxResult result;

            result = m_Proxy.WaitForMsg(m_ChannelId, new PeerMsg.Msg[] { PeerMsg.Msg.VersionCountMsg }, m_WaitForRequestTimeInMilliseconds, out msg, true);

            if (result != ICommCtrlMsg.RxResult.Success)
            {
                if (msg == null)
                    throw new ZalmeliaException("PeerBkupTask wait for VersionCount failed: " + result.ToString(), m_LastException);
                else
                    throw new ZalmeliaException("PeerBkupTask wait for VersionCount failed: " + result.ToString() + ":" + msg.Result.ToString(), m_LastException);
            }

            if (msg == null)
                throw new ZalmeliaException("PeerBkupTask wait for VersionCount failed: No msg received");
            if (msg.Result != PeerMsg.MsgResult.Success)
                throw new ZalmeliaException("PeerBkupTask wait for VersionCount failed: Msg Result: " + msg.Result.ToString());
            fileMsg = (VersionCountMsg)peerDeserialize(msg.Buffer);
            firstVersion = fileMsg.FirstVersion;
            numVersions = fileMsg.NumVersions;
            overwrite = fileMsg.Overwrite;
            return true;
        }

        /// <summary>
        /// Deserializes peer payloads with BinaryFormatter, restricted by RegistryRecordBinder. A
        /// payload naming any type outside its list raises SerializationException.
        /// </summary>
        private static object peerDeserialize(byte[] buffer)
        {
            using (MemoryStream stream = new MemoryStream(buffer))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Binder = new RegistryRecordBinder();
                return formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// A record counts as available only if it is not flagged unavailable and its backup file
        /// exists on disk. A null record is unavailable.
        /// </summary>
        private bool isFileAvailable(FileRecord fileRecord)
        {
            bool available = false;
            if (fileRecord != null)
            {
                if ((fileRecord.BkupAttributes & FileRecord.BkupAttributeUnavailable) == 0)
                    available = File.Exists(BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord));
                else
                    available = false;
            }
            return available;
        }

        /// <summary>
        /// Returns the version of the last listed backup if its file is available, and 0 otherwise.
        /// outFileRecord is null only when no versions exist. Otherwise it is that last record,
        /// even when 0 is returned, so the caller can still see what the index holds.
        /// </summary>
        private uint mostRecentVersionAvailable(FileRecord fileRecord, ref FileRecord outFileRecord)
        {
            FileRecord frbackup;
            List<FileRecord> filebackuplist;

            filebackuplist = m_BkupIndex.GetFileBackupVersions(fileRecord);
            outFileRecord = null;
            if (filebackuplist.Count == 0)
                //Require Backup
                return 0;

            // The orphan check can change the index, so the version list is read again before it
            // is used.
            IndexChecks.CheckForOrphanVersions(m_BkupIndex, filebackuplist, true);

            filebackuplist = m_BkupIndex.GetFileBackupVersions(fileRecord);

            if (filebackuplist.Count == 0)
                return 0;

            if (isFileAvailable(filebackuplist[filebackuplist.Count - 1]))
            {
                frbackup = filebackuplist[filebackuplist.Count - 1];
                outFileRecord = frbackup;
                return frbackup.Version;
            }

            outFileRecord = filebackuplist[filebackuplist.Count - 1];
            return 0;
        }

        /// <summary>
        /// Removes every version numbered at or above the threshold from the index and deletes its
        /// file and .xml sidecar. For example, threshold 3 with versions 1 to 5 removes 3, 4 and 5.
        /// A null record does nothing.
        /// </summary>
        private void deleteOldVersions(FileRecord fileRecord , uint fromThisVersionOnwards)
        {
            if (fileRecord != null)
            {
                string sbkupfile;

                foreach (FileRecord recexist in m_BkupIndex.GetFileBackupVersions(fileRecord))
                {
                    if (recexist.Version >= fromThisVersionOnwards)
                    {
                        m_BkupIndex.RemoveBackupFile(recexist);
                        sbkupfile = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, recexist);
                        if (File.Exists(sbkupfile))
                            File.Delete(sbkupfile);
                        string xmlname = Path.Combine(Path.GetDirectoryName(sbkupfile), Path.GetFileNameWithoutExtension(sbkupfile) + ".xml");
                        if (File.Exists(xmlname))
                            File.Delete(xmlname);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every file matching the version wildcard for this path and name, plus each
        /// file's .xml sidecar. Index entries are left untouched, unlike in deleteOldVersions.
        /// </summary>
        private void deleteOldFiles(FileRecord fileRecord)
        {
            if (fileRecord != null)
            {
                string sbkupfile;

                FileRecord recfirst;
                string filespec;
                string path;
                string[] filelist;
                string xmlname;

                recfirst = m_BkupIndex.GetNextBackupFileRecord(fileRecord.SrcFilePath, fileRecord.SrcFilename);
                // Builds the wildcard pattern from the index's next record, not from the record
                // passed in.
                filespec = BackupIndex.GetBackupFilenameWildcardVersion(m_BkupIndex.BackupPath, recfirst);
                path = Path.GetDirectoryName(filespec);
                if (Directory.Exists(path))
                {
                    filelist = Directory.GetFiles(path, Path.GetFileName(filespec));
                    if (filelist != null)
                    {
                        for (int i = 0; i < filelist.Length; i++)
                        {
                            sbkupfile = filelist[i];

                            if (File.Exists(sbkupfile))
                                File.Delete(sbkupfile);
                            xmlname = Path.Combine(Path.GetDirectoryName(sbkupfile), Path.GetFileNameWithoutExtension(sbkupfile) + ".xml");
                            if (File.Exists(xmlname))
                                File.Delete(xmlname);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While true, FileStartCallback and FileEndCallback treat transfers as registry data
        /// instead of backup files.
        /// </summary>
        bool m_GettingRegistry = false;
        string m_BkupIndexFilename;
        string m_BkupFilesPath;

        ICommRx.GetFileResult m_LastPeerResponse = ICommRx.GetFileResult.Failed;
        bool m_CallbackPreviouslyFailed = false;
        int m_NumFilesChecked = 0;
        int m_WaitForRequestTimeInMilliseconds = 2 * 60 * 1000 + (int)DefaultPeerTimeout * 3 / 4;

        ushort m_SessionId;

        /// <summary>
        /// Requests the registry file from the peer, with the callbacks in registry mode for the
        /// duration. finally clears the mode on every exit, including the early return and a throw.
        /// </summary>
        private bool getRegistry()
        {
            m_GettingRegistry = true;
            try
            {
                //Can't be bothed to backup registry in v1
                if (m_Proxy.Peer.PeerMajorVersion < 2)
                    return true;
                ICommRx.GetFileResult lastPeerResultReason;

                // Waits up to m_WaitForRequestTimeInMilliseconds. Any result but Success throws,
                // carrying both the result and the peer's reason.
                m_LastPeerResponse = m_Proxy.GetFile(m_ChannelId, (long)m_WaitForRequestTimeInMilliseconds, out lastPeerResultReason);
                if (m_LastPeerResponse != ICommRx.GetFileResult.Success)
                {
                    throw new ZalmeliaException("Failed to get registry file " + m_LastPeerResponse.ToString() + ":" + lastPeerResultReason.ToString(), m_LastException);
                }
                return true;
            }
            finally
            {
                m_GettingRegistry = false;
            }
        }

        MemoryStream m_RegistryStream = null;
        int m_NumRegistryRecordsReceived = 0;

        /// <summary>
        /// Parses the received registry stream as a list of RegistryRecord and adds each one to the
        /// index. An empty stream succeeds with nothing added. On an exception it keeps the
        /// exception and returns false; records added before the failure stay in the index and in
        /// the count.
        /// </summary>
        private bool addRegistryRecords()
        {
            List<RegistryRecord> regList;
            try
            {
                regList = null;
                if (m_RegistryStream.Length != 0)
                {
                    // The proxy leaves the stream positioned at its end after writing, so it is
                    // rewound before reading.
                    m_RegistryStream.Seek(0, SeekOrigin.Begin);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    formatter.Binder = new RegistryRecordBinder();
                    regList = (List<RegistryRecord>)formatter.Deserialize(m_RegistryStream);
                    foreach (RegistryRecord rr in regList)
                    {
                        m_BkupIndex.AddRegistryRecord(rr);
                        m_NumRegistryRecordsReceived++;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                m_LastException = e;
                return false;
            }
        }

        /// <summary>
        /// Restricts what BinaryFormatter may create from peer data to an explicit set of types.
        /// </summary>
        private sealed class RegistryRecordBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType with false returns null for unknown names instead of throwing, so
                // unresolvable and disallowed types both end in the same SerializationException.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !isAllowed(type))
                    throw new SerializationException("Unexpected type in peer data: " + typeName);
                return type;
            }

            /// <summary>
            /// Checks arrays through their element type. Among generics only List&lt;&gt; and
            /// Nullable&lt;&gt; are allowed, and only when every type argument passes too. For
            /// example, List&lt;RegistryRecord&gt; and int[] pass, while
            /// Dictionary&lt;string,string&gt; fails. Other types pass if they are primitives,
            /// enums, a few common value types or string, or types from the assemblies that define
            /// the four message and record types.
            /// </summary>
            private static bool isAllowed(Type type)
            {
                if (type.IsArray)
                    return isAllowed(type.GetElementType());
                if (type.IsGenericType)
                {
                    if (type.GetGenericTypeDefinition() != typeof(List<>) && type.GetGenericTypeDefinition() != typeof(Nullable<>))
                        return false;
                    foreach (Type arg in type.GetGenericArguments())
                    {
                        if (!isAllowed(arg))
                            return false;
                    }
                    return true;
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
                    || type == typeof(decimal) || type == typeof(Guid) || type == typeof(TimeSpan)
                    || type.Assembly == typeof(RegistryRecord).Assembly
                    || type.Assembly == typeof(FileRecord).Assembly
                    || type.Assembly == typeof(GetDataMsg).Assembly
                    || type.Assembly == typeof(VersionCountMsg).Assembly;
            }
        }
    }


}

/*
 * Walks a backup index folder by folder and streams its file records to a remote peer over one
 * proxy channel and session. Records are gathered into batches that are serialized with
 * BinaryFormatter and sent as a single stream. Peer control messages and connection changes drive
 * the same Stop, Suspend and Resume paths as local calls. The caller-supplied callbacks all share
 * one failure flag, so after any one of them throws, none of them runs again. initialise must run
 * first, because it creates the batch list, attaches the handlers and starts the channel session.
 */
using ZalvoRix;
using ElvaTor;
using IComm;
using LocalCtrl;
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

namespace BackupTasks
{
    public partial class SendIndexTask : ZalmeliaThread
    {
        /// <summary>
        /// Reports the outcome for a single backed-up file, including its size and version.
        /// </summary>
        public delegate void FileBkupDelegate(bool success, String fullSrcPathAndFilename, String fullBkupPathAndFilename, Exception exception, Int64 filesize, UInt32 version);
        /// <summary>
        /// Reports the start, success or failure of each folder.
        /// </summary>
        public delegate void FolderBkupDelegate(FolderProgress progress, String folder, Exception exception);
        /// <summary>
        /// Reports overall progress as a whole percentage from 0 to 100.
        /// </summary>
        public delegate void ProgressDelegate(UInt32 percentageComplete);

        public enum FolderProgress { Started, Success, Failed};

        /// <summary>
        /// Public default peer timeout; initialise falls back to the same value written as a
        /// literal.
        /// </summary>
        public static Int64 DefaultPeerTimeout = 125000;

        /// <summary>
        /// Batch size used when initialise is given a minimum of zero.
        /// </summary>
        private static Int32 DefaultMinRecordsBeforeSending = 50;

        /// <summary>
        /// Message id counter that peerSendMsg stamps on each outgoing control message.
        /// </summary>
        private UInt16 m_MsgId;
        private Int32 m_ChannelId;
        private Int32 m_MinRecordsBeforeSending;
        
        private LocalCtrl.LcfGroup m_LcfGroup = null;
        private BackupIndex m_BkupIndex = null;
        private FileBkupDelegate m_SignalFileBkup = null;
        private FolderBkupDelegate m_SignalFolderBkup = null;
        private ProgressDelegate m_SignalProgress = null;
        private ICommTxRxProxy m_Proxy = null;
        private ZalmeliaSecrets m_SecretData = null;

        private Boolean m_UnloadBkupIndexWhenComplete = false;
        private Boolean m_RunningInService = false;

        /// <summary>
        /// Records waiting to be sent; sendRecordsToPeer fills it and empties it after each stream
        /// it sends.
        /// </summary>
        private List<FileRecord> m_SendRecordList = null;
        private Int32 m_PeerTimeout = 0;

        private String m_BkupIndexFilename = null;
        private String m_BkupFilesPath = null;
        /// <summary>
        /// Set by the first callback that throws; it blocks every callback type from then on.
        /// </summary>
        private Boolean m_CallbackPreviouslyFailed = false;
        /// <summary>
        /// Only control messages carrying this session id on m_ChannelId are acted on.
        /// </summary>
        private UInt16 m_SessionId = 0;
        private Int32 m_NumFileRecords = 0;
        private Int32 m_NumFileRecordsTxed = 0;

        /// <summary>
        /// Highest percentage reported so far, so progress never goes backwards or repeats.
        /// </summary>
        private Int32 m_LastPercentage = 0;
        



        /// <summary>
        /// Suspends the proxy channel before the base thread, so transfers pause at the channel
        /// level as well.
        /// </summary>
        public override void Suspend(Boolean localCall)
        {
            if (m_Proxy != null)
            {
                m_Proxy.Suspend(m_ChannelId, localCall);
            }

            base.Suspend(localCall);
        }


        /// <summary>
        /// Resumes the proxy channel first, passing localCall for both of its flags, and then the
        /// base thread.
        /// </summary>
        public override void Resume(Boolean localCall)
        {
            if (m_Proxy != null)
            {
                m_Proxy.Resume(m_ChannelId, localCall, localCall);
            }

            base.Resume(localCall);
        }


        /// <summary>
        /// Stops the base thread, then aborts any running index operation and the channel transfer,
        /// so neither can keep running.
        /// </summary>
        public override void Stop(Boolean localCall)
        {
            // If the peer asked for the abort, it is treated as remote, so the abort is not passed
            // on as a local request.
            if (RemoteAbortRequested == true)
                localCall = false;

            base.Stop(localCall);

            if (m_BkupIndex != null)
                m_BkupIndex.AbortCurrentOperation();

            if (m_Proxy != null)
                m_Proxy.Abort(m_ChannelId, localCall);
        }

        /// <summary>
        /// Reports suspended when either the channel or the base thread is suspended.
        /// </summary>
        public override Boolean Suspended
        {
            get
            {
                return ((m_Proxy != null && m_Proxy.IsSuspended(m_ChannelId)) || base.Suspended) ? true : false;
            }
        }

        /// <summary>
        /// True only if no abort was requested and no exception was recorded.
        /// </summary>
        public Boolean NormalCompletion
        {
            get
            {
                return ((AbortRequested == false && LastException == null) ? true : false);
            }
        }



        /// <summary>
        /// Resets the per-run state, subscribes the callbacks and peer handlers, and then opens the
        /// channel session. The handlers are attached before StartSession, so control messages for
        /// the new session are caught from the start.
        /// </summary>
        private void initialise(
            BackupIndex bkupIndex,
            FileBkupDelegate fileBkupDelegate, 
            FolderBkupDelegate folderBkupDelegate, 
            ProgressDelegate progressDelegate, 
            ICommTxRxProxy proxy,
            Int32 channelId,
            Int32 minRecordsPerTransmission,
            UInt16 sessionId)
        {
            m_CallbackPreviouslyFailed = false;

            m_ChannelId = channelId;
            m_BkupIndex = bkupIndex;

            m_SecretData = ZalmeliaSecrets.Default();
            m_Proxy = proxy;
            m_SessionId = sessionId;
            m_LastPercentage = 0;

            // A minimum of zero selects the default of 50 records per stream.
            if (minRecordsPerTransmission == 0)
            {
                m_MinRecordsBeforeSending = DefaultMinRecordsBeforeSending;
            }
            else
            {
                m_MinRecordsBeforeSending = minRecordsPerTransmission;
            }

            if (fileBkupDelegate != null)
            {
                m_SignalFileBkup += fileBkupDelegate;
            }

            if (folderBkupDelegate != null)
            {
                m_SignalFolderBkup += folderBkupDelegate;
            }

            if (progressDelegate != null)
            {
                m_SignalProgress += progressDelegate;
            }

            // This check comes after the callbacks are subscribed, so a null proxy still leaves
            // them attached.
            if (m_Proxy == null)
                throw new ArgumentNullException("TxProxy not specified");

            // Example: a proxy timeout of 30000 is kept, while 0 or -1 becomes 125000.
            Int64 peerTimeout = proxy.PeerTimeout;
            // -1 means use the default but -1 is rejected by WCF when passed as a timeout so replace here
            // with a reasonable value.
            if (peerTimeout != 0 && peerTimeout != -1)
            {
                m_PeerTimeout = (Int32)peerTimeout;
            }
            else
            {
                m_PeerTimeout = 125000;
            }

            m_SendRecordList = new List<FileRecord>();

            m_Proxy.PeerRxDelegate          += onCtrlMsg;
            m_Proxy.Peer.PeerConnectionStatusDelegate += onPeerConnectionStatusChanaged;

            // The channel is reset before the session starts, so that state left from an earlier
            // use does not carry over.
            m_Proxy.Reset(m_ChannelId);

            TaskInitialised             = true;
            TaskStarted                 = false;
            TaskCompleted               = false;

            m_Proxy.StartSession(m_ChannelId, m_SessionId);
        }



        /// <summary>
        /// Sends one folder's records depth-first. All subfolders are sent before the folder's own
        /// files, and a false result from any subfolder ends the whole walk. A send failure or a
        /// callback exception is caught here: the folder is reported as Failed, the task is stopped
        /// and false is returned. If the Failed callback itself throws, that exception propagates
        /// to the caller.
        /// </summary>
        private Boolean sendFileRecords(FolderRecord folder)
        {
            UInt32 totalFolders = 0;
            UInt32 totalFiles = 0;
            String folderName = null;
            Exception exception = null;
            Boolean result = true;
            FolderRecord subFolder = null;
            List<FileRecord> unsortedFiles = null;
            List<FileRecord> backupVersions = null;
            FileRecord unsortedFile = null;
            IComm.ICommTx.SendFileResult sendRes;
            IComm.ICommTx.SendFileResult lastSendRes;

            unsortedFiles = null;
            backupVersions = null;
            unsortedFile = null;
            exception = null;
            result = true;

            Int32 folderCount = 0;

            try
            {
                CheckSuspend();

                if (AbortRequested == true)
                {
                    return false;
                }

                // Top-level folders have "." as their parent and use their own name alone.
                if (String.Compare(folder.ParentName, ".") == 0)
                {
                    folderName = folder.SubfolderName;
                }
                else
                {
                    // The two parts are joined with no separator, so any separator must already
                    // end ParentName.
                    folderName = folder.ParentName + folder.SubfolderName;
                }

                signalFolderBkup(FolderProgress.Started, folderName, null);

                if (AbortRequested == true)
                {
                    return false;
                }

                // Get all sub-folders in this folder and send their records first.
                List<FolderRecord> subFolders = m_BkupIndex.GetFoldersInFolder(folderName, UInt16.MaxValue, ref totalFolders, null);

                if ((subFolders != null) && (totalFolders > 0))
                {
                    folderCount = subFolders.Count;

                    foreach (FolderRecord subFolder2 in subFolders)
                    {
                        result = sendFileRecords(subFolder2);

                        if (result == false)
                        {
                            return false;
                        }
                    }
                }

                // Get ALL file records in this folder including the removed (flagged for delete) ones
                unsortedFiles = m_BkupIndex.GetFilesInFolder(folderName, UInt16.MaxValue, ref totalFiles, null, FileRecord.BkupAttributeRemoved);
                // Reused as a one-item list for single-version files, and cleared after each send.
                List<FileRecord> sentFiles = new List<FileRecord>();
                backupVersions = null;

                foreach (FileRecord unsortedFile2 in unsortedFiles)
                {
                    CheckSuspend();

                    if (AbortRequested == true)
                    {
                        return false;
                    }

                    // If the file's version is greater than 1. get all versions for this file.
                    if (unsortedFile2.Version > 1)
                    {
                        // For a file with more than one version, all of its versions (up to 4095)
                        // are sent together, after orphan versions are removed.
                        backupVersions = m_BkupIndex.GetFileBackupVersions(unsortedFile2.SrcFilePath, 
                            unsortedFile2.SrcFilename, 4095);

                        // Inspect existing version. If an orphan has been found, remove it.
                        IndexChecks.CheckForOrphanVersions(m_BkupIndex, backupVersions, true);
                    }
                    else
                    {
                        // Inspect existing file. If an orphan has been found, remove it.
                        Boolean startMarkingUnavailable = false;
                        // A single-version file is checked for being an orphan and then sent on
                        // its own.
                        IndexChecks.CheckForOrphanVersion(m_BkupIndex, unsortedFile2, ref startMarkingUnavailable);

                        sentFiles.Add(unsortedFile2);
                        backupVersions = sentFiles;
                    }

                    // Records only go into the pending batch here; they reach the peer once the
                    // batch reaches its minimum size.
                    if (backupVersions.Count > 0)
                    {
                        sendRes = sendRecordsToPeer(backupVersions, out lastSendRes);

                        // The thrown exception is caught by this method's own handler, which turns
                        // it into a Failed folder signal and a stop.
                        if (sendRes != ICommTx.SendFileResult.Success)
                        {
                            throw new ZalmeliaException("Failed to send records to peer " + sendRes.ToString() + " " + lastSendRes.ToString(), m_LastException);
                        }

                        sentFiles.Clear();
                    }
                }

                upDateProgress();
                signalFolderBkup(FolderProgress.Success, folderName, null);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                signalFolderBkup(FolderProgress.Failed, folderName, exception);
                // The stop is local, so an abort is also sent to the peer over the channel.
                Stop(true);
            }

            return false;
        }


        /// <summary>
        /// Adds the given records, minus any flagged Partial, to the pending batch, and sends the
        /// whole batch once it reaches m_MinRecordsBeforeSending. Passing null flushes whatever is
        /// still pending. Example: with a minimum of 50 and 30 records pending, adding 25 sends all
        /// 55 in one stream, while a later call with null and 10 pending sends those 10.
        /// </summary>
        private ICommTx.SendFileResult sendRecordsToPeer(List<FileRecord> newFileRecords, out ICommTx.SendFileResult lastSendResult)
        {
            FileRecord fileRec;
            ICommTx.SendFileResult sendRes = ICommTx.SendFileResult.Success;
            lastSendResult = ICommTx.SendFileResult.Success;
            
            if (newFileRecords != null)
            {
                foreach(FileRecord r in newFileRecords)
                {
                    // Don't include any file which has the Partial flag set
                    if ((r.BkupAttributes & FileRecord.BkupAttributePartial) == 0)
                    {
                        m_SendRecordList.Add(r);
                    }
                }
            }

            if (m_SendRecordList.Count >= m_MinRecordsBeforeSending || (m_SendRecordList.Count > 0 && newFileRecords == null))
            {
                FileRecord[] recs = m_SendRecordList.ToArray();
                MemoryStream fileStream = new MemoryStream();
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                formatter.Serialize(fileStream, recs);

                CheckSuspend();

                // On abort the batch is returned unsent and stays in m_SendRecordList.
                if (AbortRequested == true)
                    return ICommTx.SendFileResult.Aborted;

                sendRes = m_Proxy.SendStream(m_ChannelId, fileStream, null, out lastSendResult);

                // Running total of records sent, used by upDateProgress.
                m_NumFileRecordsTxed = m_SendRecordList.Count + m_NumFileRecordsTxed;

                m_SendRecordList.Clear();
            }

            return sendRes;
        }



        /// <summary>
        /// Computes progress as records sent over m_NumFileRecords. Example: 120 of 400 gives 30,
        /// which is signalled only if it exceeds the last value reported.
        /// </summary>
        private void upDateProgress()
        {
            Int32 numFiles = m_NumFileRecords;

            // A zero total skips reporting, which also avoids dividing by zero.
            if (numFiles > 0)
            {
                Int32 percentageComplete = m_NumFileRecordsTxed * 100 / numFiles;

                if (percentageComplete > 100)
                    percentageComplete = 100;

                if (percentageComplete > m_LastPercentage)
                {
                    m_LastPercentage = percentageComplete;
                    signalProgress((UInt32)percentageComplete);
                }
            }
        }


        /// <summary>
        /// Each signal method calls its callback only while no callback has failed. On an exception
        /// it records the error, stops the task and rethrows to the caller.
        /// </summary>
        private void signalFileBkup(Boolean success, String fullSrcPathAndFilename, String fullBkupPathAndFilename, Exception exception, Int64 filesize, UInt32 version)
        {
            try
            {
                if (m_SignalFileBkup != null && m_CallbackPreviouslyFailed == false)
                {
                    m_SignalFileBkup(success, fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize, version);
                }
            }
            catch(Exception e)
            {
                // This flag silences all three callback types, not only this one.
                m_CallbackPreviouslyFailed = true;
                m_LastException = e;
                Stop();
                throw;
            }
        }


        private void signalFolderBkup(FolderProgress progress, String folder, Exception exception)
        {
            try
            {
                if (m_SignalFolderBkup != null && m_CallbackPreviouslyFailed == false)
                {
                    m_SignalFolderBkup(progress, folder, exception);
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


        private void signalProgress(UInt32 percentageComplete)
        {
            try
            {
                if(m_SignalProgress != null && m_CallbackPreviouslyFailed == false)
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
        /// Maps peer Abort, InitiateSuspend and InitiateResume messages to remote Stop, Suspend and
        /// Resume calls. Messages for other channels or sessions are ignored.
        /// </summary>
        private void onCtrlMsg(ICommPeer peer, Int32 channelId, PeerMsg msg)
        {
            if (channelId == m_ChannelId && msg.SessionId == m_SessionId)
            {
                if (msg.MsgType == PeerMsg.Msg.Abort)
                {
                    Stop(false);
                }
                else if (msg.MsgType == PeerMsg.Msg.InitiateSuspend)
                {
                    Suspend(false);
                }
                else if (msg.MsgType == PeerMsg.Msg.InitiateResume)
                {
                    Resume(false);
                }
            }
        }


        private void onPeerConnectionStatusChanaged(ICommPeer peer, ICommPeer.PeerConnectionStatus status)
        {
            // When the peer is no longer connected, every suspension is lifted, both channel and
            // thread, local and remote, so the task is not left waiting for a resume that cannot
            // arrive.
            if (status != ICommPeer.PeerConnectionStatus.Connected)
            {
                m_Proxy.Resume(m_ChannelId, true, false);
                m_Proxy.Resume(m_ChannelId, false, false);
                base.Resume(false);
                base.Resume(true);
            }
        }



        /// <summary>
        /// Builds a GetIndexResp carrying the result, with the record count in Param1 and no data
        /// payload, and sends it through peerSendMsg.
        /// </summary>
        private ICommCtrlMsg.TxResult sendGetIndexRespMsg(PeerMsg.MsgResult result, Int64 peerTimeout, Int32 numFileRecords)
        {
            PeerMsg peerMsg = new PeerMsg(PeerMsg.Msg.GetIndexResp, 1, 0);

            peerMsg.DataSize = 0;
            peerMsg.Result = result;
            peerMsg.Param1 = (UInt32)numFileRecords;

            return peerSendMsg(peerMsg, (Int32)peerTimeout);
        }




        private ICommCtrlMsg.TxResult peerSendMsg(PeerMsg msg, Int32 timeout)
        {
            UInt16 id = m_MsgId;
            // Each control message gets the next id; the UInt16 counter wraps from 65535 to 0.
            m_MsgId++;

            msg.MsgId = id;

            return m_Proxy.SendCtrlMsg(m_ChannelId, msg, true, timeout);
        }



        /// <summary>
        /// Sends every registry record as one serialized stream, with all three wildcard keys. A
        /// send failure throws with the record count and both results.
        /// </summary>
        private Boolean sendRegistry()
        {
            // Peers below major version 2 are skipped and the method reports success, so callers
            // can call it whatever the peer's version.
            if (m_Proxy.Peer.PeerMajorVersion < 2)
                return true;

            ICommTx.SendFileResult lastSendRes = ICommTx.SendFileResult.Success;

            UInt32 wildCard = RegistryRecord.Wildcard;

            List<RegistryRecord> regList = m_BkupIndex.GetRegistryRecords(wildCard, wildCard, wildCard, 0, false, null);

            MemoryStream fileStream = new MemoryStream();

            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            formatter.Serialize(fileStream, regList);

            ICommTx.SendFileResult sendRes = m_Proxy.SendStream(m_ChannelId, fileStream, null, out lastSendRes);

            if (sendRes != ICommTx.SendFileResult.Success)
            {
                Int32 count = regList.Count;
                throw new ZalmeliaException("Unable to send registry records: " + count.ToString() + ":" + sendRes.ToString() + ":" + lastSendRes.ToString());   
            }

            return true;
        }

    }
}

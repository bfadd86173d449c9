/*
 * Receives a backup index, and optionally registry data, from a remote peer over a proxy channel
 * and merges it into a local BackupIndex. initialise resets state, subscribes to the proxy's file
 * and control events and opens a session. Each incoming file goes into a fresh MemoryStream made
 * on file start; on file end the stream is deserialized into file records, or into registry
 * records while getRegistry runs. File records are decrypted where flagged, given new backup
 * filenames from the local index, added, and reported through the callbacks. Peer control messages
 * cancel, pause, resume or end the task.
 */
namespace BackupTasks
{
    using System;
    using ElvaTor;
    using System.IO;
    using IComm;
    using ZalvoRix;
    using System.Threading;

    public partial class GetBkupIndexTask : ZalmeliaThread, IDisposable
    {

        /// <summary>
        /// Raised once per file record added to the index, with the source and backup paths, the
        /// stored file size and the record's version.
        /// </summary>
        public delegate void FileBkupDelegate(bool success,
                                              string fullSrcPathAndFilename,
                                              string fullBkupPathAndFilename,
                                              Exception exception,
                                              long filesize,
                                              uint version);

        /// <summary>
        /// Raised only when the whole percentage rises, with values from 1 to 100.
        /// </summary>
        public delegate void ProgressDelegate(uint percentageComplete);

        /// <summary>
        /// Total records the progress percentage is measured against; while it is zero no progress
        /// is ever signalled.
        /// </summary>
        private int m_NumFileRecordsExpected = 0;
        private int m_NumFileRecordsRxed = 0;
        private int m_LastPercentage = 0;
        private ushort m_MsgId;
        private int m_ChannelId;
        /// <summary>
        /// Local index that receives the records; it also supplies the conflict numbers that set
        /// each new backup filename.
        /// </summary>
        private BackupIndex m_BkupIndex = null;
        private FileBkupDelegate m_SignalFileBkup = null;
        private ProgressDelegate m_SignalProgress = null;
        private ICommTxRxProxy m_Proxy = null;
        /// <summary>
        /// Used to decrypt file and registry records whose strings arrive encrypted.
        /// </summary>
        private ZalmeliaSecrets m_SecretData = null;
        private bool m_UnloadBkupIndexWhenComplete = false;
        /// <summary>
        /// Buffer for the file now arriving; FileStartCallback replaces it for each new file and dh
        /// disposes it.
        /// </summary>
        private Stream m_Stream = null;
        private bool m_NormalCompletion = false;
        /// <summary>
        /// Holds 60,000 (60*1000).
        /// </summary>
        private int m_PeerTxTimeout = 60*1000 ;
        private Thread m_EndTaskThread = null;
        private string m_BkupIndexFilename = null;
        private string m_BkupFilesPath;
        /// <summary>
        /// Shared by both callbacks: after either one throws, neither is invoked again for the rest
        /// of the task.
        /// </summary>
        private bool m_CallbackPreviouslyFailed = false;
        private ushort m_SessionId;
        /// <summary>
        /// Taken from the proxy in initialise and used as the wait limit for the registry GetFile
        /// call.
        /// </summary>
        private long m_PeerTimeout;
        /// <summary>
        /// While true, FileEndCallback treats the received file as registry data rather than file
        /// records.
        /// </summary>
        private bool m_GettingRegistry = false;
        private int m_NumRegistryRecordsReceived = 0;

        /// <summary>
        /// Pauses the proxy channel first and then the task, so no more data arrives on this
        /// channel while the task is paused.
        /// </summary>
        override public void Suspend(bool localCall)
        {
            if (null != m_Proxy)
            {
                m_Proxy.Suspend(m_ChannelId,localCall);
            };
            base.Suspend(localCall);
        }
        /// <summary>
        /// The same localCall flag is passed for both of the proxy's boolean arguments, then the
        /// task itself resumes.
        /// </summary>
        override public void Resume(bool localCall)
        {
            if (null != m_Proxy)
            {
                m_Proxy.Resume(m_ChannelId,
                               localCall,
                               localCall);
            };
            base.Resume(localCall);
        }
        /// <summary>
        /// Unlike Suspend, the task is stopped before the proxy channel is aborted.
        /// </summary>
        override public void Stop(bool localCall)
        {
            base.Stop(localCall);
            if (null != m_Proxy)
            {
                m_Proxy.Abort(m_ChannelId,
                              localCall);
            }
        }
        /// <summary>
        /// Reports suspended if either the proxy channel or the base task is suspended.
        /// </summary>
        override public bool Suspended
        {
            get
            {
                if (((null != m_Proxy) && m_Proxy.IsSuspended(m_ChannelId))
                    || base.Suspended)
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
        }
        /// <summary>
        /// Disposes and clears the current receive stream; a second call does nothing because the
        /// field is already null.
        /// </summary>
        private void dh()
        {
            if (m_Stream != null)
            {
                m_Stream.Dispose();
            };
            m_Stream = null;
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
        /// Must run before any transfer: it resets counters and flags and wires the proxy, and
        /// StartSession is called last so that callbacks only arrive once the handlers and state
        /// are in place.
        /// </summary>
        private void initialise(BackupIndex bkupIndex,
                                ZalmeliaSecrets secretData,
                                FileBkupDelegate fileBkupDelegate,
                                ProgressDelegate progressDelegate,
                                ICommTxRxProxy proxy,
                                int channelId,
                                ushort sessionId)
        {
            m_CallbackPreviouslyFailed = false;
            m_NumFileRecordsExpected = 0;
            m_NumFileRecordsRxed = 0;
            m_EndTaskThread = null;
            m_ChannelId = channelId;
            m_BkupIndex = bkupIndex;
            m_LastPercentage = 0;
            m_SecretData = secretData;
            m_Proxy = proxy;
            m_Stream = null;
            m_NormalCompletion = false;
            m_SessionId = sessionId;
            
            // Clearing both delegates first drops subscribers from any earlier run, leaving at
            // most the single delegate given here.
            m_SignalFileBkup = null;
            m_SignalProgress = null;

            if (null != fileBkupDelegate)
            {
                m_SignalFileBkup += fileBkupDelegate;
            }

            if (null != progressDelegate)
            {
                m_SignalProgress += progressDelegate;
            };

            // The fields above are already assigned when this throws, so a missing proxy leaves
            // the task partly reset but not subscribed.
            if (null == m_Proxy)
            {
                throw new ArgumentNullException("RxProxy not specified");
            };
            // Points the proxy at the backup files folder before any transfer begins.
            m_Proxy.SetFolder(m_BkupFilesPath);
            m_Proxy.FileStartCallback += new ICommRx.FileStartDelegate(FileStartCallback);
            m_Proxy.FileEndCallback += new ICommRx.FileEndDelegate(FileEndCallback);
            m_Proxy.PeerRxDelegate	+= new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);
            
            m_Proxy.Peer.PeerConnectionStatusDelegate += new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);
            // Clears the channel's state before the peer timeout is read and the session opens.
            m_Proxy.Reset(m_ChannelId);
            m_PeerTimeout = m_Proxy.PeerTimeout;
            
            TaskInitialised	= true;
            TaskStarted		= false;
            TaskCompleted	= false;

            m_Proxy.StartSession(m_ChannelId,
                                 m_SessionId);
        }
        /// <summary>
        /// Turns the buffered index file into records in the local index. An empty stream is a
        /// success that adds nothing. Any failure, including a callback that throws, is stored in
        /// m_LastException and returns false, and records already added stay in the index.
        /// </summary>
        private bool addFileRecords()
        {
            FileRecord fileRecord = null;
            string fullSrcPathAndFilename = null;
            string fullBkupPathAndFilename = null;
            bool retVal;


            Exception moredetailone = null;

            try
            {
                if (m_Stream.Length != 0)
                {
                    m_Stream.Seek(0, SeekOrigin.Begin);
                    FileRecord[] fileRecords
                        = (FileRecord[])StringUtils.BinDeserialize(m_Stream);

                    // Each record is processed in order, so a failure partway through stops the
                    // loop with the earlier records already counted and signalled.
                    foreach(FileRecord encryptedFileRecord in fileRecords)
                    {
                        FileRecord decryptedFileRecord = encryptedFileRecord;

                        // The bitmask test decides whether the strings need decrypting; unflagged
                        // records are used as they are.
                        if ((encryptedFileRecord.BkupAttributes
                             & FileRecord.BkupAttributeStringsEncrypted) != 0)
                        {
                            decryptedFileRecord = encryptedFileRecord.CloneDecrypted(m_SecretData);
                        };

                        //get the next backup filename from the new index
                        //then re-use it for the old one
                        fileRecord = m_BkupIndex.GetNextBackupFileRecord(decryptedFileRecord.SrcFilePath,
                                                                         decryptedFileRecord.SrcFilename);
                        // Copying the conflict numbers before SetGetBkupFilename makes the
                        // recomputed backup filename match a free slot in the local index.
                        decryptedFileRecord.FileConflictNum = fileRecord.FileConflictNum;
                        decryptedFileRecord.FolderConflictNum = fileRecord.FolderConflictNum;
                        decryptedFileRecord.BkupFilename = decryptedFileRecord.SetGetBkupFilename();
                        
                        fullSrcPathAndFilename = decryptedFileRecord.SrcFilePath + decryptedFileRecord.SrcFilename;
                        fullBkupPathAndFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, decryptedFileRecord);


                        if (!m_BkupIndex.AddBackupFileRecord(decryptedFileRecord,  
                                                             true,
                                                             null,
                                                             null))
                        {
                            throw new ZalmeliaException("Failed to add backup record to retrieved index");
                        };
                        

                        // The reported size is the BackupFileSize of the record as received,
                        // before decryption.
                        signalFileBkup(true,
                                       fullSrcPathAndFilename,
                                       fullBkupPathAndFilename,
                                       null,
                                       encryptedFileRecord.BackupFileSize,decryptedFileRecord.Version);
                        
                        m_NumFileRecordsRxed++;
                    };
                    // Progress is updated once per received batch, not once per record.
                    upDateProgress();
                }

                retVal = true;
            }
            catch (Exception ex)
            {
                moredetailone = ex;
                m_LastException = moredetailone;
                retVal = false;
            };

            return retVal;
        }
        /// <summary>
        /// Invokes the file callback unless it is unset or a callback has already failed. If the
        /// callback throws, the task is stopped, further callbacks are muted and the exception is
        /// rethrown to the caller; addFileRecords catches it.
        /// </summary>
        private void signalFileBkup(bool success,
                                    string fullSrcPathAndFilename,
                                    string fullBkupPathAndFilename,
                                    Exception exception,
                                    long filesize,
                                    uint version)
        {
            try
            {
                if ((null != m_SignalFileBkup) && !m_CallbackPreviouslyFailed)
                {
                    m_SignalFileBkup(success,
                                     fullSrcPathAndFilename,
                                     fullBkupPathAndFilename,
                                     exception,
                                     filesize,
                                     version);
                };
            }
            catch(Exception ex)
            {
                m_CallbackPreviouslyFailed = true; //prevenkt further failures
                m_LastException = ex;
                Stop();
                throw;
            };
        }
        /// <summary>
        /// Works like signalFileBkup for progress, sharing the same failure flag.
        /// </summary>
        private void signalProgress(uint percentageComplete)
        {
            try
            {
                if ((null != m_SignalProgress) && !m_CallbackPreviouslyFailed)
                {
                    m_SignalProgress(percentageComplete);
                }
            }
            catch(Exception ex)
            {
                m_CallbackPreviouslyFailed = true; //prevenkt further failures
                m_LastException = ex;
                Stop();
                throw;
            };
        }
        /// <summary>
        /// Ignores files for other channels or sessions; for this task it gives the proxy a new
        /// MemoryStream to write the incoming file into. The same result code is returned on every
        /// path.
        /// </summary>
        private IComm.PeerMsg.MsgResult FileStartCallback(IComm.ICommPeer peer,
                                                          int channelId,
                                                          IComm.PeerMsg msg)
        {
            IComm.PeerMsg.MsgResult rtnCode = IComm.PeerMsg.MsgResult.NoCopyToBuffer;
            
            if(channelId != m_ChannelId)
            {
                return (rtnCode);
            }
            if(msg.SessionId != m_SessionId)
            {
                return (rtnCode);
            }
            m_Stream = new MemoryStream();
            m_Proxy.SetCurrentStream(m_ChannelId, m_Stream);
            return (rtnCode);
        }
        /// <summary>
        /// Only files on this channel are handled; the session id is not checked here.
        /// </summary>
        private void FileEndCallback(ICommPeer peer,
                                     int channelId,
                                     string filename,
                                     ICommRx.FileRxResult result)
        {
            if (channelId != m_ChannelId)
            {
                return;
            };

            if (m_GettingRegistry)
            {
                // A failed registry transfer is only logged and does not stop the task, nor does a
                // false result from addRegistryRecords.
                if(result == ICommRx.FileRxResult.Success)
                {
                    addRegistryRecords();
                }
                else
                {
                    DiagHelper.LogMessage(DiagSeverity.Warning, "Failed to receive registry");
                }
            }
            else
            {
                if (result != ICommRx.FileRxResult.Success)
                {
                    // The new exception wraps any earlier m_LastException as its inner exception,
                    // so the earlier cause is kept.
                    m_LastException = new ZalmeliaException("FileEnd failed:" + result.ToString(),
                                                         ZalmeliaException.Type.NetComms,
                                                         m_LastException);
                    Stop(true);
                    return; // fail
                };

                // A file that ends without FileStartCallback having made a stream is skipped
                // without error.
                if (m_Stream != null)
                {
                    if (!addFileRecords())
                    {
                        //addfilerecprds will have filled m_lastexpection in
                        Stop(true);
                        return; // fail
                    };
                }
            };
            return;
        }
        /// <summary>
        /// Handles control messages only when both the channel and the session id match; these
        /// calls pass localCall false because the request comes from the peer.
        /// </summary>
        private void onCtrlMsg(ICommPeer peer,
                               int channelId,
                               PeerMsg msg)
        {
            if((channelId != m_ChannelId)
               || (msg.SessionId != m_SessionId))
            {
                return;
            };

            if(msg.MsgType == PeerMsg.Msg.CancelTaskCmd)
            {
                Stop(false);
            }
            else if(msg.MsgType == PeerMsg.Msg.PauseTaskCmd)
            {
                Suspend(false);
            }
            else if(msg.MsgType == PeerMsg.Msg.ResumeTaskCmd)
            {
                Resume(false);
            }
            else if(msg.MsgType == PeerMsg.Msg.EndTaskReq)
            {
                // The completion flag is set before the end thread starts, so NormalCompletion
                // already reads true while the task ends.
                m_NormalCompletion = true;
                ResumeNoMsging();

                // The end of the task runs on its own background thread rather than on the thread
                // that delivered this message.
                m_EndTaskThread = new Thread(new ThreadStart(endTask));
                m_EndTaskThread.Name = Name + "EndTask";
                m_EndTaskThread.IsBackground = true;
                m_EndTaskThread.Start();
            };
        }
        private void onPeerConnectionStatusChanaged(ICommPeer peer,
                                                    ICommPeer.PeerConnectionStatus status)
        {
            // Any status other than Connected counts as lost.
            if (status != ICommPeer.PeerConnectionStatus.Connected)
            {
                //unblock any blocked tx or rxs because there is no point any more
                m_Proxy.Resume(m_ChannelId,true, false);
                // Both directions of the channel and both the local and remote suspends of the
                // task are released.
                m_Proxy.Resume(m_ChannelId,false, false);
                base.Resume(false);
                base.Resume(true);
            };
        }
        private ICommCtrlMsg.TxResult sendTaskEndRespMsg(IComm.PeerMsg.MsgResult result,
                                                         long peerTimeout)
        {
            // The message id given here is replaced by peerSendMsg before sending.
            PeerMsg msg = new PeerMsg(PeerMsg.Msg.EndTaskResp,
                                      1,
                                      0);
            msg.DataSize = 0;
            msg.Result = result;
            return peerSendMsg(msg, (int)peerTimeout)	;
        }
        /// <summary>
        /// Stamps each outgoing message with the next id; m_MsgId is a ushort, so after 65535 it
        /// wraps to 0.
        /// </summary>
        private ICommCtrlMsg.TxResult peerSendMsg(PeerMsg msg,
                                                  int timeout)
        {
            msg.MsgId = m_MsgId++;			
            return m_Proxy.SendCtrlMsg(m_ChannelId, msg, true, timeout);
        }
        /// <summary>
        /// m_MsgId++ hands back the current value, so the id passed to the constructor and the one
        /// stamped by peerSendMsg are the same.
        /// </summary>
        ICommCtrlMsg.TxResult sendGetIndexMsg(IComm.PeerMsg.MsgResult result,
                                                         long peerTimeout)
        {
            PeerMsg msg = new PeerMsg(PeerMsg.Msg.GetIndexResp,
                                      m_MsgId, 
                                      0     );
            msg.DataSize = 0;
            msg.Result = result;
            return peerSendMsg(msg, (int)peerTimeout);
        }
	
        /// <summary>
        /// Computes whole-number progress and signals only when it rises. For example, 37 of 120
        /// expected records gives 3700 / 120 = 30, and signals 30 only if the last value signalled
        /// was below 30. Results above 100 are clamped to 100.
        /// </summary>
        private void upDateProgress()
        {
            int currentPercentage;

            
            int totalRecords = this.m_NumFileRecordsExpected;

            if(totalRecords > 0)
            {
                currentPercentage = (int)(this.m_NumFileRecordsRxed * 100) / totalRecords ;

                if(currentPercentage > 100)
                {
                    currentPercentage = 100;
                }

                if(currentPercentage > m_LastPercentage)
                {
                    m_LastPercentage = currentPercentage;
                    signalProgress((uint)currentPercentage);	
                };
            }
        }

        static private bool isDiskSpaceAvailable()
        {
            bool retVal;

            retVal = true;

            return retVal;
        }

        /// <summary>
        /// Sets the registry flag for the duration of the GetFile call so that FileEndCallback
        /// sends the file to addRegistryRecords; the finally clears it even when GetFile fails or
        /// the method throws.
        /// </summary>
        private bool getRegistry()
        {
            m_GettingRegistry = true;

            try
            {
                // Peers below major version 2 are treated as success with no registry to fetch.
                if (m_Proxy.Peer.PeerMajorVersion < 2)
                {
                    return (true);
                };
                ICommRx.GetFileResult result;
                ICommRx.GetFileResult fileRxResult;
                result = m_Proxy.GetFile(m_ChannelId, m_PeerTimeout, out fileRxResult);
                // A failed transfer throws with both result codes in the message, wrapping the
                // last stored exception.
                if (ICommRx.GetFileResult.Success != result)
                {
                    throw new ZalmeliaException("Failed to get registry file " + result.ToString() + ":" + fileRxResult.ToString(),
                                             m_LastException);
                };
                return (true);
            }
            finally
            {
                m_GettingRegistry = false;
            }
        }
        /// <summary>
        /// Deserializes the buffered registry file into a list of RegistryRecord and adds each one
        /// to the index, decrypting it first when it is flagged encrypted. An empty stream adds
        /// nothing. On any exception the cause goes to m_LastException and false is returned, with
        /// records already added left in place.
        /// </summary>
        private bool addRegistryRecords()
        {
            try
            {
                if (m_Stream.Length != 0)
                {
                    m_Stream.Seek(0, SeekOrigin.Begin);
                    System.Collections.Generic.List<RegistryRecord> registryRecords 
                        = (System.Collections.Generic.List<RegistryRecord>)StringUtils.BinDeserialize(m_Stream);

                    foreach (RegistryRecord encryptedRegistryRecord in registryRecords)
                    {
                        if (encryptedRegistryRecord.IsEncrypted)
                        {

                            RegistryRecord decryptedRegistryRecord = encryptedRegistryRecord.CloneDecrypted(m_SecretData);

                            m_BkupIndex.AddRegistryRecord(decryptedRegistryRecord);
                        }
                        else
                        {
                            m_BkupIndex.AddRegistryRecord(encryptedRegistryRecord);
                        };
                        // Counted whether or not the record needed decrypting.
                        m_NumRegistryRecordsReceived++;
                    };
                }

                return (true);
            }
            catch (Exception ex)
            {
                m_LastException = ex;
                return (false);
            };
        }
        /// <summary>
        /// Only the managed receive stream is released, and only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
			if( disposing )
			{
				// Release managed resources
                dh();
            }
		}
		public override sealed void Dispose()
		{
			//  Take yourself off the Finalization queue 
			//  to prevent finalization code for this object
			//  from executing a second time.
			
			Dispose(true);
            // Suppresses finalization after the stream has been released.
            GC.SuppressFinalize(this);
		}
    }
}

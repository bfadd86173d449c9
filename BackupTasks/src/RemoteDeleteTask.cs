using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using LocalCtrl;
using ZalvoRix;
using ElvaTor;
using IComm;


namespace BackupTasks
{
    /// <summary>
    /// Deletes files from the partner
    /// This could be deleting old file versions or complete file delete
    /// The allocated buddy is changed to remove the partner
    /// The condition to remove a file version is determined from the purge options (delete all, keep last version etc)
    /// The only exception is if the last version of a file (or versions with the same name and different cases) is to be 
    /// purged AND the 
    /// file exists and the LCF criteria is still met (ie the source file is not "deleted" by the user, or the source file does
    /// not meet the LCF (Local control file) criteria because it has been moved or the filename changed)
    /// then the purge is refused.
    /// </summary>
    public partial class RemoteDeleteTask : ZalmeliaThread
    {
        /// <summary>
        /// The default minimum number of records to send at once
        /// </summary>
        private static int DefaultMinRecordsBeforeSending = 50;


        //--- locals -------------------------------------------------------------------------------
        private ushort m_MsgId;
        private int m_ChannelId;
        private int m_MinRecordsBeforeSending;
        private int m_CurrentBuddy;           //used to set purge flag
        private long m_LastBuddyUpdateTime;  //used to limit frequency of buddy updates
        private BackupIndex m_BkupIndex;
        private BackupIndex m_LocalBkupIndex;
        private PurgeParams m_PurgeParams;
        private LcfGroup m_LcfGroup;
        private bool m_CalculateSizeOnly;
        private bool m_IsLocalIndex;

        public delegate void FileDeleteDelegate(FileProgress progress, FileFailReason reason, FileRecord fileRecord,
            String fullBkupPathAndFilename, String fullDestPathAndFilename, uint version, Exception exception);

        public enum FileFailReason
        {
            Success = 0,
            FailedToDeleteBackupFile = 1,
            FileRecordNotFound = 2,
            SendFailed = 3,
        }

        public enum FileProgress
        {
            Started = 0,
            Success = 1,
            Failed = 2,
            Warning = 3,
        }

        public delegate void FolderProgressDelegate(FolderProgress progress,
            FolderRecord folder, Exception exception);

        public enum FolderProgress
        {
            Started = 0,
            Success = 1,
            Failed = 2,
        }

        public delegate void ProgressDelegate(uint percentageComplete);


        private FileDeleteDelegate m_SignalFileProgress;
        private FolderProgressDelegate m_SignalFolderProgress;
        private ProgressDelegate m_SignalProgress;
        private ICommTxRxProxy m_Proxy;
        private ZalmeliaSecrets m_SecretData;
        /// <summary>
        /// Highest percentage already reported. The value reported to the caller only ever goes up,
        /// so a later folder with a smaller ratio is not reported.
        /// </summary>
        private Int64 m_LastPercentage;
        private bool m_UnloadBkupIndexWhenComplete;
        private List<FileRecord> m_SendRecordList;
        private List<FileRecord> m_EncryptedSendRecordList;
        private int m_PeerTimeout;
        private string m_BkupIndexFilename;
        private string m_BkupFilesPath;
        private string m_LocalBkupIndexFilename;
        /// <summary>
        /// Remote index and partner file store, as given to initialise. The local pair below is
        /// kept separately so its records can be updated too.
        /// </summary>
        private string m_LocalBkupFilesPath;
        /// <summary>
        /// Set once any progress delegate throws. After that no delegate is called again for the
        /// rest of the task.
        /// </summary>
        private bool m_CallbackPreviouslyFailed;
        private ushort m_SessionId;
        private Int32 m_NumFileRecords;
        private Int32 m_FilesExamined;

        /// <summary>
        /// The channel is suspended before the thread, so no further stream goes out while the
        /// worker thread is still running to its next CheckSuspend.
        /// </summary>
        public override void Suspend(bool localCall)
        {
            //just in case we have already started, ask the channel to suspend
            if(m_Proxy != null)
                m_Proxy.Suspend(m_ChannelId, localCall);

            //call base class to suspend the thread
            base.Suspend(localCall);
        }

        /// <summary>
        /// The same flag is passed for both channel arguments, which sets them together. The
        /// connection-loss handler sets them one at a time.
        /// </summary>
        public override void Resume(bool localCall)
        {
            //just in case we have already started, ask the channel to resume
            if(m_Proxy != null)
                m_Proxy.Resume(m_ChannelId, localCall, localCall);

            //call base class to resume the thread
            base.Resume(localCall);
        }

        /// <summary>
        /// Overridden stop method will end current operations and stop the thread
        /// </summary>
        /// <param name="localCall"></param>
        public override void Stop(bool localCall)
        {
            //call base class to stop thread
            base.Stop(localCall);

            //try to stop, if this fails, kill?
            if (m_BkupIndex != null)
                m_BkupIndex.AbortCurrentOperation();

            // The base stop comes first, so AbortRequested is already set when the index operation
            // and the channel are aborted. Loops that see the abort then exit instead of starting
            // new work.
            if (m_Proxy != null)
                m_Proxy.Abort(m_ChannelId, localCall);
        }

         /// <summary>
        /// OVerriden suspended property reports if the thread or the channel is suspended
        /// </summary>
        public override bool Suspended
        {
            // If the channel reports it is suspended, that wins over the thread state. The task
            // can be suspended by the partner even while the thread itself is running.
            get
            {
                //just in case we have already started, report channel's suspend
                if((m_Proxy != null) && (m_Proxy.IsSuspended(m_ChannelId)))
                    return true;

                //call base class to get its suspended state
                return base.Suspended;
            }
        }

        /// <summary>
        /// Initialise
        /// </summary>
        /// <param name="bkupIndexFilename">Remote backup index</param>
        private void initialise(bool separateThread, bool isBackgroundTask,
            bool isLocalIndex,
            String bkupIndexFilename, String bkupFilesPath, 
            String localBkupIndexFilename, String localBkupFilesPath, 
            String lcfFilename,
            bool calcSizeOnly, PurgeParams purgeParams, ZalmeliaSecrets secretData,
            FileDeleteDelegate fileDeleteDelegate, FolderProgressDelegate folderProgressDelegate,
            ProgressDelegate progressDelegate, 
            ICommTxRxProxy proxy, int channelId, int buddyId, int minRecordsPerTransmission, 
            ushort sessionId)
        {
            // The channel is marked active locally only for the length of setup. The finally block
            // clears it again whether setup succeeds or throws.
            try
            {
                m_BkupIndex = null;
                m_BkupIndexFilename = bkupIndexFilename;
                m_BkupFilesPath = bkupFilesPath;
                m_LocalBkupIndexFilename = localBkupIndexFilename;
                m_LocalBkupFilesPath = localBkupFilesPath;


                m_ChannelId = channelId;
                m_SessionId = sessionId;
                m_CurrentBuddy = buddyId;
                m_Proxy = proxy;
                // This dereferences the proxy, so a null proxy fails here with a
                // NullReferenceException. It never reaches the ArgumentNullException check below,
                // and the finally block then fails again on the same null.
                m_Proxy.SetLocalChannelState(channelId, true);
                m_Proxy.StartSession(m_ChannelId, m_SessionId);
                m_Proxy.Reset(m_ChannelId);
                // The peer timeout is read after the session starts and the channel is reset, and
                // it is truncated to int.
                m_PeerTimeout = (int)m_Proxy.PeerTimeout;

                m_LcfGroup = new LcfGroup(lcfFilename);

                m_CallbackPreviouslyFailed = false;
                m_LastPercentage = 0;
                m_SecretData = secretData;
                m_PurgeParams = purgeParams;
                m_CalculateSizeOnly = calcSizeOnly;
                m_IsLocalIndex = isLocalIndex;
                // Zero means use the default. For example, passing 0 sends batches of 50 records.
                if (minRecordsPerTransmission == 0)
                    m_MinRecordsBeforeSending = DefaultMinRecordsBeforeSending;
                else
                    m_MinRecordsBeforeSending = minRecordsPerTransmission;

                //establish ui callbacks
                if (fileDeleteDelegate != null)
                    m_SignalFileProgress += fileDeleteDelegate;
                if (folderProgressDelegate != null)
                    m_SignalFolderProgress += folderProgressDelegate;
                if (progressDelegate != null)
                    m_SignalProgress += progressDelegate;

                // Delegates are added with +=. Calling initialise twice on one instance would make
                // each callback fire twice.
                if (m_Proxy == null)
                    throw new System.ArgumentNullException("TxProxy not specified");

                m_SendRecordList = new List<FileRecord>();
                m_EncryptedSendRecordList = new List<FileRecord>();

                //register for peer messages control messages
                m_Proxy.PeerRxDelegate += new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);

                //register for connection status changed
                m_Proxy.Peer.PeerConnectionStatusDelegate += new IComm.ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);

                //flag thread as ready to run
                TaskInitialised = true;
                // The task is ready to run but not yet started or completed.
                TaskStarted = false;
                TaskCompleted = false;
            }
            finally
            {
                m_Proxy.SetLocalChannelState(m_ChannelId, false);
            }
        }

        #region private methods
        /// <summary>
        /// Called to send the current file record to the peer
        /// If there is a new filerecord to send, it encrypts it and adds it to the high level list of file records
        /// to be sent. When the list reaches the required minimum, all file records are flushed to the peer at once
        /// </summary>
        /// <param name="newFileRecord">the new file record</param>
        /// <param name="lastSendResult">the ICommTxRx send result</param>
        /// <returns>The ICommTxRx send result </returns>
        private ICommTx.SendFileResult sendRecordToPeer(FileRecord newFileRecord, out
            ICommTx.SendFileResult lastSendResult)
        {
            FileRecord encryptedFileRecord;
            string fileRecordSourceFilename;
            string bkupFileNameAndPath;
            
            FileRecord localIndexFileRecord = null;
            ICommTx.SendFileResult result = ICommTx.SendFileResult.Success;
            lastSendResult = ICommTx.SendFileResult.Success;

            // A null record means flush only. Nothing is added, and any buffered records are sent
            // whatever their count.
            if (newFileRecord != null)
            {
                //Encrypt the new record. This is done here so that if the sending of a data packet is retried, we do not
                //need to re-encrypt the records in the packet
                encryptedFileRecord = newFileRecord.CloneEncrypted(m_SecretData);

                //Add to the list of encrypted records to send
                m_EncryptedSendRecordList.Add(encryptedFileRecord);

                //add the new record to the unencrypted list of records to flag later
                m_SendRecordList.Add(newFileRecord);
            }

            //If we already have the minimum records or will have after this one, send them all to the peer
            if ((m_EncryptedSendRecordList.Count >= m_MinRecordsBeforeSending) || 
                ((m_EncryptedSendRecordList.Count > 0) && (newFileRecord == null)))
            {
                // The whole encrypted batch goes as one BinaryFormatter stream, an array of
                // FileRecord, so the partner must deserialize the same type.
                FileRecord[] encryptedFileRecArray = m_EncryptedSendRecordList.ToArray();
                MemoryStream sendStream = new MemoryStream();

                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize(sendStream, encryptedFileRecArray);
                // The send waits while the task is suspended and is skipped on abort. When it is
                // skipped, both lists keep their records.
                CheckSuspend();

                if (AbortRequested)
                    return ICommTx.SendFileResult.OperationAborted;
                result = m_Proxy.SendStream(m_ChannelId, sendStream, null, out lastSendResult);
                // The encrypted list is cleared even when the send fails, so a failed batch is not
                // sent again.
                m_EncryptedSendRecordList.Clear();
                
                //signal sent and flag files as sent
                foreach(FileRecord fileRecord in m_SendRecordList)
                {
                    bkupFileNameAndPath = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
                    fileRecordSourceFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;

                    signalFileProgress(FileProgress.Started, FileFailReason.Success, fileRecord, 
                        bkupFileNameAndPath, fileRecordSourceFilename, 
                        fileRecord.Version, null);

                    // On a failed send, every record of the batch gets Started and Failed, and
                    // is dropped when the list is cleared.
                    if (result != ICommTx.SendFileResult.Success)
                    {
                        signalFileProgress(FileProgress.Failed, FileFailReason.SendFailed, fileRecord,
                            bkupFileNameAndPath, fileRecordSourceFilename, 
                            fileRecord.Version, null);
                        continue;
                    }

                    // In the local index the partner is taken off the record's buddy list. In the
                    // remote index the record is marked removed instead.
                    if (m_IsLocalIndex)
                        fileRecord.RemoveFromBuddyList((uint)m_CurrentBuddy);
                    else
                    {
                        fileRecord.BkupAttributes |= FileRecord.BkupAttributeRemoved;
                        fileRecord.IsUnavailable = true;
                    }

                    //update file record's date for incremental update
                    m_BkupIndex.AddBackupFileRecord(fileRecord, true);

                    // For a remote index, the same version is looked up in the local index by
                    // source path and version, and the partner is removed from its buddy list
                    // there too. This keeps both indexes in step.
                    if (!m_IsLocalIndex && m_LocalBkupIndex != null)
                    {
                        localIndexFileRecord = null;
                        m_LocalBkupIndex.GetFileDataVersion(fileRecordSourceFilename,
                            fileRecord.Version, out localIndexFileRecord);
                        if (localIndexFileRecord != null)
                        {
                            localIndexFileRecord.RemoveFromBuddyList((uint)m_CurrentBuddy);
                            m_LocalBkupIndex.AddBackupFileRecord(localIndexFileRecord, true);
                        }
                    }

                    signalFileProgress(FileProgress.Success, FileFailReason.Success, fileRecord,
                        bkupFileNameAndPath, fileRecordSourceFilename,
                        fileRecord.Version, null);
                }

                m_SendRecordList.Clear();
            }

            return result;
        }

        /// <summary>
        /// Flush all pending record sends
        /// This is usually called just before the backup process is about to exit.
        /// </summary>
        private void sendFinalRecords()
        {
            ICommTx.SendFileResult result, lastSendResult;
            
            //passing null record will cause the buffered records to be sent, no matter which the count.
            result = sendRecordToPeer(null, out lastSendResult);

            if (result != ICommTx.SendFileResult.Success)
                throw new ZalmeliaException("Failed to send final folder details " +
                    " :" + result.ToString() + ":" + lastSendResult.ToString(),
                    ZalmeliaException.Type.Fatal, m_LastException);
        }

        /// <summary>
        /// Update percentage complete by the number of files examined as a percentage of the
        /// number of file records in the backup index.
        /// </summary>
        private void upDateProgress()
        {
            int percentDone;
            Int64 thisPercentage;

            if (m_NumFileRecords > 0)
            {
                // The multiply is done before the divide to keep integer precision. For example,
                // 37 files of 120 gives 3700 / 120 = 30 percent.
                percentDone = (m_FilesExamined * 100) / m_NumFileRecords;

                // This cap is needed because skipped subfolders add their whole file count to the
                // examined total, which can push it past the folder's own count.
                if (percentDone > 100)
                    percentDone = 100;

                thisPercentage = percentDone;

                if (thisPercentage > m_LastPercentage)
                {
                    m_LastPercentage = thisPercentage;
                    signalProgress((uint)percentDone);
                }
            }
        }

        /// <summary>
        /// Signal file task progress to the caller, via the delegates.
        /// </summary>
        /// <param name="progress">task progress</param>
        /// <param name="reason">Failre reason if failed</param>
        /// <param name="fileRecord">affected file record</param>
        /// <param name="fullBkupPathAndFilename">full path and filename in the backup store</param>
        /// <param name="fullSrcPathAndFilename">full path and filename on the source system</param>
        /// <param name="version">whether versioned, plus version</param>
        /// <param name="exception">Last exception which caused the file task failure</param>
        private void signalFileProgress(FileProgress progress, FileFailReason reason, FileRecord fileRecord,
            string fullBkupPathAndFilename, string fullSrcPathAndFilename, uint version, Exception exception)
        {
            // The three signal methods behave the same way. A throwing callback marks all
            // callbacks failed, stops the task and rethrows to the caller.
            try
            {
                if ((m_SignalFileProgress != null) && (!m_CallbackPreviouslyFailed))
                    m_SignalFileProgress(progress, reason, fileRecord, 
                        fullBkupPathAndFilename, fullSrcPathAndFilename, 
                        version, exception);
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
        /// Signal folder task progress to the caller, via the delegates.
        /// </summary>
        /// <param name="progress">task progress</param>
        /// <param name="folder">The Folder being processed</param>
        /// <param name="exception">Last exception which caused the file task failure</param>
        private void signalFolderProgress(FolderProgress progress, 
            FolderRecord folder, Exception exception)
        {
            try
            {
                if ((m_SignalFolderProgress != null) && (!m_CallbackPreviouslyFailed))
                    m_SignalFolderProgress(progress, folder, exception);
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
        /// Signal progress to the caller, via the delegate
        /// </summary>
        /// <param name="percentageComplete">Percentage complete, 0 to 100</param>
        private void signalProgress(uint percentageComplete)
        {
            try
            {
                if ((m_SignalProgress != null) && (!m_CallbackPreviouslyFailed))
                    m_SignalProgress(percentageComplete);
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
        /// This method is called whenever the comms stack receives a control message from the remote partner.
        /// 
        /// We look out for Stop, Suspend and Resume messages, and action them.
        /// </summary>
        /// <param name="peer">the Peer inbound message is destined for</param>
        /// <param name="channelId">The Channel Id the message is destined for</param>
        /// <param name="msg">the control message</param>
        private void onCtrlMsg(ICommPeer peer, int channelId, PeerMsg msg)
        {
            // Messages for other channels or older sessions are ignored, so a stale Stop cannot
            // end this task.
            if ((channelId == m_ChannelId) && (msg.SessionId == m_SessionId))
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
            }
        }

        private void onPeerConnectionStatusChanaged(ICommPeer peer, ICommPeer.PeerConnectionStatus status)
        {
            // On any state other than Connected, every suspend is lifted on both channel flags and
            // both thread flags. A waiting CheckSuspend then returns instead of blocking on a
            // partner that has gone away.
            if (status != ICommPeer.PeerConnectionStatus.Connected)
            {
                //set signted and outbound states for Channel, and outbound for thread
                m_Proxy.Resume(m_ChannelId, true, false);
                m_Proxy.Resume(m_ChannelId, false, false);
                base.Resume(false);
                base.Resume(true);

            }
        }


        /// <summary>
        /// The record count goes in Param1, which is unsigned, so a negative count would wrap.
        /// </summary>
        private bool sendDeleteStartMsg(IComm.PeerMsg.MsgResult result, long peerTimeout, int numFileRecords)
        {
            PeerMsg msg = new PeerMsg(PeerMsg.Msg.DeleteStart, m_MsgId, 0);
            msg.DataSize = 0;
            msg.Result = result;
            msg.Param1 = (uint)numFileRecords; //Start msg requires number of file records to process
            return peerSendMsg(msg, (int)peerTimeout);
        }

        private bool peerSendMsg(IComm.PeerMsg msg, int timeout)
        {
            // The message id is taken from the counter and then incremented, so each send gets a
            // new id.
            msg.MsgId = m_MsgId++;

            if(m_Proxy.SendCtrlMsg(m_ChannelId, msg,
                true, timeout) == IComm.ICommCtrlMsg.TxResult.Ok)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called to delete files which are not specified in the LCF
        /// The function searches the whole backup index for all specified includes and flags them for deletion
        /// </summary>
        private bool parseFolder(FolderRecord folderRecord)
        {
            bool result = false;
            String path;
            PathData pathData;

            // skip all top level folders as they will never be included
            if (folderRecord.ParentName == ".")
                path = folderRecord.SubfolderName;
            else
                path = folderRecord.ParentName + folderRecord.SubfolderName;

            pathData = m_LcfGroup.GetPathData(path); 

            // When the LCF lists files to delete, a folder is searched if it or anything under it
            // is included. When the LCF lists files to keep, it is searched if anything could be
            // excluded.
            if (!m_PurgeParams.LcfSpecifiesFilesToKeep) //if LCF says to keep excluded, look for includes or wildcards
            {
                if (pathData.IsIncluded ||
                    pathData.HasIncludedSubfolders ||
                    pathData.HasIncludedFiles ||
                    pathData.HasIncludedWildcards)
                {
                    result = true;
                }
            }
            else //if LCF says to keep included, look for excludes or wildcards
            {
                if (!pathData.IsIncluded ||  //deliberate remove
                     pathData.HasExcludedSubfolders || //subfolder removed, but is included, so looking to remove this properly
                     pathData.HasExcludedFiles ||
                     pathData.HasExcludedWildcards || //explicit wildcard rules
                     pathData.HasIncludedWildcards) // to cover wildcard.01.*
                {
                    result = true;
                }
            }
            return result;
        }

        private void deleteFilesUsingBackupIndex()
        {
            // find all includes in lcf
            // for each included folder, mark all non included files for deletion - this may include a subdir which is removed
            // purge all backup versions of a file if !( maxage || mindays) && (flagged for deletion)
            // if file has been deleted, and daysincebackup > purgedays && purgedays!=0
            // send flagged records
            UInt32 numFolders = 0;
            
            // UInt16.MaxValue is the maximum number of folders returned, so a folder with more
            // entries than that is only partly examined.
            List<FolderRecord> folderList = m_BkupIndex.GetFoldersInFolder(".", UInt16.MaxValue, ref numFolders, null);

            foreach(FolderRecord folder in folderList)
            {
                // Progress is counted per top-level folder. The percentage resets for each one,
                // but the reported value never drops back because m_LastPercentage is never reset.
                m_NumFileRecords = (Int32)folder.FileCount;
                m_FilesExamined = 0;

                if (parseFolder(folder))
                    if (!examineFolder(folder))
                        return; //folder examination was aborted
            }
            sendFinalRecords();
            
        }

        private void deleteFilesUsingLCFGroup(LcfGroup lcfGroup)
        {
            FileRecord fileRecord = null;
            FileRecord versionedFileRecord = null;
            FolderRecord folderRecord = null;
            FolderRecord lastFolderRecord = null;

            versionedFileRecord = null;
            folderRecord = null;
            SortedList<uint, LocalCtrlFile> lcfList = lcfGroup.LcfList;

            // The total is included files plus included versioned files across all LCFs. It
            // matches the increments made in the two loops below.
            m_NumFileRecords = lcfGroup.IncludedFileListCount() +  lcfGroup.IncludedVersionedFileListCount();
            m_FilesExamined = 0;

            foreach (KeyValuePair<uint, LocalCtrlFile> pair in lcfList)
            {
                LocalCtrlFile lcfData = lcfList[pair.Key];

                foreach (string filename in lcfData.IncludedFiles)
                {
                    // Version 0 is used for plain included files. deleteFile is then given 0 so it
                    // works out itself which versions to purge.
                    if (m_BkupIndex.GetFileData(filename, 0, out fileRecord) &&
                       m_BkupIndex.GetFolder(fileRecord.SrcFilePath, out lastFolderRecord))
                    {
                        // A false result from deleteFile means an abort. The method returns
                        // without flushing, as in the index-driven path.
                        if (!deleteFile(fileRecord, lastFolderRecord, 0))
                            return; //delete failure so return.
                    }
                    else
                    {
                        // A missing file or folder is only a warning and processing goes on. The
                        // record is null, and the name is used for both paths.
                        signalFileProgress(FileProgress.Warning, 
                            FileFailReason.FileRecordNotFound,
                            null, filename, filename, 0, 
                            new ZalmeliaException("Requested file not present on partner"));
                    }

                    m_FilesExamined++;
                    upDateProgress();
                }

                foreach (VersionedFilename filename in lcfData.IncludedVersionedFiles)
                {
                    if (m_BkupIndex.GetFileDataVersion(filename.Filename, 
                        filename.Version, out versionedFileRecord) &&
                       m_BkupIndex.GetFolder(versionedFileRecord.SrcFilePath, out folderRecord))
                    {
                        if (!deleteFile(versionedFileRecord, folderRecord, versionedFileRecord.Version))
                            return; //delete failure so return.
                    }
                    else
                    {
                        signalFileProgress(FileProgress.Warning, 
                            FileFailReason.FileRecordNotFound,
                            null, filename.Filename, filename.Filename, 
                            0, new ZalmeliaException("Requested file not present on partner"));
                    }

                    m_FilesExamined++;
                    upDateProgress();
                }
            }

            sendFinalRecords();
        }

        /// <summary>
        /// Determines whether the file can be deleted by examining the LCF
        /// If the file is included and the purge params specify to keep included, load purges
        /// If the file is excludes and the purge params specify to keep excluded, load purges
        /// This routine returns false if the operation is aborted.
        /// </summary>
        /// <param name="fileRecord">file record to purge</param>
        /// <returns>false if operation aborted</returns>
        private bool deleteFileIfAllowed(FileRecord fileRecord, FolderRecord folderRecord)
        {
            PurgeParams purgeParams;
            string fullSourceFilename;
            bool included;

            //construct source filename
            fullSourceFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;

            //check if LCF says to include it
            included = m_LcfGroup.IsFileIncluded(fullSourceFilename);
            purgeParams = m_PurgeParams;

            //if LCF says keep included, and is not and not Calc size... OR
            //if LCF says keep excluded, and is and not Calc size
            if( (m_PurgeParams.LcfSpecifiesFilesToKeep && !included) ||
                (!m_PurgeParams.LcfSpecifiesFilesToKeep && included))
            {
                if (!deleteFile(fileRecord, folderRecord, 0))
                    return false;
            }

            return !AbortRequested;
        }

        /// <summary>
        /// This method is responsible for examining a folder record and determining which files should and should not be 
        /// marked for deletion
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private bool examineFolder(FolderRecord folder)
        {
            String path;
            uint numFilesFound = 0;
            
            FolderRecord subFolder = null;
            FileRecord fileRecord = null;
            List<FolderRecord> subFolderList = null;
            List<FileRecord> fileRecordList = null;

            Exception caughtException = null;
            bool retVal = true;

            CheckSuspend();
            if (AbortRequested)
                return false;

            try
            {
                signalFolderProgress(FolderProgress.Started, folder, null);
                
                if (String.Compare(folder.ParentName, ".") == 0)
                    path = folder.SubfolderName;
                else
                    path = folder.ParentName + folder.SubfolderName;

                uint numSubfolders = 0;
                // The subfolders are handled before the files of this folder, depth first.
                subFolderList = m_BkupIndex.GetFoldersInFolder(path, UInt16.MaxValue, ref numSubfolders,
                    null);

                //Examine any sub folders
                if (subFolderList != null)
                {
                    if (numSubfolders != 0)
                    {
                        foreach (FolderRecord subfolderRecord in subFolderList)
                        {
                            // note unlike CalculateBackupSizes, we dont check parent.
                            // The recursion is a bad approach but it means finding the fileRecords
                            // is signific ntly fster. If we decide to keep it then we need to speed up the search
                            // for fileRecords to not need second level recursion for every folder examined
                            if (parseFolder(subfolderRecord))
                            {
                                subFolder = subfolderRecord;

                                retVal = examineFolder(subFolder);

                                if (retVal == false)
                                    return false;

                            }
                            else
                            {
                                // Skipped subfolders still count toward progress, using their
                                // whole file count.
                                m_FilesExamined += (int)subfolderRecord.FileCount;
                                upDateProgress();
                            }
                        }
                    }
                }

                // check files in this folder in the back up index
                fileRecordList = m_BkupIndex.GetFilesInFolder(path, UInt16.MaxValue, ref numFilesFound, 
                    null, FileRecord.BkupAttributeRemoved);
                
                // test to see if the files should be included
                foreach (FileRecord fileRecordListFileRecord in fileRecordList)
                {
                    CheckSuspend();
                    if(AbortRequested)
                        return false;

                    fileRecord = fileRecordListFileRecord;
                    if (!deleteFileIfAllowed(fileRecord, folder))
                        return false;

                    m_FilesExamined++;
                    upDateProgress();
                }
            
                signalFolderProgress(FolderProgress.Success, folder, null);
 
                return !AbortRequested;
            }
            catch (Exception e)
            {
                caughtException = e;
                signalFolderProgress(FolderProgress.Failed, folder, caughtException);
            }
            return !AbortRequested;
        }

        /// <summary>
        /// Called to mark the specified remote file for removal, using the combination of parameters passed to it.
        /// The parameter passed plus the retention period and number of versions specified when this thread was
        /// initialised makes a decision as to whether the file can be purged. 
        /// 
        /// If the file version can be flagged, the input file version record is modified, and flagged.
        /// The modified file version record is sent to the remote peer, and then the local backup index flagged
        /// so that future incremental updates will send this new record
        /// 
        /// This method must be called for each version of the file (the backup index contains a list of all versions of
        /// a file). This is implicit since for each file, we iterate through all the records, and for each version of
        /// each file we call this method).
        /// 
        /// If for whatever reason the file cannot be flagged for removal, an exception is thrown by the relevant methods.
        /// This thrown exception is not thrown up to the calling routine (that may cause the thread to unexpectedly 
        /// terminate) the exception is 
        /// caught and stored for later retrieval in LastException. 
        /// The return value of this method is false if the operation was aborted.
        /// </summary>
        /// <param name="fileRecord">The filerecord to operate on</param>
        /// <param name="folderRecord">The folder holding the file</param>
        /// <param name="version">version of the file, else 0</param>
        /// <returns></returns>
        private bool deleteFile(FileRecord fileRecord, FolderRecord folderRecord, uint version)
        {
            int i;
            string fullSourceFilename = null;
            bool purge;
            List<FileRecord> fileBackups;
            Exception exceptionCaught = null;
            int start;

            CheckSuspend();
            if(AbortRequested)
                return false;

            // get the file and all backups
            fileBackups = m_BkupIndex.GetFileBackupVersions(fileRecord, false);

            /// Sort out the starting version if the fileversion was not passed, but need to remove someversions
            /// eg remove all except the last 1, or remove all except the first 3.
            /// assumption : now we have made sure there is atleast 1 version of the file to be purged (as it is (havent yet)
            /// only chosen to be purged based on name, no regard for backup profiles
            /// loop max of pruge count from the list we got. This assumes the list is smallest version first
            /// 
            /// exception: if this is the last version of the file, then we need to test the LCF to see if this file should
            /// be included or excluded. We also only purge the last version of the file if the file is NOT found (ie deleted?)
            /// so we test for the existance here too
            ///

            // note start is the highest backup version we need to remove
            // purgeparams is used to limit the number of versions we allow
            start = fileBackups.Count - 1;
            if (start >= 0)
            {
                // Starting from the newest entry, the scan moves back until it finds a version
                // that both the time rule and the deleted-file rule allow. That version and every
                // older one are then candidates. For example, with 4 versions where only the two
                // oldest are old enough, start becomes 1.
                while (!m_PurgeParams.CanPurgeBasedOnTime(fileBackups[start]) ||
                       !m_PurgeParams.CanPurgeBasedOnDeletedFlag(fileBackups[start]))
                {
                    start--;
                    if(start < 0)
                        break;
                }
            }

            // The loop assumes the list runs oldest first, so it removes from the newest allowed
            // version back to the oldest. When a version is given, only that version is removed.
            for (i = start; i >= 0; i--)
            {
                CheckSuspend();
                if (AbortRequested)
                    return false;
                if (!m_PurgeParams.CanDeleteBasedOnSpecifiedVersion(fileBackups[i], version))
                    continue;
                try
                {
                    if (m_IsLocalIndex)
                    {
                        // In the local index, versions already off this partner's buddy list are
                        // skipped. In the remote index, versions already marked removed are
                        // skipped.
                        if (!fileBackups[i].IsInBuddyList((uint)m_CurrentBuddy))
                            continue;
                    }
                    else
                    {
                        //if any version is already marked deleted, so nothing more to do
                        if ((fileBackups[i].BkupAttributes & FileRecord.BkupAttributeRemoved) != 0)
                            continue;
                    }
                
                    // In size-only mode nothing is sent or flagged. Only the LCF size totals are
                    // updated.
                    if (!m_CalculateSizeOnly)
                    {
                        //ok we've done any checks we can. Send to remote.
                        ICommTx.SendFileResult result, lastResult;
                        result = sendRecordToPeer(fileBackups[i], out lastResult);
                        if (result != ICommTx.SendFileResult.Success)
                        {
                            // The throw is caught just below and stored in m_LastException. The
                            // loop then goes on to the older versions instead of stopping.
                            throw new ZalmeliaException("Failed to send records to peer " +
                                        result.ToString() + " " + lastResult.ToString(),
                                        ZalmeliaException.Type.Fatal, m_LastException);
                        }

                        //flag remote file as deleted :
                        if (!m_IsLocalIndex && !m_SendRecordList.Contains(fileBackups[i]))
                        {
                            // Only a record already sent is flagged and written back here. One
                            // still queued is flagged when its batch is sent successfully.
                            fileBackups[i].IsRemoved = true;
                            fileBackups[i].IsUnavailable = true;
                            //update file record's date for incremental update
                            m_BkupIndex.AddBackupFileRecord(fileBackups[i], true);
                        }
                    }

                    fullSourceFilename = fileRecord.SrcFilePath + fileRecord.SrcFilename;
                    // The size comes from each version's own record.
                    m_LcfGroup.UpdateLcfSizesIfFileIncluded(fullSourceFilename, 
                        fileBackups[i].BackupFileSize, true, false);
                }
                catch (Exception e)
                {
                    exceptionCaught = e;
                    m_LastException = exceptionCaught;
                }
            } //end for each filerecord to delete

            return !AbortRequested;
        }
        #endregion
    }
}

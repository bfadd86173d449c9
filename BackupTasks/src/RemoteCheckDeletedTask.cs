/*
 * Runs as a task thread that sends a peer the index records of deleted or re-written file
 * versions, so the peer can learn what has changed since it was last updated. EntryPoint relies on
 * the proxy, channel, session and callbacks set by initialise. It opens the backup index and reads
 * the time of this buddy's last successful run. It then sends the peer a count of deleted files,
 * waits for a response, and calls searchIndex. searchIndex walks the folder tree recursively
 * through sendFileRecords, and sendRecordsToPeer buffers the matching records in batches. On
 * success the run stores the current time for the next run, then closes with an EndTask handshake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Runtime.Serialization.Formatters.Binary;
using ElvaTor;
using IComm;
using ZalvoRix;
using static BackupTasks.TaskMessages;

namespace BackupTasks
{
  public partial class RemoteCheckDeletedTask : ZalmeliaThread
  {
    public delegate void ProgressDelegate(uint percentageComplete);

    /// <summary>
    /// Reports each file record sent, giving the source path, the computed backup file path, its
    /// backup size and its version.
    /// </summary>
    public delegate void FileBkupDelegate(FileProgress success, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize, uint version);
    public enum FileProgress
    {
      Started,
      Success,
      Failed
    };

    public delegate void FolderBkupDelegate(FolderProgress progress, string folder, Exception exception);
    public enum FolderProgress
    {
      Started,
      Success,
      Failed
    };

    private ushort m_MsgId;
    private int m_ChannelId;
    /// <summary>
    /// Sets how many records sendRecordsToPeer buffers before it sends a batch. A zero passed to
    /// initialise selects DefaultMinRecordsBeforeSending.
    /// </summary>
    private int m_MinRecordsBeforeSending;
    private static int DefaultMinRecordsBeforeSending = 50;

    private int m_CurrentBuddy;
    /// <summary>
    /// Holds the UTC tick count of the last successful run for this buddy. Only records written
    /// after this time are sent, so a value of 0 lets through any record with a nonzero write time.
    /// </summary>
    private Int64 m_LastBuddyUpdateTime;
    /// <summary>
    /// When set, file versions are no longer skipped just because they are missing from the current
    /// buddy's list.
    /// </summary>
    private bool m_DontCheckBuddyList;

    #region Callback delegates
    private BackupIndex m_BkupIndex;
    private FileBkupDelegate m_SignalFileBkup;
    private FolderBkupDelegate m_SignalFolderBkup;
    private ProgressDelegate m_SignalProgress;
    #endregion Callback delegates

    private ICommTxRxProxy m_Proxy;
    private ZalmeliaSecrets m_SecretData;

    /// <summary>
    /// Holds the highest percentage reported so far. It starts at -1 so that the first report, 0,
    /// always gets through.
    /// </summary>
    private long m_LastPercentage;
    /// <summary>
    /// Buffers records across calls to sendRecordsToPeer until a batch is full or a final flush is
    /// requested.
    /// </summary>
    private List<FileRecord> m_SendRecordList;
    private Int32 m_PeerTimeout;

    private String m_BkupIndexFilename;
    private String m_BkupFilesPath;

    /// <summary>
    /// Once any callback throws, all three kinds of callback are suppressed for the rest of the
    /// task.
    /// </summary>
    private bool m_CallbackPreviouslyFailed;
    private UInt16 m_SessionId;
    
    /// <summary>
    /// Holds the sum of DeletedFileCount over the top-level folders. It is sent to the peer and
    /// used as the denominator for progress.
    /// </summary>
    private int m_NumFileRecords;
    private int m_NumFileRecordsTxed;

    public override void EntryPoint()
    {
      PeerMsg msg = null;
      PeerMsg expectedMsg;

      FolderRecord curDir = null;

      try
      {
        upDateProgress(0);
        DiagHelper.LogMessage(DiagSeverity.Activity, "Task started: " + m_Name);

        if (m_Proxy != null)
        {
          m_Proxy.SetLocalChannelState(m_ChannelId, true);
        }

        if (m_SecretData != null)
        {
          m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, m_SecretData);
        }
        else
        {
          m_BkupIndex = BackupIndex.OpenBackupIndexObject(m_BkupIndexFilename, m_BkupFilesPath, false, ZalmeliaSecrets.Default());
        }

        // Reads the registry record that a successful run writes in the finally block below, using
        // the same key and the current buddy id.
        List<RegistryRecord> rr = m_BkupIndex.GetRegistryRecords(4608u, (uint)m_CurrentBuddy, 0);

        m_LastBuddyUpdateTime = 0;
        if (rr.Count == 1)
        {
          // Rebuilds the stored time from 8 little-endian bytes, the reverse of the encoding used
          // in the finally block. For example, Data[0]=0x10 and Data[1]=0x01 with the rest zero
          // gives 0x0110, which is 272. With zero or several records found, the time stays 0.
          for (int i = 0; i < 8; i++)
          {
            m_LastBuddyUpdateTime = (((Int64)rr[0].Data[i]) << (i * 8)) + m_LastBuddyUpdateTime;
          }
        }

        m_NumFileRecords = 0;
        foreach (FolderRecord topDir in m_BkupIndex.GetFoldersInFolder(".", null))
        {
          m_NumFileRecords += (int)topDir.DeletedFileCount;
        }
        // The peer learns the expected record count before any records arrive. A send failure
        // aborts the run through the catch below.
        ICommCtrlMsg.TxResult commsRes = sendCheckDeletedMsg(PeerMsg.MsgResult.Ok, m_PeerTimeout, m_NumFileRecords);
        if (commsRes != ICommCtrlMsg.TxResult.Ok)
        {
          throw new ZalmeliaException("RemoteCheckDeleted send CheckDeletedStartMsg failed: " + commsRes.ToString(), ZalmeliaException.Type.Comms, m_LastException);
        }

        PeerMsg.Msg[] msgs = { PeerMsg.Msg.CheckDeletedResp };
        // Blocks until the peer answers with CheckDeletedResp. A failed wait, a missing message or
        // a non-Ok result each become an exception.
        ICommCtrlMsg.RxResult msgRes = m_Proxy.WaitForMsg(m_ChannelId, msgs, (int)m_PeerTimeout, out msg, true);
        if (msgRes != ICommCtrlMsg.RxResult.Ok)
        {
          if (msg == null)
          {
            throw new ZalmeliaException("RemoteCheckDeletedTask wait for CheckDeletedResp failed: " + msgRes.ToString(), ZalmeliaException.Type.Comms, m_LastException);
          }
          else
          {
            throw new ZalmeliaException("RemoteCheckDeletedTask wait for CheckDeletedResp failed: " + msgRes.ToString() + ":" + msg.Result.ToString(), ZalmeliaException.Type.Comms, m_LastException);
          }
        }
        else
        {
          if (msg == null)
          {
            throw new ZalmeliaException("RemoteCheckDeletedTask wait for CheckDeletedResp failed: No msg received", ZalmeliaException.Type.Comms, m_LastException);
          }
          if (msg.Result != PeerMsg.MsgResult.Ok)
          {
            throw new ZalmeliaException("RemoteCheckDeletedTask wait for CheckDeletedResp failed: Msg Result: " + msg.Result.ToString(), m_LastException);
          }
        }

        if (msg.MsgType == PeerMsg.Msg.CheckDeletedResp)
        {
          // Reads the response body only when it carries data. If the peer's last import is newer
          // than the stored time, the time is reset to 0 and buddy-list filtering is turned off,
          // so every qualifying deleted or re-written version is resent.
          if (msg.DataSize != 0)
          {
            CheckDeletedRespMsg crm = (CheckDeletedRespMsg)StringUtils.BinDeserialize(msg.Buffer);
            if (crm.LastImportTime > m_LastBuddyUpdateTime)
            {
              m_LastBuddyUpdateTime = 0;
              m_DontCheckBuddyList = true;
            }
          }
          searchIndex();
        }
      }
      catch (Exception ex)
      {
        // Errors are kept in m_LastException rather than rethrown. The finally block uses it to
        // decide whether to save the time and whether to send EndTask.
        m_LastException = ex;
      }
      finally
      {
        try
        {
          if (m_Proxy != null)
          {
            m_Proxy.SetLocalChannelState(m_ChannelId, false);
          }

          upDateProgress(100);

          // The time is saved only after an error-free run, so a failed run leaves the old time
          // and its records are offered again next time. The UTC ticks are split into 8 bytes,
          // least significant first.
          if (m_LastException == null)
          {
            DateTime time = DateTime.Now.ToUniversalTime();
            Int64 currentTimeTicks = time.Ticks;

            Byte[] curentTimeBytes = new Byte[8];
            for (int i = 0; i < 8; i++)
            {
              curentTimeBytes[i] = (Byte)((currentTimeTicks >> (i * 8)) & 0xFF);
            }

            RegistryRecord rr = new RegistryRecord(4608u, (uint)m_CurrentBuddy, 0, curentTimeBytes);
            m_BkupIndex.AddRegistryRecord(rr);
          }

          if (m_BkupIndex != null)
          {
            try
            {
              BackupIndex.ReleaseBackupIndexObject(m_BkupIndex);
              m_BkupIndex = null;
            }
            catch (Exception)
            { }
          }
          // Removes the handlers added in initialise. Removing a newly built delegate works
          // because delegates compare equal when they share a target and method.
          m_Proxy.PeerRxDelegate -= new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);
          m_Proxy.Peer.PeerConnectionStatusDelegate -= new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);
          // The EndTask handshake is tried only while connected, when no abort was requested and
          // no comms exception is in the chain. The wait for EndTaskResp uses a fixed 10000
          // timeout instead of m_PeerTimeout.
          if ((!AbortRequested) &&
              (m_Proxy.PeerConnectionStatus == ICommPeer.PeerConnectionStatus.Connected) &&
              (!(ZalmeliaException.ContainsCommsException(m_LastException))))
          {
            PeerMsg endTaskMsg = new PeerMsg(PeerMsg.Msg.EndTask, 1, 0);
            ICommCtrlMsg.TxResult endTaskResult = peerSendMsg(endTaskMsg, m_PeerTimeout);
            if (endTaskResult != ICommCtrlMsg.TxResult.Ok)
            {
              throw new ZalmeliaException("RemoteCheckDeletedTask - Failed send EndTask: ", ZalmeliaException.Type.Comms, m_LastException);
            }
            PeerMsg.Msg[] endTaskRespMsgs = { PeerMsg.Msg.EndTaskResp };
            ICommCtrlMsg.RxResult endTaskRespResult = m_Proxy.WaitForMsg(m_ChannelId, endTaskRespMsgs, 10000, out expectedMsg, true);
            if (endTaskRespResult != ICommCtrlMsg.RxResult.Ok)
            {
              if (expectedMsg == null)
              {
                throw new ZalmeliaException("RemoteCheckDeletedTask wait for EndTaskResp failed: " + endTaskRespResult.ToString(), ZalmeliaException.Type.Comms, m_LastException);
              }
              else
              {
                throw new ZalmeliaException("RemoteCheckDeletedTask wait for EndTaskResp failed: " + endTaskRespResult.ToString() + ":" + expectedMsg.Result.ToString(), ZalmeliaException.Type.Comms, m_LastException);
              }
            }
            else
            {
              if (expectedMsg == null)
              {
                throw new ZalmeliaException("RemoteCheckDeletedTask wait for EndTaskResp failed: No msg received", ZalmeliaException.Type.Comms, m_LastException);
              }
              if (expectedMsg.Result != PeerMsg.MsgResult.Ok)
              {
                throw new ZalmeliaException("RemoteCheckDeletedTask wait for EndTaskResp failed: Msg Result: " + expectedMsg.Result.ToString(), m_LastException);
              }
            }
          }
        }
        catch (Exception ex)
        {
          // An error during cleanup or the EndTask handshake is recorded here and replaces
          // whatever was stored before.
          m_LastException = ex;
        }
        finally
        {
          // Always runs, so the session is ended and the task is marked complete even when the
          // EndTask exchange fails.
          m_Proxy.EndSession(m_ChannelId);
          TaskCompleted = true;
          DiagHelper.LogMessage(DiagSeverity.Activity, "Task ended: " + m_Name);
        }
      }
    }

    public override void Suspend(bool localCall)
    {
      if (m_Proxy != null)
      {
        m_Proxy.Suspend(m_ChannelId, localCall);
      }
      base.Suspend(localCall);
    }

    public override void Resume(bool localCall)
    {
      if (m_Proxy != null)
      {
        m_Proxy.Resume(m_ChannelId, localCall, localCall);
      }
      base.Resume(localCall);
    }

    public override void Stop(bool localCall)
    {
      base.Stop(localCall);
      // The fields are copied into locals before the null check because the task thread may set
      // m_BkupIndex to null while Stop runs on another thread.
      BackupIndex bkupIndex = m_BkupIndex;
      if (bkupIndex != null)
      {
        bkupIndex.AbortCurrentOperation();
      }
      ICommTxRxProxy proxy = m_Proxy;
      if (proxy != null)
      {
        proxy.Abort(m_ChannelId, localCall);
      }
    }

    public override bool Suspended
    {
      get
      {
        // Reports suspended if either the proxy channel or the base thread is suspended.
        bool result = false;
        if (m_Proxy != null)
        {
          result = m_Proxy.IsSuspended(m_ChannelId);
        }
        return result || base.Suspended;
      }
    }

    private void initialise(BackupIndex bkupIndex, ZalmeliaSecrets secretData, FileBkupDelegate fileBkupDelegate,
                            FolderBkupDelegate folderBkupDelegate, ProgressDelegate progressDelegate,
                            ICommTxRxProxy proxy, int channelId, int buddyId, int minRecordsPerTransmission,
                            ushort sessionId)
    {
      m_CallbackPreviouslyFailed = false;
      m_ChannelId = channelId;
      m_LastPercentage = -1;
      m_BkupIndex = bkupIndex;
      m_SecretData = secretData;
      m_Proxy = proxy;
      m_SessionId = sessionId;
      m_CurrentBuddy = buddyId;

      // For example, passing 0 gives batches of 50, while passing 10 gives batches of 10.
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
      // This check comes after the callbacks are attached, so they stay attached when the
      // exception is thrown.
      if (m_Proxy == null)
      {
        throw new ArgumentNullException("TxProxy not specified");
      }

      m_SendRecordList = new List<FileRecord>();

      // Handlers are attached and the channel is reset before the session starts. This way control
      // messages and disconnects for this channel are already handled when StartSession runs.
      m_Proxy.PeerRxDelegate += new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);
      m_Proxy.Peer.PeerConnectionStatusDelegate += new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);
      m_Proxy.Reset(m_ChannelId);
      m_PeerTimeout = (int)m_Proxy.PeerTimeout;
      TaskInitialised = true;
      TaskStarted = false;
      TaskCompleted = false;      
      m_Proxy.StartSession(m_ChannelId, m_SessionId);
    }

    /// <summary>
    /// Visits a folder depth-first, returning false on abort or failure so that callers stop
    /// recursing. Matching subfolders are handled before the folder's own files.
    /// </summary>
    private bool sendFileRecords(FolderRecord folder)
    {
      uint numFiles = 0;
      uint numDirs = 0;
      FileRecord fileRecord;
      List<FileRecord> fileRecordList = null;
      List<FileRecord> backupfileRecordList = new List<FileRecord>();
      List<FileRecord> fileVersions;
      string folderName = null;
      byte ret;
      FolderRecord subFolder = null;
      FileRecord clonedRecord;
      FileRecord clonedVersionRecord;

      ICommTx.SendFileResult commsRes;
      ICommTx.SendFileResult peerRes;
      bool includeFile;
      List<FolderRecord> subFolders;
        
      try
      {
        CheckSuspend();
        if (AbortRequested)
        {
          ret = 0;
        }
        else
        {
          // Folders directly under the root use their subfolder name alone. Deeper folders
          // concatenate ParentName and SubfolderName as given, without adding a separator.
          if (String.Compare(folder.ParentName, ".") == 0)
          {
            folderName = folder.SubfolderName;
          }
          else
          {
            folderName = folder.ParentName + folder.SubfolderName;
          }

          signalFolderBkup(FolderProgress.Started, folderName, null);
          subFolders = m_BkupIndex.GetFoldersInFolder(folderName, 0xFFFF, ref numDirs, null);
          if (subFolders != null)
          {
            if (numDirs != 0)
            {
              foreach (FolderRecord sFolder in subFolders)
              {
                subFolder = sFolder;
                // Descends only into subfolders that hold deleted files or were written after the
                // last run. This is the same test searchIndex applies at the top level.
                if ((sFolder.DeletedFileCount > 0) ||
                    (sFolder.LastRecordWriteTime > m_LastBuddyUpdateTime))
                {
                  if (((!sendFileRecords(subFolder))))
                  {
                    return false;
                  }
                }
              }
            }
          }

          fileRecordList = m_BkupIndex.GetFilesInFolder(folderName, 0xFFFF, ref numFiles, null, FileRecord.BkupAttributeRemoved);

          backupfileRecordList = new List<FileRecord>();
          foreach (FileRecord fRecord in fileRecordList)
          {
            fileRecord = fRecord;

            CheckSuspend();
            if (AbortRequested)
            {
              return false;
            }

            if (fileRecord.IsRemoved)
            {
              continue;
            }

            fileVersions = m_BkupIndex.GetFileBackupVersions(fileRecord, true);
            includeFile = false;
            foreach (FileRecord fRecordBackupVersion in fileVersions)
            {
              FileRecord fileRecordVersion = fRecordBackupVersion;
              // With the buddy-list check active, versions are skipped until the first one in the
              // buddy's list appears, and every later version is then considered. For example,
              // with versions A (not listed), B (listed) and C (not listed), A is skipped while B
              // and C are checked.
              if ((m_DontCheckBuddyList == false) && (fileRecordVersion.IsInBuddyList((uint)m_CurrentBuddy) == false) && (includeFile == false))
              {
                continue;
              }
              if (fileRecordVersion.IsInBuddyList((uint)m_CurrentBuddy) == true)
              {
                includeFile = true;
              }

              // A deleted version qualifies if it was written after the last run. A backed-up
              // version qualifies if its record was rewritten after its backup time and after the
              // last run.
              if ((fileRecordVersion.BkupAttributes & FileRecord.BkupAttributeDeleted) != 0)
              {
                if (fileRecordVersion.LastRecordWriteTime > m_LastBuddyUpdateTime)
                {
                  clonedRecord = fileRecordVersion.CloneEncrypted(m_SecretData);
                  backupfileRecordList.Add(clonedRecord);
                  signalFileBkup(fileRecordVersion, FileProgress.Success, null);
                }
              }
              else if (fileRecordVersion.BkupTime != 0)
              {
                if ((fileRecordVersion.LastRecordWriteTime > fileRecordVersion.BkupTime) &&
                    (fileRecordVersion.LastRecordWriteTime > m_LastBuddyUpdateTime))
                {
                  clonedVersionRecord = fileRecordVersion.CloneEncrypted(m_SecretData);
                  backupfileRecordList.Add(clonedVersionRecord);
                  signalFileBkup(fileRecordVersion, FileProgress.Success, null);
                }
              }
            }


            // Records are handed over once per file. The counter includes records still buffered,
            // so progress can run ahead of actual transmission.
            if (backupfileRecordList.Count > 0)
            {
              commsRes = sendRecordsToPeer(backupfileRecordList, out peerRes);
              m_NumFileRecordsTxed = backupfileRecordList.Count + m_NumFileRecordsTxed;

              // A nonzero result is a failure. Zero is also returned when the records were only
              // buffered and not yet sent.
              if (commsRes != 0)
              {
                throw new ZalmeliaException("Failed to send records to peer " + commsRes.ToString() + " " + peerRes.ToString(), ZalmeliaException.Type.Comms, m_LastException);
              }

              backupfileRecordList.Clear();
              upDateProgress();
            }
          }

          ret = 1;
        }
      }
      catch (Exception ex)
      {
        // Any failure reports the folder as failed and stops the task. The false return then
        // propagates through each level of the recursion to searchIndex.
        signalFolderBkup(FolderProgress.Failed, folderName, ex);
        Stop(true);
        return false;
      }
      
      return ret != 0;
    }

    private ICommTx.SendFileResult sendRecordsToPeer(List<FileRecord> newFileRecords,
                                                     out ICommTx.SendFileResult lastSendResult)
    {
      lastSendResult = 0;

      ICommTx.SendFileResult sendRes = 0;

      if (newFileRecords != null)
      {
        foreach (FileRecord fileRecord in newFileRecords)
        {
          m_SendRecordList.Add(fileRecord);
        }
      }

      // Sends once the buffer reaches the threshold, or on a null call that requests a flush of
      // whatever is pending. For example, with a threshold of 50, 30 buffered records plus 25 new
      // ones make 55, and all 55 go in one stream.
      if ((m_SendRecordList.Count >= m_MinRecordsBeforeSending) ||
          ((m_SendRecordList.Count > 0) && (newFileRecords == null)))
      {
        FileRecord[] fileRecordsArray = m_SendRecordList.ToArray();

        MemoryStream ms = new MemoryStream();
        BinaryFormatter bf = new BinaryFormatter();
        // The whole buffer is serialized as a single FileRecord array with BinaryFormatter, so the
        // receiver gets one array per batch.
        bf.Serialize(ms, fileRecordsArray);

        CheckSuspend();
        // An abort at this point returns Aborted without clearing the buffer or sending anything.
        if (AbortRequested)
        {
          return ICommTx.SendFileResult.Aborted;
        }

        sendRes = m_Proxy.SendStream(m_ChannelId, ms, null, out lastSendResult);
        m_SendRecordList.Clear();        
      }

      return sendRes;
    }

    private void upDateProgress(int newProgress)
    {
      long percNum = (long)newProgress;

      // Progress only moves forward. Lower or repeated values are dropped, so callbacks see
      // strictly increasing percentages.
      if (percNum > m_LastPercentage)
      {
        m_LastPercentage = percNum;
        signalProgress((uint)newProgress);
      }
    }

    private void upDateProgress()
    {
      int np;
      int totalTxed = m_NumFileRecords;

      if (totalTxed > 0)
      {
        // Uses integer percentage arithmetic, so 7 of 40 records gives 700/40 = 17. The result is
        // capped at 100 because more version records than counted deleted files can be sent.
        // Nothing is reported when the total is 0.
        np = ((m_NumFileRecordsTxed * 100) / totalTxed);

        if (np > 100)
        {
          np = 100;
        }

        upDateProgress(np);
      }
    }

    private void signalFileBkup(FileProgress success, String fullSrcPathAndFilename, String fullBkupPathAndFilename, Exception exception, Int64 filesize, UInt32 version)
    {
      try
      {
        if ((m_SignalFileBkup != null) && (!m_CallbackPreviouslyFailed))
        {
          m_SignalFileBkup(success, fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize, version);
        }
      }
      catch(Exception ex)
      {
        // After any failure, further callbacks of every kind are suppressed, the task is stopped
        // and the exception is rethrown to the caller.
        m_CallbackPreviouslyFailed = true;
        m_LastException = ex;
        Stop();      
        throw;
      }    
    }    

    private void signalFileBkup(FileRecord fileRecord, FileProgress progress, Exception ex)
    {
      // The backup file name is derived from the index's backup path and the record.
      string backupFilename = BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
      signalFileBkup(progress, fileRecord.PathAndFilename,
                     backupFilename, ex, fileRecord.BackupFileSize, fileRecord.Version);
    }

    private void signalFolderBkup(FolderProgress progress, String folder, Exception exception)
    {
      try
      {
        if ((m_SignalFolderBkup != null) && (!m_CallbackPreviouslyFailed))
        {
          m_SignalFolderBkup(progress, folder, exception);
        }
      }
      catch(Exception ex)
      {
        m_CallbackPreviouslyFailed = true;
        m_LastException = ex;
        Stop();      
        throw;
      }    
    }
    
    private void signalProgress(UInt32 percentageComplete)
    {
      try
      {
        if ((m_SignalProgress != null) && (!m_CallbackPreviouslyFailed))
        {
          m_SignalProgress(percentageComplete);
        }
      }
      catch(Exception ex)
      {
        m_CallbackPreviouslyFailed = true;
        m_LastException = ex;
        Stop();      
        throw;
      }
    }
    
    #region Control messaging
    private void onCtrlMsg(ICommPeer peer, int channelId, PeerMsg msg)
    {
      // Acts only on messages for this channel and session. Stop, Suspend and Resume requests from
      // the peer are applied with localCall false.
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
      if (status != ICommPeer.PeerConnectionStatus.Connected)
      {
        // allow quit when disconnected
        m_Proxy.Resume(m_ChannelId, true, false);
        // Both the local and the remote suspension are cleared on the proxy and on the base
        // thread, so a task blocked in CheckSuspend can continue and reach its exit path.
        m_Proxy.Resume(m_ChannelId, false, false);
        base.Resume(false);
        base.Resume(true);
      }
    }

    private ICommCtrlMsg.TxResult sendCheckDeletedMsg(PeerMsg.MsgResult result, Int64 peerTimeout, int numFileRecords)
    {
      // The message carries no body. The file-record count travels in Param1, and peerSendMsg
      // assigns the final MsgId.
      PeerMsg outgoingMsg = new PeerMsg(PeerMsg.Msg.CheckDeleted, m_MsgId, 0);

      outgoingMsg.DataSize = 0;
      outgoingMsg.Result = result;
      outgoingMsg.Param1 = (UInt32)numFileRecords;
      return peerSendMsg(outgoingMsg, (Int32)peerTimeout);
    }

    private ICommCtrlMsg.TxResult peerSendMsg(PeerMsg msg, int timeout)
    {
      // Each control message takes the next id. In the default unchecked context the ushort wraps
      // from 65535 to 0.
      msg.MsgId = m_MsgId++;
      return m_Proxy.SendCtrlMsg(m_ChannelId, msg, true, timeout);
    }
    #endregion Control messaging

    private void searchIndex()
    {
      uint numDirs = 0;
      ICommTx.SendFileResult commsRes;
      ICommTx.SendFileResult peerRes;

      // Starts the recursive walk from the top-level folders, using the same filter
      // sendFileRecords applies to subfolders.
      List<FolderRecord> folders = m_BkupIndex.GetFoldersInFolder(".", 0xFFFF, ref numDirs, null);
      foreach (FolderRecord curDir in folders)
      {
        if (((curDir.LastRecordWriteTime > m_LastBuddyUpdateTime) ||
             (curDir.DeletedFileCount > 0)) &&
             (!sendFileRecords(curDir)))
        {
          throw new ZalmeliaException("RemoteCheckDeletedTask - Failed sending records to peer: ", m_LastException);
        }
      }
      
      // Passing null flushes any records still buffered below the batch threshold, so the last
      // partial batch reaches the peer.
      commsRes = sendRecordsToPeer(null, out peerRes);
      if (commsRes != 0)
      {
        throw new ZalmeliaException("Failed to send final folder details " + " :" + commsRes.ToString() + ":" + peerRes.ToString(), ZalmeliaException.Type.Comms, m_LastException);
      }
    }
  }
}

using System;
using ElvaTor;
using IComm;

namespace BackupTasks
{
  public partial class RemoteCheckDeletedTask
  {
    /// <summary>
    /// The user's side of a remote check for deleted files: the deleted states recorded in the
    /// index named here since the last check go to the partner on the channel of the given session.
    /// </summary>
    public RemoteCheckDeletedTask(bool separateThread, bool isBackgroundTask, string bkupIndexFilename, string bkupFilesPath,
                                  ZalmeliaSecrets secretData, FileBkupDelegate fileBkupDelegate,
                                  FolderBkupDelegate folderBkupDelegate, ProgressDelegate progressDelegate,
                                  ICommTxRxProxy proxy, int channelId, int buddyId, int minRecordsPerTransmission,
                                  ushort sessionId)
      : base(separateThread, isBackgroundTask, "RemoteCheckDeletedTask")
    {
      m_BkupIndexFilename = bkupIndexFilename;
      m_BkupFilesPath = bkupFilesPath;
      initialise(null, secretData, fileBkupDelegate, folderBkupDelegate, progressDelegate, proxy, channelId, buddyId,
                 minRecordsPerTransmission, sessionId);
    }
  }
}

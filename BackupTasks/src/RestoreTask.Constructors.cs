using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using IComm;
using ElvaTor;
using LanleVik;

namespace BackupTasks
{
    public partial class RestoreTask
    {
        /// <summary>
        /// Builds the task from the LCF group files and the index filename, as the program's restore
        /// wrappers do; the index is opened by EntryPoint and released when the task ends. The
        /// proxy arguments are given only for a restore from a partner.
        /// </summary>
        public RestoreTask(bool immediateStart, bool performAudit, bool useLcf, bool enableDelta,
                           string restoreLCFPath, string deleteLCFPath, string backupLocationIndexPath, string backupLocationFilesPath,
                           ZalmeliaSecrets zalmeliaSecrets, bool remote, bool overwrite, long restoreDateUtcTicks,
                           FileRestoreDelegate fileDelegate, FolderRestoreDelegate folderDelegate, ProgressDelegate progressDelegate,
                           Redirector redirector, string xdeltaPath,
                           ICommTxRxProxy proxy = null, int channel = 0, int partner = 0, long commsTimeout = 0, ushort sessionId = 0,
                           bool restoreMSD = false, RestoreTaskStats restoreSD = null, PhaseDelegate phaseDelegate = null, bool restoreMSDcurrpos = false) :
            base(useLcf, enableDelta, "RestoreTask")
        {
            m_BkupIndexFilename = backupLocationIndexPath;
            m_BkupFilesPath = backupLocationFilesPath;
            m_SessionId = sessionId;
            m_StopOnFirstError = performAudit;

            initialise(immediateStart, true, new LocalCtrl.LcfGroup(restoreLCFPath), new LocalCtrl.LcfGroup(deleteLCFPath), null, zalmeliaSecrets,
                       remote, overwrite, restoreDateUtcTicks, fileDelegate, folderDelegate, progressDelegate, redirector, xdeltaPath,
                       proxy, channel, commsTimeout != 0 ? commsTimeout : DefaultPeerTimeout, partner, restoreMSD, restoreSD, phaseDelegate, restoreMSDcurrpos);
        }

        /// <summary>
        /// The form the DortaVik service uses: filenames in place of the LCF group and index objects,
        /// and the service's size-only flag.
        /// </summary>
        public RestoreTask(bool separateThread, bool isBackgroundTask, string lcfGroupFilename, string deletedLcfGroupFilename, string bkupIndexFilename, string bkupFilesPath, ZalmeliaSecrets secretData, bool createFolders, bool overwriteFiles, long restoreTime, FileRestoreDelegate fileRestoreDelegate, FolderRestoreDelegate folderRestoreDelegate, ProgressDelegate progressDelegate, Redirector redirector, string alternateRestorePath, string diffPathAndExeFilename, ICommTxRxProxy proxy, int channelId, int currentBuddy, ushort sessionId, bool calcRestoreSizeOnly) :
            base(separateThread, isBackgroundTask, "RestoreTask")
        {
            m_BkupIndexFilename = bkupIndexFilename;
            m_BkupFilesPath = bkupFilesPath;
            m_SessionId = sessionId;

            initialise(calcRestoreSizeOnly, true, new LocalCtrl.LcfGroup(lcfGroupFilename), new LocalCtrl.LcfGroup(deletedLcfGroupFilename), null, secretData,
                       createFolders, overwriteFiles, restoreTime, fileRestoreDelegate, folderRestoreDelegate, progressDelegate, redirector, diffPathAndExeFilename,
                       proxy, channelId, DefaultPeerTimeout, currentBuddy, false, null, null, false);
        }

        /// <summary>
        /// Sets up every field the phases use. The LCF groups are moved to the index's drive (C) for
        /// the walk and put back on their own drive when EntryPoint saves them. With a proxy the
        /// task hooks its callbacks and starts its session on the channel.
        /// </summary>
        private void initialise(bool calcRestoreSizeOnly, bool unloadBkupIndexWhenComplete, LocalCtrl.LcfGroup lcfGroup, LocalCtrl.LcfGroup deletedLcfGroup,
                                ZalvoRix.BackupIndex bkupIndex, ZalmeliaSecrets secretData, bool createFolders, bool overwriteFiles, long restoreTime,
                                FileRestoreDelegate fileRestoreDelegate, FolderRestoreDelegate folderRestoreDelegate, ProgressDelegate progressDelegate,
                                Redirector redirector, string diffPathAndExeFilename, ICommTxRxProxy proxy, int channelId, long peerTimeout, int currentBuddy,
                                bool runSizingPhase, RestoreTaskStats estimatedStats, PhaseDelegate phaseDelegate, bool reportSinglePercentageOnly)
        {
            m_CallbackPreviouslyFailed = false;
            m_CalcRestoreSizeOnly = calcRestoreSizeOnly;
            m_UnloadBkupIndexWhenComplete = unloadBkupIndexWhenComplete;
            m_LcfGroup = lcfGroup;
            m_DeletedLcfGroup = deletedLcfGroup;
            m_BkupIndex = bkupIndex;
            m_SecretData = secretData;
            m_CreateFolders = createFolders;
            m_OverwriteFiles = overwriteFiles;
            m_RestoreTime = restoreTime;
            m_Redirector = redirector;
            m_Proxy = proxy;
            m_ChannelId = channelId;
            m_PeerTimeout = peerTimeout;
            m_CurrentBuddy = currentBuddy;
            m_IsRemoteRestore = proxy != null;
            m_RunSizingPhase = runSizingPhase;
            m_EstimatedStats = estimatedStats;
            m_ReportSinglePercentageOnly = reportSinglePercentageOnly;
            m_Stats = new RestoreTaskStats();
            m_LastReportedProgress = -1;

            if (redirector == null)
                throw new ArgumentNullException("redirector");

            if (lcfGroup != null)
            {
                m_Drive = lcfGroup.Drive;
                lcfGroup.SetDrive('C');
            }
            if (deletedLcfGroup != null)
                deletedLcfGroup.SetDrive('C');

            if (fileRestoreDelegate != null)
                m_SignalFileRestore += fileRestoreDelegate;
            if (folderRestoreDelegate != null)
                m_SignalFolderRestore += folderRestoreDelegate;
            if (progressDelegate != null)
                m_SignalProgress += progressDelegate;
            if (phaseDelegate != null)
                m_SignalPhase += phaseDelegate;

            if (!calcRestoreSizeOnly)
                m_DiffObject = new XDelta(diffPathAndExeFilename ?? Properties.Settings.Default.DefaultDiffPathAndExeFilename);

            TaskInitialised = true;
            TaskStarted = false;
            TaskCompleted = false;

            if (m_Proxy != null)
            {
                m_Proxy.FileStartCallback += new ICommRx.FileStartDelegate(FileStartCallback);
                m_Proxy.PeerRxDelegate += new ICommCtrlMsg.PeerRxEventHandler(onCtrlMsg);
                m_Proxy.Peer.PeerConnectionStatusDelegate += new ICommPeer.PeerConnectionStatusCallback(onPeerConnectionStatusChanaged);
                m_Proxy.Reset(m_ChannelId);
                m_Proxy.StartSession(m_ChannelId, m_SessionId);
            }
        }

        /// <summary>
        /// The estimate saved by a previous run for this partner, or null when there is none or it
        /// no longer reads back.
        /// </summary>
        private RestoreTaskStats loadStatsFromRegistry(uint registryKey)
        {
            List<ZalvoRix.RegistryRecord> records = m_BkupIndex.GetRegistryRecords(registryKey, (uint)m_CurrentBuddy, 0);
            if (records == null || records.Count == 0)
                return null;

            try
            {
                using (MemoryStream stream = new MemoryStream(records[0].Data))
                    return (RestoreTaskStats)StringUtils.BinDeserialize(stream);
            }
            catch (SerializationException)
            {
                return null;
            }
        }

        /// <summary>
        /// The partner starts sending the backup file that getFileFromPeer asked for: it is written
        /// to that version's place in the local backup folder.
        /// </summary>
        private PeerMsg.MsgResult FileStartCallback(ICommPeer peer, int channelId, PeerMsg msg)
        {
            if (channelId != m_ChannelId || msg.SessionId != m_SessionId)
                return PeerMsg.MsgResult.Success;

            ZalvoRix.FileRecord fileRecord = m_CurrentRxFileRecord;
            if (fileRecord == null)
                return PeerMsg.MsgResult.NoFileToWrite;

            try
            {
                string outFilename = ZalvoRix.BackupIndex.GetBackupFilename(m_BkupIndex.BackupPath, fileRecord);
                if (!Directory.Exists(Path.GetDirectoryName(outFilename)))
                    Directory.CreateDirectory(Path.GetDirectoryName(outFilename));

                m_Proxy.SetExpectedSize(m_ChannelId, fileRecord.BackupFileSize);
                m_Proxy.SetCurrentFilename(m_ChannelId, outFilename);
                return PeerMsg.MsgResult.Success;
            }
            catch (Exception e)
            {
                m_LastException = e;
                return PeerMsg.MsgResult.Failure;
            }
        }
    }
}

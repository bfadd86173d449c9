using System;
using System.Globalization;
using BackupTasks;
using WelteLix;
using CyveNix;
using ElvaTor;

namespace RalbeVel
{
    /// <summary>
    /// Task to send our backup file index list to our peer
    /// </summary>
    public class TaskPeerSendIndex : TaskZalmeliaThreadBase
    {
        private StartPeerTaskEventArgs _peerTaskEventArgs;

        /// <summary>
        /// Constructor, wire up the task
        /// </summary>
        /// <param name="peerTaskEventArgs">Task arguments</param>
        public TaskPeerSendIndex(StartPeerTaskEventArgs peerTaskEventArgs)
            : base(100, null, null, ZalmeliaLocalStateStage.Initialize)
        {
#if CODE_ANALYSIS
            if (peerTaskEventArgs == null)
            {
                // Dev issue, don't localise.
                throw new ArgumentNullException("peerTaskEventArgs");
            }
#endif
            _peerTaskEventArgs = peerTaskEventArgs;
            // Set the PartnerId & Proxy for the task
            PartnerId = _peerTaskEventArgs.PartnerId;
            Proxy = _peerTaskEventArgs.Proxy;
            ChannelId = PeerCommChannelId.ChannelSendIndex;
            CommsMode = TaskCommsMode.TXConnecting;
        }

        /// <summary>
        /// Perform preliminary checks to make sure we're ready to run our task
        /// </summary>
        /// <returns></returns>
        protected override bool StartupCheck()
        {
            _peerTaskEventArgs.Result = StartPeerTaskResult.Success;

            // Return if we don't have a peer
            if (!UserSettings.Settings.BackupPartnerManager.HasPartner(_peerTaskEventArgs.PartnerId))
            {
                _peerTaskEventArgs.Result = StartPeerTaskResult.RequestingPartnerUnknown;
                return false;
            }

            // Return if we haven't allowed them to 'send to us'
            if (UserSettings.Settings.BackupPartnerManager.GetPartner(_peerTaskEventArgs.PartnerId).ReceivePermission !=
                CommsPermission.InvitationApproved)
            {
                _peerTaskEventArgs.Result = StartPeerTaskResult.RequestingPartnerNotActive;
                return false;
            }

            // Return if we don't have an index backup location for that peer
            BackupIndexKey key = new BackupIndexKey(_peerTaskEventArgs.Serial,
                PartnerId, BackupIndexType.Squatter, _peerTaskEventArgs.InstanceGuid);
            if (!UserSettings.Settings.BackupIndexManager.HasLocationForKey(key))
            {
                _peerTaskEventArgs.Result = StartPeerTaskResult.IndexMissing;
                return false;
            }

            return _peerTaskEventArgs.TaskStarted;
        }

        /// <summary>
        /// Initialise the comms and Zalmelia thread
        /// </summary>
        protected override void Initialize()
        {
            BackupIndexKey key = new BackupIndexKey(_peerTaskEventArgs.Serial,
                PartnerId, BackupIndexType.Squatter, _peerTaskEventArgs.InstanceGuid);
            ZalmeliaThread = new SendIndexTask(true,
                true,
                UserSettings.Settings.BackupIndexManager.GetIndexPathForKey(key),
                UserSettings.Settings.BackupIndexManager.GetFilesPathForKey(key),
                UserSettings.Settings.ZalmeliaSecrets,
                new SendIndexTask.FileBkupDelegate(SendIndexTask_FileBkupDelegate),
                new SendIndexTask.FolderBkupDelegate(SendIndexTask_FolderBkupDelegate),
                new SendIndexTask.ProgressDelegate(SendIndexTask_ProgressDelegate),
                Proxy,
                UserSettings.Settings.PeerCommManager.GetChannel(ChannelId, PartnerId),
                PartnerId,
                UserSettings.Settings.SendIndexMinRecords,
                _peerTaskEventArgs.SessionId);
            CommsMode = TaskCommsMode.Transmit;
        }

        /// <summary>
        /// Task clean-up after it has completed - implement IDisposable behaviour for backup task
        /// </summary>
        protected override void CompleteTask()
        {
            CommsMode = TaskCommsMode.None;

            // Log any exception as a warning
            if (ZalmeliaThread != null && ZalmeliaThread.LastException != null)
            {
                DiagHelper.LogException(DiagSeverity.Warning, Name + " LastException", ZalmeliaThread.LastException);
            }

            //We are finished with this cached index (if cached)
            BackupIndexKey key = new BackupIndexKey(_peerTaskEventArgs.Serial,
                PartnerId, BackupIndexType.Squatter, _peerTaskEventArgs.InstanceGuid);
            if (UserSettings.Settings.BackupIndexManager.IsIndexForKeyLoaded(key))
            {
                UserSettings.Settings.BackupIndexManager.UnloadBackupIndexForKey(key);
            }
        }

        /// <summary>
        /// Name of the task for management and queuing operations
        /// </summary>
        /// <remarks>Each task type must have a unique name for overwrite operations</remarks>
        public override string Name
        {
            get
            {
                return
                    string.Format(CultureInfo.InvariantCulture, "Peer send index task for {0},{1}", _peerTaskEventArgs.Serial,
                        _peerTaskEventArgs.PartnerId);
            }
        }

        /// <summary>
        /// Record the progress of each file (used to update a progress bar)
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void SendIndexTask_FileBkupDelegate(bool success, string fullSrcPathAndFilename,
            string fullBkupPathAndFilename, Exception exception, long filesize, uint version)
        {
            // Log if backup failed
            if (!success)
            {
                DiagHelper.LogMessage(DiagSeverity.Information,
                    string.Format(CultureInfo.InvariantCulture,
                        "SendIndexTask_FileBkupDelegate Failed: {0}, {1}, {2}, {3}, {4}", success,
                        fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize));
            }
        }

        /// <summary>
        /// Record the progress of each folder (used to update a progress bar)
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void SendIndexTask_FolderBkupDelegate(SendIndexTask.FolderProgress progress, string folder,
            Exception exception)
        {
            // Log if backup failed
            if (progress == SendIndexTask.FolderProgress.Failed)
            {
                DiagHelper.LogMessage(DiagSeverity.Information,
                    string.Format(CultureInfo.InvariantCulture,
                        "SendIndexTask_FolderBkupDelegate Failed: {0}, {1}, {2}", progress, folder, exception));
            }
        }

        /// <summary>
        /// Record the progress of the backup task
        /// </summary>
        private void SendIndexTask_ProgressDelegate(uint percentageComplete)
        {
        }
    }
}

using System;
using System.Globalization;
using WelteLix;
using CyveNix;
using ElvaTor;
using BackupTasks;

namespace RalbeVel
{
    /// <summary>
    /// Task to restore files from our peer
    /// </summary>
    public class TaskPeerRestore : TaskZalmeliaThreadBase
    {
        private StartPeerTaskEventArgs _peerTaskEventArgs;

        /// <summary>
        /// Constructor, wire up the task
        /// </summary>
        /// <param name="peerTaskEventArgs">Zalmelia event arguments</param>
        public TaskPeerRestore(StartPeerTaskEventArgs peerTaskEventArgs)
            : base(100,
                null,					// No dependency
                null,					// No prestart task
                ZalmeliaLocalStateStage.Initialize)
        {
#if CODE_ANALYSIS
            if (peerTaskEventArgs == null)
            {
                throw new ArgumentNullException("peerTaskEventArgs");
            }
#endif
            _peerTaskEventArgs = peerTaskEventArgs;
            // Set the PartnerId & Proxy for the task
            PartnerId = _peerTaskEventArgs.PartnerId;
            Proxy = _peerTaskEventArgs.Proxy;
            ChannelId = PeerCommChannelId.ChannelPeerRestore;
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

            // Return if we don't have a backup location for that peer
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
            ZalmeliaThread = new PeerRestoreTask(true,
                true,
                UserSettings.Settings.BackupIndexManager.GetIndexPathForKey(key),
                // Lookup BackupLocation for Index in Settings
                UserSettings.Settings.BackupIndexManager.GetFilesPathForKey(key),
                // Use local key
                UserSettings.Settings.ZalmeliaSecrets,
                // How to record file backups as they occur
                new PeerRestoreTask.FileBkupDelegate(PeerRestoreTask_FileBkupDelegate),
                // Track progress percentage
                new PeerRestoreTask.ProgressDelegate(PeerRestoreTask_ProgressDelegate),
                // And our proxy for our Agent contact
                Proxy,
                // Our comms channel
                UserSettings.Settings.PeerCommManager.GetChannel(ChannelId, PartnerId),
                // Our peer we are sending to
                PartnerId,
                // Comms timeouts
                UserSettings.Settings.CommsTimeoutMS,
                // Unique session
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
                    string.Format(CultureInfo.InvariantCulture, "Peer restore task for {0},{1}", _peerTaskEventArgs.Serial,
                        _peerTaskEventArgs.PartnerId);
            }
        }

        /// <summary>
        /// Record the progress of each file (used to update a progress bar)
        /// </summary>
        private void PeerRestoreTask_FileBkupDelegate(PeerRestoreTask.FileProgress progress, string fullSrcPathAndFilename,
            string fullBkupPathAndFilename, Exception exception, long filesize)
        {
            // Log if backup failed
            if (progress == PeerRestoreTask.FileProgress.Failed)
            {
                DiagHelper.LogMessage(DiagSeverity.Warning,
                    string.Format(CultureInfo.InvariantCulture,
                        "PeerRestoreTask_FileBkupDelegate Failed: {0}, {1}, {2}, {3}, {4}", progress,
                        fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize));
            }
        }

        /// <summary>
        /// Record the progress of the backup task
        /// </summary>
        private void PeerRestoreTask_ProgressDelegate(uint percentageComplete)
        {
        }
    }
}

using System;
using System.Globalization;
using WelteLix;
using CyveNix;
using ElvaTor;
using BackupTasks;

namespace RalbeVel
{
    /// <summary>
    /// Task to purge deleted files from our peer
    /// </summary>
    public class TaskPeerPurge : TaskZalmeliaThreadBase
    {
        private StartPeerTaskEventArgs _peerTaskEventArgs;

        /// <summary>
        /// Constructor, wire up the task
        /// </summary>
        /// <param name="peerTaskEventArgs">Task arguments</param>
        public TaskPeerPurge(StartPeerTaskEventArgs peerTaskEventArgs)
            : base(100,
                null,					// No dependency
                null,					// No prestart task
                ZalmeliaLocalStateStage.Initialize)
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
            ChannelId = PeerCommChannelId.ChannelPeerPurge;
            CommsMode = TaskCommsMode.Receive;
        }

        /// <summary>
        /// Perform preliminary checks to make sure we're ready to run our task
        /// </summary>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override bool StartupCheck()
        {
            _peerTaskEventArgs.Result = StartPeerTaskResult.Success;

            // Return if squatter backup is disabled
            if (!UserSettings.Settings.SquatterBackupEnabled)
            {
                _peerTaskEventArgs.Result = StartPeerTaskResult.SquatterBackupDisabled;
                return false;
            }

            // Return if we don't have a peer
            if (!UserSettings.Settings.BackupPartnerManager.HasPartner(_peerTaskEventArgs.PartnerId))
            {
                _peerTaskEventArgs.Result = StartPeerTaskResult.RequestingPartnerUnknown;
                return false;
            }

            BackupPartner peer = UserSettings.Settings.BackupPartnerManager.GetPartner(_peerTaskEventArgs.PartnerId);
            // Return if we haven't allowed them to 'send to us'
            if (peer.ReceivePermission != CommsPermission.InvitationApproved || !peer.BackupFrom)
            {
                _peerTaskEventArgs.Result = StartPeerTaskResult.RequestingPartnerNotActive;
                return false;
            }

            // Return if we're waiting for idle
            if (UserSettings.Settings.CommsWaitsForIdle && !TaskCommon.SystemIdle)
            {
                _peerTaskEventArgs.Result = StartPeerTaskResult.NotIdle;
                return false;
            }

            // Startup the index
            try
            {
                TaskCommon.SquatterIndexStartup(_peerTaskEventArgs);
            }
            catch (Exception ex)
            {
                // Startup of workspace & Backup thread not sucessful, log and return out
                DiagHelper.LogException(DiagSeverity.Error, "SquatterIndexStartup Failed", ex);
                _peerTaskEventArgs.Result = StartPeerTaskResult.IndexOther;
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
            ZalmeliaThread = new PeerDeleteTask(true,
                true,
                UserSettings.Settings.BackupIndexManager.GetIndexPathForKey(key),
                UserSettings.Settings.BackupIndexManager.GetFilesPathForKey(key),
                UserSettings.Settings.ZalmeliaSecrets,
                new PeerDeleteTask.FileBkupDelegate(PeerDeleteTask_FileBkupDelegate),
                new PeerDeleteTask.ProgressDelegate(PeerDeleteTask_ProgressDelegate),
                Proxy,
                UserSettings.Settings.PeerCommManager.GetChannel(ChannelId, PartnerId),
                PartnerId,
                UserSettings.Settings.CommsTimeoutMS,
                _peerTaskEventArgs.SessionId);

            CommsMode = TaskCommsMode.Receive;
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
                return string.Format(CultureInfo.InvariantCulture, "Peer purge deleted task for {0},{1}",
                    _peerTaskEventArgs.Serial, _peerTaskEventArgs.PartnerId);
            }
        }

        /// <summary>
        /// Record the progress of each file (used to update a progress bar)
        /// </summary>
        private void PeerDeleteTask_FileBkupDelegate(PeerDeleteTask.FileProgress progress, string fullSrcPathAndFilename,
            string fullBkupPathAndFilename, Exception exception, long filesize, uint version)
        {
            // Log if backup failed
            if (progress == PeerDeleteTask.FileProgress.UpdateFailed || progress == PeerDeleteTask.FileProgress.RecordNotFound)
            {
                DiagHelper.LogMessage(DiagSeverity.Information,
                    string.Format(CultureInfo.InvariantCulture,
                        "PeerDeleteTask_FileBkupDelegate failed: {0}, {1}, {2}, {3}, {4}, {5}", progress,
                        fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize, version));
            }
        }

        /// <summary>
        /// Record the progress of the backup task
        /// </summary>
        private void PeerDeleteTask_ProgressDelegate(uint percentageComplete)
        {
        }
    }
}

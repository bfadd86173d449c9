/*
 * Runs a PeerCheckDeletedTask for a requesting partner against the squatter index held here for
 * that partner and serial. StartupCheck applies the same checks as TaskPeerBackup, in the same
 * order, and records a refusal reason in StartPeerTaskEventArgs.Result. Initialize hands the index
 * and files paths, the partner channel and the session to the task. Unlike the peer backup there
 * is no quota check, and CompleteTask writes nothing to the index; it only resets CommsMode and
 * traces any exception.
 */
namespace RalbeVel {
	using System;
	using System.Globalization;
	using IComm;
	using BackupTasks;
	using CyveNix;
	using ElvaTor;
    
	public class TaskPeerCheckDeleted : TaskZalmeliaThreadBase {
		private StartPeerTaskEventArgs _peerTaskEventArgs;

		public TaskPeerCheckDeleted(StartPeerTaskEventArgs peerTaskEventArgs) : 
			base(100, null, null, WelteLix.ZalmeliaLocalStateStage.Running) {
			if (peerTaskEventArgs == null) {
				throw new ArgumentNullException("peerTaskEventArgs");
			}

			_peerTaskEventArgs = peerTaskEventArgs;
			this.PartnerId = _peerTaskEventArgs.PartnerId;
			this.Proxy = _peerTaskEventArgs.Proxy;
			this.ChannelId = PeerCommChannelId.ChannelPeerCheckDeleted;
			this.CommsMode = TaskCommsMode.RXConnecting;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		protected override bool StartupCheck() {
			// Result starts as Success and is overwritten by the first check that fails.
			_peerTaskEventArgs.Result = StartPeerTaskResult.Success;

			if (!UserSettings.Settings.SquatterBackupEnabled) {
				_peerTaskEventArgs.Result = StartPeerTaskResult.SquatterBackupDisabled;
				return false;
			}

			if (!UserSettings.Settings.BackupPartnerManager.HasPartner(_peerTaskEventArgs.PartnerId)) {
				_peerTaskEventArgs.Result = StartPeerTaskResult.RequestingPartnerUnknown;
				return false;
			}

			BackupPartner partner = UserSettings.Settings.BackupPartnerManager.GetPartner(_peerTaskEventArgs.PartnerId);
			// Refused unless the partner has an approved invitation and BackupFrom set.
			if (partner.ReceivePermission != CommsPermission.InvitationApproved || !partner.BackupFrom) {
				_peerTaskEventArgs.Result = StartPeerTaskResult.RequestingPartnerNotActive;
				return false;
			}

			if (UserSettings.Settings.CommsWaitsForIdle && !TaskCommon.SystemIdle) {
				_peerTaskEventArgs.Result = StartPeerTaskResult.NotIdle;
				return false;
			}

            try {
                // Exceptions from index startup become IndexOther, so the request is refused
                // instead of the exception escaping.
                TaskCommon.SquatterIndexStartup(_peerTaskEventArgs);
            }
            catch (Exception e) {
                DiagHelper.LogException(DiagSeverity.Error, "SquatterIndexStartup Failed", e);
                _peerTaskEventArgs.Result = StartPeerTaskResult.IndexOther;
                return false;
            }

            // The final go-ahead comes from TaskStarted on the args passed to
            // SquatterIndexStartup.
            return _peerTaskEventArgs.TaskStarted;
		}

		protected override void Initialize() {
			// The key uses the squatter index type, so this check reads the index that this
			// partner's backups write here.
			BackupIndexKey key = new BackupIndexKey(_peerTaskEventArgs.Serial, this.PartnerId, BackupIndexType.Squatter, _peerTaskEventArgs.InstanceGuid);
        
			this.ZalmeliaThread = new PeerCheckDeletedTask(
				true,
				true,
				UserSettings.Settings.BackupIndexManager.GetIndexPathForKey(key),
				UserSettings.Settings.BackupIndexManager.GetFilesPathForKey(key),
				UserSettings.Settings.ZalmeliaSecrets,
				PeerCheckDeletedTask_FileBkupDelegate,
				PeerCheckDeletedTask_ProgressDelegate,
				this.Proxy,
				UserSettings.Settings.PeerCommManager.GetChannel(this.ChannelId, this.PartnerId),
				this.PartnerId,
				UserSettings.Settings.CommsTimeoutMS,
				_peerTaskEventArgs.SessionId
			);

			// Receive mode starts once the task holds the channel obtained for
			// ChannelPeerCheckDeleted.
			this.CommsMode = TaskCommsMode.Receive;
		}

		protected override void CompleteTask() {
			// CommsMode is reset before the exception check, so it is cleared whether or not the
			// task failed.
			this.CommsMode = TaskCommsMode.None;

			if (this.ZalmeliaThread != null && this.ZalmeliaThread.LastException != null) {
				DiagHelper.LogException(DiagSeverity.Warning, Name + " LastException", this.ZalmeliaThread.LastException);
			}			
		}

        public override string Name {
			get {
				return String.Format(CultureInfo.InvariantCulture, "Peer check deleted task for {0},{1}", _peerTaskEventArgs.Serial, _peerTaskEventArgs.PartnerId);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void PeerCheckDeletedTask_FileBkupDelegate(PeerCheckDeletedTask.FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize, uint version) {
			// Only UpdateFailed and RecordNotFound are traced, at Information level; other
			// progress values pass without any record.
			if (progress == PeerCheckDeletedTask.FileProgress.UpdateFailed || progress == PeerCheckDeletedTask.FileProgress.RecordNotFound) {
				DiagHelper.LogMessage(DiagSeverity.Information, String.Format(CultureInfo.InvariantCulture, "PeerCheckDeletedTask_FileBkupDelegate failed: {0}, {1}, {2}, {3}, {4}, {5}", progress, fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize, version));
			}
		}

		private void PeerCheckDeletedTask_ProgressDelegate(uint percentageComplete) {
		}
	}
}

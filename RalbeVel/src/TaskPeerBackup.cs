/*
 * Serves a backup that a partner peer sends, writing the incoming files into the local squatter
 * index kept for that partner and serial. StartupCheck records why a request is refused in the
 * shared StartPeerTaskEventArgs.Result and returns false. Initialize builds a PeerBkupTask bound
 * to the partner's channel and session. CompleteTask stores the sender's backup sequence when the
 * transfer ends cleanly. CommsMode goes from RXConnecting in the constructor to Receive in
 * Initialize and None in CompleteTask. The file delegate checks two limits on each started file:
 * free disk space and the partner's receive quota.
 */
namespace RalbeVel {
    using System;
	using System.Globalization;
	using System.IO;
	using IComm;
	using BackupTasks;
	using CyveNix;
	using ElvaTor;
    
	public class TaskPeerBackup : TaskZalmeliaThreadBase {
		private StartPeerTaskEventArgs _peerTaskEventArgs;
		/// <summary>
		/// Bytes of disk this task may still fill. Initialize computes it, and each started file
		/// reduces it.
		/// </summary>
		private long _availableQuota;

		public TaskPeerBackup(StartPeerTaskEventArgs peerTaskEventArgs) : 
			base(100, null, null, WelteLix.ZalmeliaLocalStateStage.Running) {
			if (peerTaskEventArgs == null) {
				throw new ArgumentNullException("peerTaskEventArgs");
			}

			_peerTaskEventArgs = peerTaskEventArgs;
			this.PartnerId = _peerTaskEventArgs.PartnerId;
			this.Proxy = _peerTaskEventArgs.Proxy;
			this.ChannelId = PeerCommChannelId.ChannelPeerBackup;
			this.CommsMode = TaskCommsMode.RXConnecting;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		protected override bool StartupCheck() {
			// Result is set to Success first, so afterwards it holds the reason from the first
			// failing check, or Success if every check passed.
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
			// The partner must have an approved invitation and BackupFrom set; failing either
			// refuses the request.
			if (partner.ReceivePermission != CommsPermission.InvitationApproved || !partner.BackupFrom) {
				_peerTaskEventArgs.Result = StartPeerTaskResult.RequestingPartnerNotActive;
				return false;
			}

			if (UserSettings.Settings.CommsWaitsForIdle && !TaskCommon.SystemIdle) {
				_peerTaskEventArgs.Result = StartPeerTaskResult.NotIdle;
				return false;
			}

            try {
                // Any exception from index startup is logged and reported as IndexOther rather
                // than escaping StartupCheck.
                TaskCommon.SquatterIndexStartup(_peerTaskEventArgs);
            }
            catch (Exception e) {
                DiagHelper.LogException(DiagSeverity.Error, "SquatterIndexStartup Failed", e);
                _peerTaskEventArgs.Result = StartPeerTaskResult.IndexOther;
                return false;
            }

			// Once every check passes, the task starts only if TaskStarted is true on the args
			// that SquatterIndexStartup received.
			return _peerTaskEventArgs.TaskStarted;
		}

		protected override void Initialize() {
			// The key combines serial, partner, squatter type and instance GUID, so the index and
			// files paths are specific to this partner and serial.
			BackupIndexKey key = new BackupIndexKey(_peerTaskEventArgs.Serial, this.PartnerId, BackupIndexType.Squatter, _peerTaskEventArgs.InstanceGuid);

			DriveInfo drive = new DriveInfo(UserSettings.Settings.BackupIndexManager.GetFilesPathForKey(key));
        
			if (drive != null) {
				float drivePercent = UserSettings.Settings.MinFreeDriveSpacePercent / 100.0f;
				// Same reserve rule as the local backup: free space minus MinFreeDriveSpacePercent
				// of the drive's total size.
				_availableQuota = drive.AvailableFreeSpace - (long)(drive.TotalSize * drivePercent);
			}

			this.ZalmeliaThread = new PeerBkupTask(
				true,
				true,
				UserSettings.Settings.BackupIndexManager.GetIndexPathForKey(key),
				UserSettings.Settings.BackupIndexManager.GetFilesPathForKey(key),
				UserSettings.Settings.ZalmeliaSecrets,
				PeerBkupTask_FileBkupDelegate,
				PeerBkupTask_ProgressDelegate,
				this.Proxy,
				UserSettings.Settings.PeerCommManager.GetChannel(this.ChannelId, this.PartnerId),
				this.PartnerId,
				UserSettings.Settings.CommsTimeoutMS,
				_peerTaskEventArgs.SessionId
			);

			this.CommsMode = TaskCommsMode.Receive;
		}

		protected override void CompleteTask() {
			this.CommsMode = TaskCommsMode.None;

			if (this.ZalmeliaThread != null && this.ZalmeliaThread is PeerBkupTask) {
                PeerBkupTask task = this.ZalmeliaThread as PeerBkupTask;

				// Rebuilt from the same fields as in Initialize, so it names the same index.
				BackupIndexKey key = new BackupIndexKey(_peerTaskEventArgs.Serial, this.PartnerId, BackupIndexType.Squatter, _peerTaskEventArgs.InstanceGuid);

				// The sequence is stored and the index unloaded only when there was no exception
				// and the task reports normal completion.
				if (ZalmeliaThread.LastException == null && task.NormalCompletion) {
					UserSettings.Settings.BackupIndexManager.SetIndexRegistryInt(_peerTaskEventArgs.BackupSequence, key, BackupIndexRegistryId.BackupSequence, 0, 0);
					UserSettings.Settings.BackupIndexManager.UnloadBackupIndexForKey(key);
				}
			}

			if (this.ZalmeliaThread != null && this.ZalmeliaThread.LastException != null) {
				DiagHelper.LogException(DiagSeverity.Warning, Name + " LastException", this.ZalmeliaThread.LastException);
			}			
		}

        public override string Name {
			get {
				return String.Format(CultureInfo.InvariantCulture, "Peer backup task for {0},{1}", _peerTaskEventArgs.Serial, _peerTaskEventArgs.PartnerId);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private PeerMsg.MsgResult PeerBkupTask_FileBkupDelegate(PeerBkupTask.FileProgress progress, string fullSrcPathAndFilename, string fullBkupPathAndFilename, Exception exception, long filesize) {
			PeerMsg.MsgResult fileResult = PeerMsg.MsgResult.Completed;

			switch (progress) {
				case PeerBkupTask.FileProgress.Failed:
					// Failures are only traced at Information level, and the result stays
					// Completed.
					DiagHelper.LogMessage(DiagSeverity.Information, String.Format(CultureInfo.InvariantCulture, "PeerBkupTask_FileBkupDelegate Failed: {0}, {1}, {2}, {3}, {4}", progress, fullSrcPathAndFilename, fullBkupPathAndFilename, exception, filesize));
					break;

				case PeerBkupTask.FileProgress.Started:
					BackupPartner partner = UserSettings.Settings.BackupPartnerManager.GetPartner(this.PartnerId);
					// The disk quota is reduced before the checks, so a refused file still counts
					// against it.
					_availableQuota -= filesize;
					if (_availableQuota <= 0) {
						fileResult = PeerMsg.MsgResult.NoQuota;

						UserSettings.Settings.UserMessageManager.AddCustomMessage(UserMessagePriority.Warning, UserMessageType.BackupAborted, Properties.Resources.UMPeerBackupAbortTitle,
							String.Format(CultureInfo.CurrentCulture, Properties.Resources.UMPeerBackupAbortDiskSpaceText, partner.DisplayName), null, null);
					}
					else if (partner.LocalStoreSize + filesize >= partner.ReceiveQuota) {
						fileResult = PeerMsg.MsgResult.NoQuota;

						UserSettings.Settings.UserMessageManager.AddCustomMessage(UserMessagePriority.Warning, UserMessageType.BackupAborted, Properties.Resources.UMPeerBackupAbortTitle,
							String.Format(CultureInfo.CurrentCulture, Properties.Resources.UMPeerBackupAbortQuotaText, partner.DisplayName), null, null);
					}
					else
						partner.LocalStoreSize += filesize;
						
					break;
			}

			return fileResult;
		}

		private void PeerBkupTask_ProgressDelegate(uint percentageComplete) {
		}
	}
}

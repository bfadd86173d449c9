/*
 * Restores one drive's files from the backup set held at a backup partner. Initialize requires a
 * redirector mapping for the serial and a usable remote index, and reads the index's instance
 * GUID. Unless the remote location is an import, it retries the agent connection every
 * RestoreConnectRetrySecs until it connects, the result handler stops it, or a cancel arrives. It
 * then builds a RestoreTask whose callbacks go to a TaskRestoreDelegates helper. CompleteTask logs
 * completed or interrupted from the restore thread's outcome.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using BackupTasks;
using CyveNix;
using ElvaTor;
using WelteLix;

namespace RalbeVel
{
	#region TaskRemoteRestore

	public class TaskRemoteRestore : TaskZalmeliaThreadBase
	{
		#region Construction

		/// <summary>
		/// The base receives the restore log manager and the Running stage, and the task starts in
		/// the receive-connecting state.
		/// </summary>
		public TaskRemoteRestore(string serial, int backupPartnerId) :
			base (100, UserSettings.Settings.RestoreLogManager,
			RalbeVel.Properties.Resources.LMRestoreFailed, ZalmeliaLocalStateStage.Running)
		{
			if(serial == null)
				throw new ArgumentNullException("serial");
			_serial = serial;
			// The helper is given this task, and its methods are passed as the RestoreTask
			// callbacks in Initialize.
			_restoreDelegates = new TaskRestoreDelegates(this);
			PartnerId = backupPartnerId;
			ChannelId = PeerCommChannelId.ChannelRemoteRestore;
			CommsMode = TaskCommsMode.RXConnecting;
		}

		#endregion

		#region Overrides

		protected override bool StartupCheck()
		{
			return true;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		protected override void Initialize()
		{
			UInt16 localSessionId = 0;			
			Redirector redirector = null;
			bool errorMissingDrive = false;
			// A serial with no redirector mapping is treated as a missing drive, because the
			// restore needs a redirector to write to.
			if(UserSettings.Settings.RedirectorManager.IsSerialMapped(_serial))
			{
				redirector = UserSettings.Settings.RedirectorManager.GetRedirectorForSerial(_serial);
				DriveInfo di = new DriveInfo(redirector.DefaultDrive.ToString());
				if (null == di)
					errorMissingDrive = true;
			}
			else
				errorMissingDrive = true;

			if (errorMissingDrive)
			{
				UserSettings.Settings.RestoreLogManager.
					Log(LogEntryType.Message, LogEntrySeverity.Error, 
					String.Format(CultureInfo.CurrentCulture, RalbeVel.Properties.Resources.LMRestoreMissingDrive, MiscHelper.GetSerialDisplayString(_serial)), null, 0);
				// Failing before ZalmeliaThread is assigned leaves CompleteTask with nothing to
				// log.
				FailFromException(null);
				return;
			}

			/*
			 * Do a basic sanity check on the indexes
			 */
			BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(_serial, PartnerId, BackupIndexType.Remote, false, false);
			// Only the remote index for this partner is checked, since the restore reads from it.
			if(BackupIndexManager.IndexStatusIsBad(status))
			{
				UserSettings.Settings.RestoreLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error,
					String.Format(CultureInfo.CurrentCulture, RalbeVel.Properties.Resources.LMRestoreBadIndex,
					UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial, PartnerId, BackupIndexType.Remote).IndexBasePath), null, 0);
				FailFromException(null);
				return;
			}

			// The GUID stays empty when the stored string is missing or empty, or when reading or
			// parsing it throws.
			Guid guid = Guid.Empty;
			try
			{
				string guidString = UserSettings.Settings.BackupIndexManager.
					GetIndexRegistryString(_serial, PartnerId, BackupIndexType.Remote, BackupIndexRegistryId.InstanceGUID, 0, 0);
				if(!string.IsNullOrEmpty(guidString))
				{
					guid = new Guid(guidString);
				}
			}
			catch
			{
				guid = Guid.Empty;
			}

			_restorePartnerDisplayName = UserSettings.Settings.BackupPartnerManager.GetPartner(PartnerId).DisplayName;

			BackupIndexLocation location = UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial, PartnerId, BackupIndexType.Remote);
			// For an import location, no agent connection is made, so RestoreTask receives a null
			// proxy and session id 0.
			bool bareMetal = location.RemoteIsImport;

			if(bareMetal == false)
			{
				// Each pass takes a new session id, so replies to an earlier attempt are not taken
				// for this one.
				while(Proxy == null)
				{
					/*
					 * We'll assign the session id we'll send to the remote agent,
					 * so that we know that the messages we see on the channel
					 * are the ones the remote agent has sent to us.
					 */
					localSessionId = UserSettings.Settings.GetNextSessionId();

					/*
					 * Connect to the remote agent.
					 */
					StartPeerTaskResult result = StartPeerTaskResult.NoResponse;
					try
					{
						Proxy = UserSettings.Settings.PeerCommManager.StartPeerRestore(PartnerId, _serial, localSessionId, guid, out result);
					}
					catch(Exception ex)
					{
						Proxy = null;
						result = StartPeerTaskResult.NoResponse;
						DiagHelper.LogException(DiagSeverity.Error, "Failed to connect peer restore", ex);
					}

					// A true result ends Initialize without a ZalmeliaThread.
					if(HandleLastConnectAttemptResult(Proxy != null, result, UserSettings.Settings.RestoreLogManager, _serial) == true)
						return;

					if(Proxy == null)
					{
						DiagHelper.LogMessage(DiagSeverity.Verbose, "Waiting to retry connect for peer restore");
						// Between attempts the task sleeps in 250 ms steps for up to 60 seconds,
						// about 240 checks, so a cancel is noticed within a quarter second.
						DateTime now = DateTime.Now;
						DateTime time = now.AddSeconds(RestoreConnectRetrySecs);
						while(DateTime.Now < time)
						{
							Thread.Sleep(250);
							if(CancelRequested == true)
							{
								// The cancel request is cleared and recorded as Cancelled, which
								// leaves ZalmeliaThread null so CompleteTask logs nothing.
								CancelRequested = false;
								Cancelled = true;
								return;
							}
						}
					}
				}
			}

			if(Proxy != null || bareMetal)
			{
				/*
				 * Getting this far we've got the remote agent initialized
				 * and ready to go, all ready for us to start restorig the files.
				 */
				long restoreDateTicksUtc = 0;
				// A custom date is converted to UTC ticks before being passed on. Zero is passed
				// when no custom date is set.
				if(UserSettings.Settings.UseCustomRestoreDate)
				{
					DateTime toRestoreDate = UserSettings.Settings.CustomRestoreDate;
					DateTime toRestoreDateUtc = toRestoreDate.ToUniversalTime();
					restoreDateTicksUtc = toRestoreDateUtc.Ticks;
				}



				// The restore reads from the remote index and file paths and writes through the
				// redirector. The proxy, channel and session id link it to the connected agent.
				ZalmeliaThread = new RestoreTask(immediateStart: false, performAudit: false, useLcf: true, 
					enableDelta: true,
					restoreLCFPath: UserSettings.Settings.RestoreLCFManager.GetGroupPathForSerial(_serial), 
					deleteLCFPath: UserSettings.Settings.DeletedLCFManager.GetGroupPathForSerial(_serial), 
					backupLocationIndexPath: UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(_serial, PartnerId, BackupIndexType.Remote), 
					backupLocationFilesPath: UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial, PartnerId, BackupIndexType.Remote), 
					zalmeliaSecrets: UserSettings.Settings.ZalmeliaSecrets,
					remote: true, overwrite: UserSettings.Settings.RestoreOverwritesExisting, restoreDateUtcTicks: restoreDateTicksUtc,
					fileDelegate: new RestoreTask.FileRestoreDelegate(_restoreDelegates.RestoreTask_FileDelegate),
					folderDelegate: new RestoreTask.FolderRestoreDelegate(_restoreDelegates.RestoreTask_FolderDelegate),
					progressDelegate: new RestoreTask.ProgressDelegate(_restoreDelegates.RestoreTask_ProgressDelegate),
					redirector: redirector, xdeltaPath: UserSettings.Settings.XDeltaPath,
					proxy: Proxy, channel: UserSettings.Settings.PeerCommManager.GetChannel(ChannelId, PartnerId), partner: PartnerId, 
					commsTimeout: UserSettings.Settings.CommsTimeoutMS, sessionId: localSessionId,
					restoreMSD: false, restoreSD: null, phaseDelegate: null, restoreMSDcurrpos: true);


				UserSettings.Settings.RestoreLogManager.Log(LogEntryType.Message, LogEntrySeverity.Information,
					String.Format(CultureInfo.CurrentCulture,
					RalbeVel.Properties.Resources.LMRemoteRestoreStarted, _restorePartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), null, 0);


				// An import restore does no channel traffic, so comms mode is None. Otherwise the
				// task receives files from the agent.
				if(bareMetal)
					CommsMode = TaskCommsMode.None;
				else
					CommsMode = TaskCommsMode.Receive;
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		protected override void CompleteTask()
		{
			// A comms-type exception alone still counts as completed. A remote abort or any other
			// exception logs the run as interrupted and also writes a diagnostic.
			if(ZalmeliaThread != null)
			{
				bool ok = true;
				if(RemoteAborted == true)
					ok = false;
				if(ZalmeliaThread.LastException != null)
				{
					if(MiscHelper.ExceptionContainsZalmeliaCommsType(ZalmeliaThread.LastException) == false)
						ok = false;
				}
				if(ok == true)
				{
					UserSettings.Settings.RestoreLogManager.Log(LogEntryType.Message, LogEntrySeverity.Information,
						String.Format(CultureInfo.CurrentCulture, RalbeVel.Properties.Resources.LMRemoteRestoreCompleted,
						_restorePartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), null, 0);
				}
				else
				{
					UserSettings.Settings.RestoreLogManager.Log(LogEntryType.Message, LogEntrySeverity.Warning,
						String.Format(CultureInfo.CurrentCulture, RalbeVel.Properties.Resources.LMRemoteRestoreInterrupted,
						_restorePartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), ZalmeliaThread.LastException, 0);
					DiagHelper.LogException(DiagSeverity.Warning, "Remote restore CompleteTask", ZalmeliaThread.LastException);
				}
			}
		}

		public override string Name
		{
			get
			{ 
				return String.Format(CultureInfo.InvariantCulture, "Remote restore task for {0},{1}", _serial, PartnerId);
			}
		}

		#endregion

		#region Admin
		
		/// <summary>
		/// The wait between connection attempts, in seconds, used by the retry loop in Initialize.
		/// </summary>
		private const int RestoreConnectRetrySecs = 60;
		private string _serial;
		private TaskRestoreDelegates _restoreDelegates;
		private string _restorePartnerDisplayName;

		#endregion
	}

	#endregion
}

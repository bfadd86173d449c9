/*
 * Purges the backup set held at a remote backup partner for one drive, identified by its serial.
 * Initialize checks the local and remote indexes and loads the purge LCF. It then connects to the
 * partner's agent with a fresh session id and builds a RemoteDeleteTask over the remote and local
 * index and file paths. While that task runs, its file, folder and progress callbacks feed this
 * task's reporting and logging and can fail it. CompleteTask logs the outcome and, unless the task
 * failed, removes the serial from the partner's pending remote purges and saves.
 */
using System;
using System.IO;
using BackupTasks;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using CyveNix;
using ElvaTor;
using WelteLix;

namespace RalbeVel
{
	#region TaskRemotePurge

	public class TaskRemotePurge : TaskZalmeliaThreadBase
	{
		#region Construction

		public TaskRemotePurge(string serial, int backupPartnerId) :
			base (10, UserSettings.Settings.RemoteTaskManager.LogManager(backupPartnerId),
			Properties.Resources.LMRemotePurgeFailed,
			ZalmeliaLocalStateStage.RemotePurge)
		{
			// The serial is the key for every index, LCF and drive lookup below and appears in
			// Name, so a null is rejected at construction.
			if(serial == null)
				throw new ArgumentNullException("serial");
			_serial = serial;
			PartnerId = backupPartnerId;
			ChannelId = PeerCommChannelId.ChannelRemotePurge;
			// The task starts in the connecting state and moves to Transmit only after the agent
			// has accepted the purge in Initialize.
			CommsMode = TaskCommsMode.TXConnecting;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// There is no precondition here; all checks happen in Initialize, where they can log and
		/// fail the task.
		/// </summary>
		protected override bool StartupCheck()
		{
			return true;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		protected override void Initialize()
		{
			/*
			 * Do a basic sanity check on the indexes
			 */
			BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(_serial, false, false);
			// The local index is checked first, then the remote index for this partner. Either bad
			// status logs the same message, built from the local index base path, and stops.
			if(BackupIndexManager.IndexStatusIsBad(status))
			{
				UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Error,
					String.Format(CultureInfo.CurrentCulture,
					Properties.Resources.LMRemotePurgeBadIndex,
					UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial).IndexBasePath), null, 0);
				// Returning without assigning ZalmeliaThread means CompleteTask logs nothing and
				// does not remove the serial from the pending purges.
				FailFromException(null);
				return;
			}

			status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(_serial, PartnerId, BackupIndexType.Remote, false, false);
			if(BackupIndexManager.IndexStatusIsBad(status))
			{
				UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Error,
					String.Format(CultureInfo.CurrentCulture,
					Properties.Resources.LMRemotePurgeBadIndex,
					UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial).IndexBasePath), null, 0);
				FailFromException(null);
				return;
			}

			/*
			 * Load the purge LCF for checking purposes later
			 */
			LCFManager lcfMan = UserSettings.Settings.RemotePurgeLCFManager;
			// The manager is loaded before its group path for this serial is passed to
			// RemoteDeleteTask below.
			lcfMan.Load();

			/*
			 * Where to log, among other things
			 */
			string volName = null;
			// If the drive is not present, a null volume name and a NUL letter are sent to the
			// agent, while _mappedLetter falls back to 'C' for display names only.
			char mappedLetter = '\0';

			DriveInfo di = Win32Helper.GetDriveInfoForSerial(_serial);
			if (null != di)
			{
				volName = di.VolumeLabel;
				// The letter is the first character of the root path, so a root of "E:\" gives
				// 'E'.
				mappedLetter = di.RootDirectory.FullName[0];
				_mappedLetter = mappedLetter;
			}
			else
				_mappedLetter = 'C';

			// The display name is cached for the start and completion log messages.
			_backupPartnerDisplayName = UserSettings.Settings.BackupPartnerManager.GetPartner(PartnerId).DisplayName;

			/*
			 * Are we also wiping the active file set?
			 */
			bool dowipe = UserSettings.Settings.RemoteTaskManager.HasRemoteRepairSerial(PartnerId, _serial);

			/*
			 * We'll assign the session id we'll send to the remote agent,
			 * so that we know that the messages we see on the channel
			 * are the ones the remote agent has sent to us.
			 */
			UInt16 localSessionId = UserSettings.Settings.GetNextSessionId();

			/*
			 * Connect to the remote agent.
			 */
			StartPeerTaskResult result = StartPeerTaskResult.NoResponse;
			// Any exception from the connect call is turned into a null proxy with NoResponse, so
			// it goes through the same result handling as an ordinary failed connect.
			try
			{
				Proxy = UserSettings.Settings.PeerCommManager.StartPeerPurge(PartnerId, _serial, volName, mappedLetter,
															localSessionId, dowipe,
															UserSettings.Settings.BackupIndexManager.GetGuidForSerial(_serial), out result);
			}
			catch(Exception ex)
			{
				Proxy = null;
				result = StartPeerTaskResult.NoResponse;
				DiagHelper.LogException(DiagSeverity.Error, "StartPeerPurge Failed", ex);
			}

			// The result of this call is not used here; whether to continue depends only on Proxy.
			HandleLastConnectAttemptResult(Proxy != null, result, UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId), _serial);

			if(Proxy != null)
			{
				/*
				 * Getting this far we've got the remote agent initialized
				 * and ready to go, all ready for us to start delting the files.
				 */
				UserSettings.Settings.UserMessageManager.DeleteMessage
						(UserMessageType.RemotePurgeDisabled, PartnerId);
				// Once the agent is connected, stale disabled, stopped and failed notices for this
				// partner are cleared.
				UserSettings.Settings.UserMessageManager.DeleteMessage
						(UserMessageType.RemotePurgeStopped, PartnerId);
				UserSettings.Settings.UserMessageManager.DeleteMessage
						(UserMessageType.RemotePurgeFailed, PartnerId);

				PurgeParams purgeparams = new PurgeParams(true, false, 0, UserSettings.Settings.PurgeIsDeleted, 0);

				// The remote index and file paths are passed before the local ones. The session id
				// chosen above is passed last so the delete task can match channel messages to
				// this run.
				ZalmeliaThread = new RemoteDeleteTask(true, true, false, 
					UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(_serial, PartnerId, BackupIndexType.Remote), 
					UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial, PartnerId, BackupIndexType.Remote), 
					UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(_serial), 
					UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial),
					UserSettings.Settings.RemotePurgeLCFManager.GetGroupPathForSerial(_serial), 
					false, purgeparams, UserSettings.Settings.ZalmeliaSecrets,
					new RemoteDeleteTask.FileDeleteDelegate(RemoteDeleteTask_FileDeleteDelegate),
					new RemoteDeleteTask.FolderProgressDelegate(RemoteDeleteTask_FolderProgressDelegate),
					new RemoteDeleteTask.ProgressDelegate(RemoteDeleteTask_ProgressDelegate),
					Proxy, UserSettings.Settings.PeerCommManager.GetChannel(ChannelId, PartnerId), PartnerId, 
					UserSettings.Settings.RemoteDeleteMinRecords, localSessionId);

				UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Information,
					String.Format(CultureInfo.CurrentCulture,
					Properties.Resources.LMRemotePurgeStarted, _backupPartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), null, 0);
				// Transmit is set only after ZalmeliaThread exists, and the Running stage replaces
				// the RemotePurge stage given to the base constructor.
				CommsMode = TaskCommsMode.Transmit;
				ReportStage(ZalmeliaLocalStateStage.Running);
			}
			else
			{
				// With no proxy, Failed is set and ZalmeliaThread stays null, so CompleteTask does
				// nothing.
				Failed = true;
			}

		}

		/// <summary>
		/// The log message depends only on LastException. Removing the pending serial depends only
		/// on Failed, so an interrupted run that never set Failed still removes it.
		/// </summary>
		protected override void CompleteTask()
		{
			if(ZalmeliaThread != null)
			{
				if(ZalmeliaThread.LastException == null)
				{
					UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Information,
						String.Format(CultureInfo.CurrentCulture,
						Properties.Resources.LMRemotePurgeCompleted, _backupPartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), null, 0);
				}
				else
				{
					UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Warning,
						String.Format(CultureInfo.CurrentCulture,
						Properties.Resources.LMRemotePurgeInterrupted, _backupPartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), ZalmeliaThread.LastException, 0);
				}

				if(Failed == false)
				{
					UserSettings.Settings.RemoteTaskManager.RemoveRemotePurgeSerial(PartnerId, _serial);
					UserSettings.Settings.Save(PersistItems.BackupIndexManager);
				}
			}
		}

		public override string Name
		{
			get
			{
				// Invariant culture keeps the name stable, for example "Remote purge task for
				// ABC123,4".
				return String.Format(CultureInfo.InvariantCulture, "Remote purge task for {0},{1}", _serial, PartnerId);
			}
		}

		#endregion

		#region Support

		/// <summary>
		/// Maps each file event from the delete task to progress reporting, a file log entry and,
		/// on failure, failure of the whole task.
		/// </summary>
		private void RemoteDeleteTask_FileDeleteDelegate(
			RemoteDeleteTask.FileProgress progress,
			RemoteDeleteTask.FileFailReason reason,
			ZalvoRix.FileRecord fileRecord,
			string fullBkupPathAndFilename,
			string fullDestPathAndFilename,
			uint version,
			Exception exception)
		{
			string name; 
			// The first character of the destination path is replaced with the local drive letter,
			// so "D:\dir\a.txt" with _mappedLetter 'E' becomes "E:\dir\a.txt". Null or empty paths
			// pass through unchanged.
			if(fullDestPathAndFilename != null && fullDestPathAndFilename.Length > 0)
				name = _mappedLetter + fullDestPathAndFilename.Substring(1);
			else
				name = fullDestPathAndFilename;

			// The diagnostic is written before the filters below, so failures caused by comms
			// errors or a remote abort are still recorded there.
			if(progress == RemoteDeleteTask.FileProgress.Failed)
				DiagHelper.LogException(DiagSeverity.Error, String.Format(CultureInfo.InvariantCulture, "RemoteDeleteTask_FileDeleteDelegate failed: {0}, Reason: {1}", name, reason), exception);
			// Comms exceptions and a remote abort end the callback without reporting, logging or
			// failing the task.
			if(MiscHelper.ExceptionContainsZalmeliaCommsType(exception))
			{
				return;
			}
			if(RemoteAborted)
			{
				return;
			}
			long size = 0;
			DateTime lwt = DateTime.MinValue;
			// Without a file record, the log entry gets size 0 and DateTime.MinValue.
			if(fileRecord != null)
			{
				size = fileRecord.BackupFileSize;
				lwt = MiscHelper.GetAdjustedLocalTime(fileRecord.LastWriteTime);
			}
			ReportFileProgress(TaskCommon.TranslateProgress(progress, reason), name, size, exception);
			bool log = false;
			LogEntrySeverity severity = LogEntrySeverity.Information;
			// Started is reported but not logged. Failed also fails the task. Any other value
			// leaves log false.
			switch(progress)
			{
				case RemoteDeleteTask.FileProgress.Started:
					log = false;
					break;
				case RemoteDeleteTask.FileProgress.Success:
					log = true;
					severity = LogEntrySeverity.Information;
					break;
				case RemoteDeleteTask.FileProgress.Warning:
					log = true;
					severity = LogEntrySeverity.Warning;
					break;
				case RemoteDeleteTask.FileProgress.Failed:
					log = true;
					severity = LogEntrySeverity.Error;
					FailFromException(exception);
					break;
			}
			if(log == true)
			{
				UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.File, severity, name, exception, size, (int)version, lwt);
			}
		}

		/// <summary>
		/// Builds the folder's display path from parent and subfolder, drops a trailing backslash
		/// and swaps in the mapped letter. A null folder gives a null name.
		/// </summary>
		private void RemoteDeleteTask_FolderProgressDelegate(RemoteDeleteTask.FolderProgress progress, ZalvoRix.FolderRecord folder, Exception exception)
		{
			string name = null;
			if(folder != null)
			{
				string name2 = MiscHelper.RemoveLastBackslash(Path.Combine(folder.ParentName, folder.SubfolderName));
				if(name2.Length > 0)
					name = _mappedLetter + name2.Substring(1);
				else
					name = name2;
			}
			if(progress == RemoteDeleteTask.FolderProgress.Failed)
				DiagHelper.LogMessage(DiagSeverity.Error, String.Format(CultureInfo.InvariantCulture, "RemoteDeleteTask.FolderProgress: {0}, {1}", name, exception));

			if(MiscHelper.ExceptionContainsZalmeliaCommsType(exception))
			{
				return;
			}
			if(RemoteAborted)
			{
				return;
			}
			ReportFolderProgress(TaskCommon.TranslateProgress(progress), name, exception);
			// Only a folder failure is logged, and it fails the whole task.
			if(progress == RemoteDeleteTask.FolderProgress.Failed)
			{
				UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Folder, LogEntrySeverity.Error, name, exception, 0);
				FailFromException(exception);
			}
		}

		/// <summary>
		/// Forwards the delete task's percentage to the base progress report.
		/// </summary>
		private void RemoteDeleteTask_ProgressDelegate(uint percentageComplete)
		{
			ReportProgress((int)percentageComplete);
		}

		#endregion

		#region Admin

		private string _serial;
		private string _backupPartnerDisplayName;
		/// <summary>
		/// Set in Initialize and read by the file and folder callbacks, which only run after
		/// Initialize has created the delete task.
		/// </summary>
		private char _mappedLetter;

		#endregion
	}

	#endregion
}

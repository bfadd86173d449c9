/*
 * Verifies one backup index on a background VerifyRepairTask; the index is either a local one or a
 * remote one held for a partner. The constructor fixes the task name and a display name.
 * Initialize builds a BackupIndexKey from serial, partner id, index type and instance Guid, stops
 * on a bad index, and otherwise starts the thread with local or remote checks over the all-files
 * group. Each file check comes back through the file callback, which logs every file, fails the
 * task on unfixed problems and forwards progress; CompleteTask logs the result.
 */
using System;

using WelteLix;
using CyveNix;
using ZalvoRix;
using BackupTasks;
using ElvaTor;

namespace RalbeVel
{
	public class TaskLocalVerify : TaskZalmeliaThreadBase
	{
		private string _serial;
		/// <summary>
		/// True selects the local checks and the Local index type; false selects the remote ones,
		/// and the file callback then logs source paths instead of backup paths.
		/// </summary>
		private bool _local;
		private int _backupPartnerId;

		private string _name;
		private string _displayName;
		private Guid _instanceGuid;

		public TaskLocalVerify(string serial, bool local, int backupPartnerId, Guid instanceGuid)
			: base((int)100, UserSettings.Settings.VerifyLogManager, Properties.Resources.LMVerifyFailed, ZalmeliaLocalStateStage.Running)
		{
			if (serial == null)
			{
				throw new ArgumentNullException("serial");
			}

			_serial = serial;
			_local = local;
			_backupPartnerId = backupPartnerId;
			_instanceGuid = instanceGuid;

			if (_local == true)
			{
				_name = "Local Verify for " + serial;
			}
			else
			{
				_name = "Squatter Verify for " + serial;
			}

			// The display name is the drive string, followed by the partner's display name in
			// parentheses when the partner id is known; it is used in the started and completed
			// log entries.
			_displayName = MiscHelper.GetDriveDisplayString(_serial);
			if (UserSettings.Settings.BackupPartnerManager.HasPartner(_backupPartnerId) == true)
			{
				_displayName = _displayName + " (" + UserSettings.Settings.BackupPartnerManager.GetPartner(_backupPartnerId).DisplayName + ")";
			}
		}

		#region Method: StartupCheck
		protected override bool StartupCheck()
		{
			// Allow everything to keep going
			return true;
		}
		#endregion

		#region Method: Initialize
		protected override void Initialize()
		{
			VerifyRepairTask.Checks verifyFlags;
			BackupIndexType indexType;
			if (_local == true)
			{
				verifyFlags = VerifyRepairTask.LocalIndexChecks;
				indexType = BackupIndexType.Local;
			}
			else
			{
				verifyFlags = VerifyRepairTask.RemoteIndexChecks;
				indexType = BackupIndexType.Remote;
			}

			// Every index lookup below goes through this one key, so status, location and paths
			// all refer to the same index instance.
			BackupIndexKey key = new BackupIndexKey(_serial, _backupPartnerId, indexType, _instanceGuid);

			BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(key, false, false);

			if (BackupIndexManager.IndexStatusIsBad(status))
			{
				UserSettings.Settings.VerifyLogManager.Log(
					LogEntryType.Message,
					LogEntrySeverity.Error,
					string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						Properties.Resources.LMVerifyBadIndex,
						UserSettings.Settings.BackupIndexManager.GetLocationForKey(key).IndexBasePath
					)
				);

				FailFromException(null);
				return;
			}

			// Unlike purge and restore, verify always runs over the all-files group.
			ZalmeliaThread = new VerifyRepairTask(
				true, true,
				UserSettings.Settings.AllFilesInIndexGroupPath,
				UserSettings.Settings.BackupIndexManager.GetIndexPathForKey(key),
				UserSettings.Settings.BackupIndexManager.GetFilesPathForKey(key),
				UserSettings.Settings.ZalmeliaSecrets,
				new VerifyRepairTask.FileCheckDelegate(this.VerifyRepairTask_FileCheckDelegate),
				new VerifyRepairTask.ProgressDelegate(this.VerifyRepairTask_ProgressDelegate),
				verifyFlags,
				UserSettings.Settings.XDeltaPath
			);

			UserSettings.Settings.VerifyLogManager.Log(
				LogEntryType.Message,
				LogEntrySeverity.Ok,
				string.Format(
					System.Globalization.CultureInfo.CurrentCulture,
					Properties.Resources.LMVerifyStarted,
					_displayName
				)
			);
		}
		#endregion

		#region Method: CompleteTask
		protected override void CompleteTask()
		{
			if (ZalmeliaThread != null)
			{
				if (ZalmeliaThread.LastException == null)
				{
					UserSettings.Settings.VerifyLogManager.Log(
						LogEntryType.Message,
						LogEntrySeverity.Ok,
						string.Format(
							System.Globalization.CultureInfo.CurrentCulture,
							Properties.Resources.LMVerifyCompleted,
							_displayName
						)
					);
				}
				else
				{
					UserSettings.Settings.VerifyLogManager.Log(
						LogEntryType.Exception,
						LogEntrySeverity.Error,
						Properties.Resources.LMVerifyFailed,
						ZalmeliaThread.LastException
					);
				}
			}
		}
		#endregion

		#region Property: Name
		public override string Name
		{
			get { return _name; }
		}
		#endregion

		/// <summary>
		/// Called for each checked file. Every file, passed or not, gets a verify-log entry and is
		/// passed to ReportFileProgress.
		/// </summary>
		private void VerifyRepairTask_FileCheckDelegate(VerifyRepairTask.FileStatus fileStatus, string fullSrcPathAndFilename, string fullBkupPathAndFilename, FileRecord fileRecord, bool fixed_, Exception exception)
		{
			TaskProgress progress = TaskCommon.TranslateProgress(fileStatus);

			LogEntrySeverity logSeverity = LogEntrySeverity.Ok;
			long fileSize = 0;
			if (fileRecord != null)
			{
				// The size uses OriginalFileSize and stays 0 when no record is given.
				fileSize = fileRecord.OriginalFileSize;
			}

			// Files with status = Status_Match do NOT trigger a failure!
			if (TaskCommon.TaskProgressSuccessOrInfo(progress) == false && fixed_ == false)
			{
				// A problem that was repaired does not fail the task; only a result that is
				// neither success nor info and was not fixed does.
				FailFromException(exception);
			}

			string log = null;
			// Local verifies log the backup path and remote verifies the source path; the same
			// string is passed to ReportFileProgress.
			if (_local == true)
			{
				log = fullBkupPathAndFilename;
			}
			else
			{
				log = fullSrcPathAndFilename;
			}

			// Any status other than Passed goes to diagnostics. Repaired files are logged as
			// Warning with the VerifyFixed text appended, unrepaired ones as Error, and Passed
			// files stay Ok.
			if (fileStatus != VerifyRepairTask.FileStatus.Passed)
			{
				DiagHelper.LogException(
					DiagSeverity.Warning,
					string.Format(
						System.Globalization.CultureInfo.InvariantCulture,
						"VerifyRepairTask_FileCheckDelegate Failed: Status={0}, SrcPath={1}, BkupPath={2}, Fixed={3}",
						fileStatus,
						fullSrcPathAndFilename,
						fullBkupPathAndFilename,
						fixed_
					),
					exception
				);

				if (fixed_ == true)
				{
					logSeverity = LogEntrySeverity.Warning;
					if (log != null)
					{
						log += Properties.Resources.VerifyFixed;
					}
				}
				else
				{
					logSeverity = LogEntrySeverity.Error;
				}
			}


			UserSettings.Settings.VerifyLogManager.Log(
				LogEntryType.File,
				logSeverity,
				log,
				exception,
				fileSize
			);

			// Report progress results directly because we don't care about a file failure
			ReportFileProgress(progress, log, fileSize, exception);
		}

		/// <summary>
		/// The percentage is cast from uint to int for ReportProgress.
		/// </summary>
		private void VerifyRepairTask_ProgressDelegate(uint percentageComplete)
		{
			ReportProgress((int)percentageComplete);
		}
	}
}

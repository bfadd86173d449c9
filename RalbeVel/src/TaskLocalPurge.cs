/*
 * Runs a local purge for one drive serial as a background delete thread and records each outcome.
 * Initialize checks the drive's backup index and picks the group of files to purge. It then makes
 * sure the remote purge group for the drive exists and builds the DeleteTask with three callbacks
 * into this class. During the run the callbacks forward progress, log failed files and folders,
 * and add purge statistics; on each successful deletion they also queue the deleted path for purge
 * partners. CompleteTask writes a closing completed or failed entry to the purge log.
 */
using System;

using WelteLix;
using CyveNix;
using ZalvoRix;
using BackupTasks;
using ElvaTor;

namespace RalbeVel
{
	public class TaskLocalPurge : TaskZalmeliaThreadBase
	{
		private string _serial;

		/// <summary>
		/// Set by the first successful file deletion, so that remote purge partners are registered
		/// for this serial once per task instance rather than once per file.
		/// </summary>
		private bool _addedForRemote = false;

		public TaskLocalPurge(string serial)
			: base((int)100, UserSettings.Settings.PurgeLogManager, Properties.Resources.LMPurgeFailed, ZalmeliaLocalStateStage.Running)
		{
			if (serial == null)
			{
				throw new ArgumentNullException("serial");
			}

			_serial = serial;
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
			// The index status is read first because a bad index has to stop the task before any
			// group is created or saved below.
			BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(_serial, false, false);

			// A bad index stops the task before any thread is built; ZalmeliaThread stays null, so
			// CompleteTask logs nothing further.
			if (BackupIndexManager.IndexStatusIsBad(status))
			{
				UserSettings.Settings.PurgeLogManager.Log(
					LogEntryType.Message,
					LogEntrySeverity.Error,
					string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						Properties.Resources.LMPurgeBadIndex,
						UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial).IndexBasePath
					)
				);

				FailFromException(null);
				return;
			}

			BackupIndexLocation indexLoc = UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial);

			// The second and fourth arguments are always opposite values, and both are driven by
			// PurgeIsDeleted.
			PurgeParams purgeParams = new PurgeParams(
				true,
				!UserSettings.Settings.PurgeIsDeleted,
				0,
				UserSettings.Settings.PurgeIsDeleted,
				0
			);

			string groupPath;

			// With PurgeIsDeleted the purge targets the whole index through the all-files group.
			// Otherwise it uses the drive's own backup group, which is created and saved first if
			// the serial has none, so GetGroupPathForSerial has a group to return.
			if (UserSettings.Settings.PurgeIsDeleted)
			{
				groupPath = UserSettings.Settings.AllFilesInIndexGroupPath;
			}
			else
			{
				if (!UserSettings.Settings.BackupLCFManager.HasGroupForSerial(indexLoc.Serial))
				{
					UserSettings.Settings.BackupLCFManager.AddLcfForDrive(indexLoc.Serial, indexLoc.HintLetter, indexLoc.VolumeLabel);
					UserSettings.Settings.Save(PersistItems.BackupLCFManager);
				}

				groupPath = UserSettings.Settings.BackupLCFManager.GetGroupPathForSerial(indexLoc.Serial);
			}

			// The remote purge group is ensured before the thread starts because
			// FileDeletedDelegate appends deleted paths to the group it gets from
			// RemotePurgeLCFManager.
			if (!UserSettings.Settings.RemotePurgeLCFManager.HasGroupForSerial(indexLoc.Serial))
			{
				UserSettings.Settings.RemotePurgeLCFManager.AddLcfForDrive(indexLoc.Serial, indexLoc.HintLetter, indexLoc.VolumeLabel);
				UserSettings.Settings.Save(PersistItems.RemotePurgeLCFManager);
			}

			ZalmeliaThread = new DeleteTask(
				true, true, true, false,
				purgeParams,
				groupPath,
				indexLoc.IndexPath,
				indexLoc.IndexFilesPath,
				UserSettings.Settings.ZalmeliaSecrets,
				new DeleteTask.FileDeletedDelegate(this.FileDeletedDelegate),
				new DeleteTask.FolderProgressDelegate(this.FolderProgressDelegate),
				new DeleteTask.ProgressDelegate(this.ProgressDelegate)
			);

			// The started entry is written only once the thread object exists, so the early return
			// above leaves just the bad-index error in the log.
			UserSettings.Settings.PurgeLogManager.Log(
				LogEntryType.Message,
				LogEntrySeverity.Ok,
				string.Format(
					System.Globalization.CultureInfo.CurrentCulture,
					Properties.Resources.LMPurgeStarted,
					MiscHelper.GetDriveDisplayString(_serial)
				)
			);
		}
		#endregion

		#region Method: CompleteTask
		/// <summary>
		/// Writes one closing entry: the completed message when the thread ended with no exception,
		/// otherwise that exception with the generic purge-failed text.
		/// </summary>
		protected override void CompleteTask()
		{
			if (ZalmeliaThread != null)
			{
				if (ZalmeliaThread.LastException == null)
				{
					UserSettings.Settings.PurgeLogManager.Log(
						LogEntryType.Message,
						LogEntrySeverity.Ok,
						string.Format(
							System.Globalization.CultureInfo.CurrentCulture,
							Properties.Resources.LMPurgeCompleted,
							MiscHelper.GetDriveDisplayString(_serial)
						)
					);
				}
				else
				{
					UserSettings.Settings.PurgeLogManager.Log(
						LogEntryType.Exception,
						LogEntrySeverity.Error,
						Properties.Resources.LMPurgeFailed,
						ZalmeliaThread.LastException
					);
				}
			}
		}
		#endregion

		#region Property: Name
		public override string Name
		{
			get { return "Local Purge for " + _serial; }
		}
		#endregion

		#region Delegate: FileDeletedDelegate
		/// <summary>
		/// Called by DeleteTask for each file event. Every event goes to ReportFileProgress, but
		/// only Failed and Success events produce a purge-log entry; Started and any other value
		/// are reported without one.
		/// </summary>
		private void FileDeletedDelegate(DeleteTask.FileProgress progress, DeleteTask.FileFailReason reason, FileRecord fileRecord, string fullBkupPathAndFilename, string fullDestPathAndFilename, uint version, Exception exception)
		{
			// Size and time stay 0 when no file record comes with the callback, so the statistics
			// and the log entry then show zero bytes.
			long fileSizeDelta = 0;
			long fileTime = 0;
			if (fileRecord != null)
			{
				fileSizeDelta = fileRecord.BackupFileSize;
				fileTime = fileRecord.LastWriteTime;
			}

			ReportFileProgress(TaskCommon.TranslateProgress(progress, reason), fullDestPathAndFilename, fileSizeDelta, exception);

			bool successQueue = false;
			LogEntrySeverity queueSeverity = LogEntrySeverity.Ok;
			string queueMsg = fullDestPathAndFilename;
			switch (progress)
			{
				case DeleteTask.FileProgress.Started:
					successQueue = false;
					break;

				case DeleteTask.FileProgress.Failed:
					successQueue = true;
					queueSeverity = LogEntrySeverity.Error;
					// A single failed file marks the whole purge task as failed.
					FailFromException(exception);
					DiagHelper.LogException(
						DiagSeverity.Warning,
						string.Format(
							System.Globalization.CultureInfo.InvariantCulture,
							"FileDeletedDelegate failed: {0}, Reason: {1}",
							queueMsg,
							reason
						),
						exception
					);
					
					break;

				case DeleteTask.FileProgress.Success:
					successQueue = true;
					queueSeverity = LogEntrySeverity.Ok;
					UserSettings.Settings.BackupStats.RecordPurgeFile(fileSizeDelta);

					// The flag is set before the loop, so registration runs once even if no
					// partner qualifies. Only partners that still exist and report major version 2
					// or higher get the serial, and RemoteTaskManager is saved either way.
					if (_addedForRemote == false)
					{
						_addedForRemote = true;
						foreach (int partnerId in UserSettings.Settings.PurgePartners)
						{
							if (UserSettings.Settings.BackupPartnerManager.HasPartner(partnerId) && UserSettings.Settings.BackupPartnerManager.GetPartner(partnerId).ZalmeliaMajorVer >= 2)
							{
								UserSettings.Settings.RemoteTaskManager.AddRemotePurgeSerial(partnerId, _serial);
							}
						}

						UserSettings.Settings.Save(PersistItems.RemoteTaskManager);
					}

					// Each deleted path is added to the drive's remote purge group only when purge
					// partners are configured; a null destination path is skipped.
					if (UserSettings.Settings.PurgePartners.Count > 0 && fullDestPathAndFilename != null)
					{
						UserSettings.Settings.RemotePurgeLCFManager.GetGroupForSerial(_serial).AddToIncludedFileList(fullDestPathAndFilename);
					}

					break;
			}

			if (successQueue == true)
			{
				UserSettings.Settings.PurgeLogManager.Log(
					LogEntryType.File,
					queueSeverity,
					queueMsg,
					exception,
					fileSizeDelta,
					(int)version,
					MiscHelper.GetAdjustedLocalTime(fileTime)
				);
			}
		}
		#endregion

		#region Delegate: FolderDelegate
		/// <summary>
		/// Every folder event is reported, but a failed folder is only logged and sent to
		/// diagnostics; unlike a failed file, it does not call FailFromException.
		/// </summary>
		private void FolderProgressDelegate(BackupTasks.DeleteTask.FolderProgress progress, FolderRecord folderRecord, Exception exception)
		{
			string folderName = null;
			if (folderRecord != null)
			{
				// Joins the parent and subfolder names and strips a trailing backslash. With no
				// folder record the name stays null.
				folderName = MiscHelper.RemoveLastBackslash(System.IO.Path.Combine(folderRecord.ParentName, folderRecord.SubfolderName));
			}

			ReportFolderProgress(TaskCommon.TranslateProgress(progress), folderName, exception);

			if (progress == DeleteTask.FolderProgress.Failed)
			{
				UserSettings.Settings.PurgeLogManager.Log(
					LogEntryType.Folder,
					LogEntrySeverity.Error,
					folderName,
					exception
				);

				DiagHelper.LogException(
					DiagSeverity.Warning,
					string.Format(
						System.Globalization.CultureInfo.InvariantCulture,
						"FolderProgressDelegate failed for {0}",
						folderName
					),
					exception
				);
			}
		}
		#endregion

		#region Delegate: ProgressDelegate
		/// <summary>
		/// The percentage arrives unsigned and is cast straight to int for ReportProgress.
		/// </summary>
		private void ProgressDelegate(uint percentageComplete)
		{
			ReportProgress((int)percentageComplete);
		}
		#endregion
	}
}

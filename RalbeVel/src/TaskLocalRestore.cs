/*
 * Runs a local restore for one drive serial on a background RestoreTask. Initialize will not start
 * unless the serial is mapped to a redirector whose default drive exists and the backup index is
 * not bad; otherwise it logs the reason and fails the task. The thread restores through the
 * serial's restore and deleted groups, and its file, folder and progress callbacks are routed
 * through a TaskRestoreDelegates helper. CompleteTask writes the closing completed or failed entry
 * to the restore log.
 */
using System;
using System.IO;
using System.Windows.Forms;

using WelteLix;
using CyveNix;
using ZalvoRix;
using BackupTasks;
using IComm;
using PelteRel;

using ElvaTor;

namespace RalbeVel
{
	public class TaskLocalRestore : TaskZalmeliaThreadBase
	{
		private string _serial;

		/// <summary>
		/// Holds the handlers passed to RestoreTask; it is constructed around this task instance.
		/// </summary>
		private TaskRestoreDelegates _restoreDelegates;

		public TaskLocalRestore(string serial)
			: base((int)100, UserSettings.Settings.RestoreLogManager, Properties.Resources.LMRestoreFailed, ZalmeliaLocalStateStage.Running)
		{
			if (serial == null)
			{
				throw new ArgumentNullException("serial");
			}

			_serial = serial;

			_restoreDelegates = new TaskRestoreDelegates(this);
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
			// Determine if the serial is mapped
			Redirector redir = null;
			bool missingDrive = false;

			// The mapping is checked before the index, so a missing drive is reported ahead of a
			// bad index.
			if (UserSettings.Settings.RedirectorManager.IsSerialMapped(_serial))
			{
				// Drive is mapped, see if it's available
				redir = UserSettings.Settings.RedirectorManager.GetRedirectorForSerial(_serial);
				// Probes the redirector's default drive; a NoRootDirectory type means the mapped
				// drive is not present.
				DriveInfo di = new DriveInfo(redir.DefaultDrive.ToString());
				if (di == null || di.DriveType == DriveType.NoRootDirectory)
				{
					// Mapped drive is missing
					missingDrive = true;
				}
			}
			else
			{
				// Drive is not even mapped
				missingDrive = true;
			}

			// Both the unmapped case and the absent-drive case end here, so redir is always
			// non-null by the time the thread is built below.
			if (missingDrive == true)
			{
				UserSettings.Settings.RestoreLogManager.Log(
					LogEntryType.Message,
					LogEntrySeverity.Error,
					string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						Properties.Resources.LMRestoreMissingDrive,
						MiscHelper.GetSerialDisplayString(_serial)
					)
				);

				FailFromException(null);
				return;
			}

			// Setup and start the thread
			BackupIndexStatus status = UserSettings.Settings.BackupIndexManager.GetIndexStatus(_serial, false, false);

			if (BackupIndexManager.IndexStatusIsBad(status))
			{
				UserSettings.Settings.RestoreLogManager.Log(
					LogEntryType.Message,
					LogEntrySeverity.Error,
					string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						Properties.Resources.LMRestoreBadIndex,
						UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial).IndexBasePath
					)
				);

				FailFromException(null);
				return;
			}

			// Zero means no custom restore date. Otherwise the local date is converted to UTC
			// before taking Ticks; for example, local midnight in a zone at UTC+2 becomes 22:00 on
			// the previous day.
			long customDate = 0;
			if (UserSettings.Settings.UseCustomRestoreDate == true)
			{
				customDate = UserSettings.Settings.CustomRestoreDate.ToUniversalTime().Ticks;
			}

			// Unlike purge, every path here comes from per-serial lookups, and the deleted group
			// is passed alongside the restore group.
			ZalmeliaThread = new RestoreTask(
				false,                                           // performBackup
				false,                                           // performPurge
				true,                                            // performRestore
				true,                                            // performCompareIfRestoreExists
				UserSettings.Settings.RestoreLCFManager.GetGroupPathForSerial(_serial),	// groupPath
				UserSettings.Settings.DeletedLCFManager.GetGroupPathForSerial(_serial),	// purgedGroupPath
				UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(_serial),// indexBaseDir
				UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial),// indexFilesDir
				UserSettings.Settings.ZalmeliaSecrets,              // secrets
				true,                                            // attribsOn
				UserSettings.Settings.RestoreOverwritesExisting, // overwriteFiles
				customDate,                                      // customDate
				new RestoreTask.FileRestoreDelegate(this._restoreDelegates.RestoreTask_FileDelegate),
				new RestoreTask.FolderRestoreDelegate(this._restoreDelegates.RestoreTask_FolderDelegate),
				new RestoreTask.ProgressDelegate(this._restoreDelegates.RestoreTask_ProgressDelegate),
				redir,
				UserSettings.Settings.XDeltaPath
			);

			UserSettings.Settings.RestoreLogManager.Log(
				LogEntryType.Message,
				LogEntrySeverity.Ok,
				string.Format(
					System.Globalization.CultureInfo.CurrentCulture,
					Properties.Resources.LMRestoreStarted,
					MiscHelper.GetDriveDisplayString(_serial)
				)
			);
		}
		#endregion

		#region Method: CompleteTask
		/// <summary>
		/// Nothing is logged when Initialize returned early, because no thread exists then and
		/// those paths have already logged their own error.
		/// </summary>
		protected override void CompleteTask()
		{
			if (ZalmeliaThread != null)
			{
				if (ZalmeliaThread.LastException == null)
				{
					UserSettings.Settings.RestoreLogManager.Log(
						LogEntryType.Message,
						LogEntrySeverity.Ok,
						string.Format(
							System.Globalization.CultureInfo.CurrentCulture,
							Properties.Resources.LMRestoreCompleted,
							MiscHelper.GetDriveDisplayString(_serial)
						)
					);
				}
				else
				{
					UserSettings.Settings.RestoreLogManager.Log(
						LogEntryType.Exception,
						LogEntrySeverity.Error,
						Properties.Resources.LMRestoreFailed,
						ZalmeliaThread.LastException
					);
				}
			}
		}
		#endregion

		#region Property: Name
		public override string Name
		{
			get { return "Local Restore for " + _serial; }
		}
		#endregion
	}
}

/*
 * Closes a purge run. It clears the purge request and saves the remote purge groups and state,
 * ends the purge log, and turns the session statistics into a user message and a system event log
 * entry. It then unloads every backup index. The outcome is chosen with cancellation checked
 * first, then failure, then success.
 */
using System.Diagnostics;

using WelteLix;
using CyveNix;
using BackupTasks;
using ElvaTor;

namespace RalbeVel
{
	public class TaskLocalPurgeFinalize : TaskSimpleBase
	{
		public TaskLocalPurgeFinalize()
			: base((int)-1, UserSettings.Settings.PurgeLogManager, Properties.Resources.LMPurgeFailed, ZalmeliaLocalStateStage.Finalize)
		{
		}

		protected override void DoWork()
		{
			// The request flag is cleared and saved at the start, so even a cancelled or failed
			// run leaves no pending purge. Saving RemotePurgeLCFManager persists the paths that
			// the purge file callback added.
			UserSettings.Settings.PurgeRequested = false;
			UserSettings.Settings.Save(PersistItems.RemotePurgeLCFManager | PersistItems.State);

			// The cancel entry has to come before EndLog so that it lands in this run's log.
			if (Cancelled)
			{
				UserSettings.Settings.PurgeLogManager.Log(
					LogEntryType.Message,
					LogEntrySeverity.Error,
					Properties.Resources.LMPurgeCancelled
				);
			}
			UserSettings.Settings.PurgeLogManager.EndLog();

			long userMessageFiles = 0;
			long userMessageBytes = 0;

			// The session figures are copied before ResetSession; resetting first would lose the
			// counts used in the event log text.
			BackupPartnerStats stats = UserSettings.Settings.BackupStats.GetPartnerStats(-1);
			userMessageFiles = stats.SessionPurgeFiles;
			userMessageBytes = stats.SessionPurgeBytes;
			UserSettings.Settings.BackupStats.ResetSession(-1);

			// Cancellation takes precedence over failure. Only a failed run gets Standard priority
			// and an Error event; the other two outcomes are Advisory and Information.
			if (Cancelled)
			{
				UserSettings.Settings.UserMessageManager.AddCustomMessage(
					UserMessagePriority.Advisory,
					UserMessageType.PurgeResult,
					Properties.Resources.UMPurgeCancelledTitle,
					Properties.Resources.UMPurgeCancelledText,
					string.Empty,
					Properties.Resources.UMPurgeLog
				);

				DiagHelper.LogMessageToSysEventLog(
					string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						Properties.Resources.ELMPurgeCancelled,
						userMessageFiles,
						MiscHelper.GetSizeString(userMessageBytes, 2)
					),
					EventLogEntryType.Information
				);
			}
			else if (Failed)
			{
				UserSettings.Settings.UserMessageManager.AddCustomMessage(
					UserMessagePriority.Standard,
					UserMessageType.PurgeResult,
					Properties.Resources.UMPurgeFailedTitle,
					Properties.Resources.UMPurgeFailedText,
					string.Empty,
					Properties.Resources.UMPurgeLog
				);

				DiagHelper.LogMessageToSysEventLog(
					string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						Properties.Resources.ELMPurgeFailed,
						userMessageFiles,
						MiscHelper.GetSizeString(userMessageBytes, 2)
					),
					EventLogEntryType.Error
				);
			}
			else
			{
				UserSettings.Settings.UserMessageManager.AddCustomMessage(
					UserMessagePriority.Advisory,
					UserMessageType.PurgeResult,
					Properties.Resources.UMPurgeSuccessTitle,
					Properties.Resources.UMPurgeSuccessText,
					string.Empty,
					Properties.Resources.UMPurgeLog
				);

				DiagHelper.LogMessageToSysEventLog(
					string.Format(
						System.Globalization.CultureInfo.CurrentCulture,
						Properties.Resources.ELMPurgeComplete,
						userMessageFiles,
						MiscHelper.GetSizeString(userMessageBytes, 2)
					),
					EventLogEntryType.Information
				);
			}

			// Unload indexes
			UserSettings.Settings.BackupIndexManager.UnloadAll();
		}

		public override string Name
		{
			get { return "Completing Local Purge"; }
		}
	}
}

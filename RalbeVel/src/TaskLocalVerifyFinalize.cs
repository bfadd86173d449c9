/*
 * Closes a local verify run: it records the verify time, clears the request and saves settings and
 * state, ends the verify log, and posts one user message for a cancelled, failed or successful
 * outcome.
 */
using System;

using WelteLix;
using CyveNix;
using BackupTasks;

namespace RalbeVel
{
	public class TaskLocalVerifyFinalize : TaskSimpleBase
	{
		public TaskLocalVerifyFinalize()
			: base((int)-1, UserSettings.Settings.VerifyLogManager, Properties.Resources.LMVerifyFailed, ZalmeliaLocalStateStage.Finalize)
		{
		}

		protected override void DoWork()
		{
			// The time is stamped and the request cleared before the outcome is known, so a
			// cancelled or failed verify still counts as the last verify.
			UserSettings.Settings.LastLocalVerify = DateTime.Now;
			UserSettings.Settings.LocalVerifyRequested = false;
			UserSettings.Settings.Save(PersistItems.Settings | PersistItems.State);

			// Written before EndLog so that the cancel note belongs to this run's log.
			if (Cancelled)
			{
				UserSettings.Settings.VerifyLogManager.Log(
					LogEntryType.Message,
					LogEntrySeverity.Error,
					Properties.Resources.LMVerifyCancelled
				);
			}
			UserSettings.Settings.VerifyLogManager.EndLog();

			// Cancellation is checked before failure, and only failure uses Standard priority.
			if (Cancelled)
			{
				UserSettings.Settings.UserMessageManager.AddCustomMessage(
					UserMessagePriority.Advisory,
					UserMessageType.VerifyResult,
					Properties.Resources.UMVerifyCancelledTitle,
					Properties.Resources.UMVerifyCancelledText,
					string.Empty,
					Properties.Resources.UMVerifyLog
				);
			}
			else if (Failed)
			{
				UserSettings.Settings.UserMessageManager.AddCustomMessage(
					UserMessagePriority.Standard,
					UserMessageType.VerifyResult,
					Properties.Resources.UMVerifyFailedTitle,
					Properties.Resources.UMVerifyFailedText,
					string.Empty,
					Properties.Resources.UMVerifyLog
				);
			}
			else
			{
				UserSettings.Settings.UserMessageManager.AddCustomMessage(
					UserMessagePriority.Advisory,
					UserMessageType.VerifyResult,
					Properties.Resources.UMVerifySuccessTitle,
					Properties.Resources.UMVerifySuccessText,
					string.Empty,
					Properties.Resources.UMVerifyLog
				);
			}
		}

		public override string Name
		{
			get { return "Finalizing Local Verify"; }
		}
	}
}

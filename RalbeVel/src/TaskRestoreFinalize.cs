/*
 * Closes out a restore run. It saves statistics, closes and ends the restore log, resets restore
 * settings, posts a user message and a system event log entry for the outcome, and unloads backup
 * indexes. The Cancelled, Failed, NonCommsFailed and RemoteAborted flags from the base class
 * choose the outcome, and cancellation takes precedence over failure. For a remote restore that
 * was not cancelled, it can stop right after closing the log, leaving settings, messages and
 * statistics untouched.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using WelteLix;
using System.Globalization;

using CyveNix;
using ElvaTor;
using RalbeVel.Properties;

namespace RalbeVel
{
    public class TaskRestoreFinalize : TaskSimpleBase
    {
        /// <summary>
        /// Read only in DoWork, where it enables the two early returns after the log is closed.
        /// </summary>
        private bool _restoreIsRemote;

        /// <summary>
        /// Hands the base the restore log manager, the restore-failed message resource and the
        /// Finalize stage; restoreIsRemote is kept for DoWork.
        /// </summary>
        public TaskRestoreFinalize(bool restoreIsRemote, int partnerId)
            : base(partnerId, UserSettings.Settings.RestoreLogManager, Resources.LMRestoreFailed, ZalmeliaLocalStateStage.Finalize)
        {
            _restoreIsRemote = restoreIsRemote;
        }

        /// <summary>
        /// Statistics are saved first so they persist even on an early return, and the current log
        /// is closed on every path before any early return can happen.
        /// </summary>
        protected override void DoWork()
        {
            UserSettings.Settings.BackupStats.SaveIfNeeded();

            // A cancelled run logs the cancel message before closing the log, and never takes the
            // remote early returns below.
            if (Cancelled)
            {
                UserSettings.Settings.RestoreLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, Resources.LMRestoreCancelled, null, 0);
                UserSettings.Settings.RestoreLogManager.CloseCurrentLog();
            }
            else
            {
                UserSettings.Settings.RestoreLogManager.CloseCurrentLog();
                
                // Example for a remote, uncancelled restore: Failed false continues. Failed true
                // with NonCommsFailed false returns. Failed, NonCommsFailed and RemoteAborted all
                // true returns. Failed and NonCommsFailed true with RemoteAborted false continues
                // and reports a failure. Returning skips the settings save, EndLog, messages,
                // session reset and UnloadAll.
                if (_restoreIsRemote)
                {
                    // Only if local failed do we keep local restore logs.
                    if (Failed && !NonCommsFailed)
                        return;

                    // If remote failed, but local didn't, remote will be uploading its log to our machine!
                    if (Failed && RemoteAborted)
                        return;
                }
            }

            // Clears the pending-restore flag and records whether this run was cancelled, then
            // persists settings and state in one save.
            UserSettings.Settings.RestoreRequested = false;
            UserSettings.Settings.LastRestoreCancelled = Cancelled;
            UserSettings.Settings.Save(PersistItems.Settings | PersistItems.State);

            // EndLog follows the CloseCurrentLog above on every path that reaches here.
            UserSettings.Settings.RestoreLogManager.EndLog();

            // Notify user, using overall restore result
            long lastRestoreFileNr = 0;
            long lastRestoreFileBytes = 0;
            // Session totals are copied out before ResetSession so the user message and event log
            // report this restore's file count and size.
            BackupPartnerStats backupPartnerStats = UserSettings.Settings.BackupStats.GetPartnerStats(PartnerId);
            lastRestoreFileNr = backupPartnerStats.SessionRestoreFiles;
            lastRestoreFileBytes = backupPartnerStats.SessionRestoreBytes;
            UserSettings.Settings.BackupStats.ResetSession(PartnerId);

            // Cancelled is tested first, so a run that was both cancelled and failed is reported
            // as cancelled, at Medium priority with an Information event entry.
            if (Cancelled)
            {
                UserSettings.Settings.UserMessageManager.AddCustomMessage(
                    UserMessagePriority.Medium,
                    UserMessageType.ViewMessageAndRestoreLog,
                    Resources.UMRestoreCancelledTitle,
                    Resources.UMRestoreCancelledText,
                    String.Empty,
                    Resources.UMRestoreLog);

                DiagHelper.LogMessageToSysEventLog(
                    String.Format(
                        CultureInfo.CurrentCulture,
                        Resources.ELMRestoreCancelled,
                        lastRestoreFileNr,
                        MiscHelper.GetSizeString(lastRestoreFileBytes, 2)),
                    EventLogEntryType.Information);
            }
            else if (Failed)
            {
                // Only failure gets High priority and an Error event log entry.
                UserSettings.Settings.UserMessageManager.AddCustomMessage(
                    UserMessagePriority.High,
                    UserMessageType.ViewMessageAndRestoreLog,
                    Resources.UMRestoreFailedTitle,
                    Resources.UMRestoreFailedText,
                    String.Empty,
                    Resources.UMRestoreLog);

                DiagHelper.LogMessageToSysEventLog(
                    String.Format(
                        CultureInfo.CurrentCulture,
                        Resources.ELMRestoreFailed,
                        lastRestoreFileNr,
                        MiscHelper.GetSizeString(lastRestoreFileBytes, 2)),
                    EventLogEntryType.Error);
            }
            else
            {
                UserSettings.Settings.UserMessageManager.AddCustomMessage(
                    UserMessagePriority.Medium,
                    UserMessageType.ViewMessageAndRestoreLog,
                    Resources.UMRestoreSuccessTitle,
                    Resources.UMRestoreSuccessText,
                    String.Empty,
                    Resources.UMRestoreLog);

                DiagHelper.LogMessageToSysEventLog(
                    String.Format(
                        CultureInfo.CurrentCulture,
                        Resources.ELMRestoreCompleted,
                        lastRestoreFileNr,
                        MiscHelper.GetSizeString(lastRestoreFileBytes, 2)),
                    EventLogEntryType.Information);

                // Totals go to BackupPartnerManager only on success, and only when
                // SendStatsToAccount is on.
                if (UserSettings.Settings.SendStatsToAccount)
                    UserSettings.Settings.BackupPartnerManager.RestoreComplete(PartnerId, lastRestoreFileNr, lastRestoreFileBytes);
            }

            // The early returns above skip this unload.
            UserSettings.Settings.BackupIndexManager.UnloadAll();
        }

        /// <summary>
        /// Fixed literal display name, unlike the resource texts used for messages.
        /// </summary>
        public override string Name
        {
            get { return "Completing Restore"; }
        }

    }
}

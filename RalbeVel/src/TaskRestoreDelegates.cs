/*
 * Turns restore callbacks for files, folders and overall percentage into reports on a
 * TaskZalmeliaThreadBase, plus restore-log entries and restore statistics. Each file or folder
 * callback first writes a diagnostic entry on failure. It then drops the event entirely when
 * MiscHelper.ExceptionContainsZalmeliaCommsType matches the exception or the task's RemoteAborted
 * is set. Otherwise it forwards translated progress to the task and decides from the progress kind
 * whether to log, count or fail the task. The task passed to the constructor is the only state and
 * must not be null.
 */
using System;
using System.IO;
using ZalvoRix;
using CyveNix;
using BackupTasks;
using ElvaTor;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using RalbeVel.Properties;

namespace RalbeVel
{
    public class TaskRestoreDelegates
    {
        /// <summary>
        /// The task that receives every report and failure; set once by the constructor.
        /// </summary>
        private TaskZalmeliaThreadBase _taskZalmeliaThreadBase;

        public TaskRestoreDelegates(TaskZalmeliaThreadBase taskZalmeliaThreadBase)
        {
            if (taskZalmeliaThreadBase == null)
                throw new ArgumentNullException("taskZalmeliaThreadBase");

            _taskZalmeliaThreadBase = taskZalmeliaThreadBase;
        }

        /// <summary>
        /// File callback. On Failed, the diagnostic entry is written before the comms and
        /// remote-abort checks, so even events dropped by those checks leave a diagnostic record.
        /// The RemoteAborted check ignores the progress kind, so while it is set even a Success is
        /// neither reported nor counted in statistics.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", MessageId = "Member")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        public void RestoreTask_FileDelegate(RestoreTask.FileProgress progress, FileRecord fileRecord, string fullBkupPathAndFilename, string fullDestPathAndFilename, uint version, Exception ex)
        {
            if (progress == RestoreTask.FileProgress.Failed)
            {
                DiagHelper.LogException(DiagSeverity.Error, 
                    String.Format(CultureInfo.InvariantCulture, "RestoreTask_FileDelegate failed: Src={0}, Dst={1}", fullBkupPathAndFilename, fullDestPathAndFilename), ex); 
            }

            // Completely ignore (and don't tell Peer) any exceptions which indicate a problem with comms to Peer, as that is handled elsewhere with more information.
            if (MiscHelper.ExceptionContainsZalmeliaCommsType(ex))
                return;
            
            // Ignore exceptions if remote aborted - remote will tell us about this anyway
            if (_taskZalmeliaThreadBase.RemoteAborted)
                return;

            // Stays 0 when no file record is given, and that 0 then goes to the report, the
            // statistics and the log entry.
            long fileSize = 0;
            if (fileRecord != null)
                fileSize = fileRecord.OriginalFileSize;
            
            // Every event that gets past the checks is reported here, Started and Success
            // included, before the switch decides on logging.
            _taskZalmeliaThreadBase.ReportFileProgress(TaskCommon.TranslateProgress(progress), fullDestPathAndFilename, fileSize, ex);

            // The log text defaults to the destination path; only FileExistsNoOverwrite replaces
            // it.
            string printFile = fullDestPathAndFilename;
            bool isInformation = false;
            bool log = false;
            switch (progress)
            {
                case RestoreTask.FileProgress.Started:
                case RestoreTask.FileProgress.Unwrapping:
                case RestoreTask.FileProgress.FileUpToDate:
                    log = false;
                    break;

                // Counted in restore statistics as a restored file of the original size.
                case RestoreTask.FileProgress.Success:
                    log = false;
                    UserSettings.Settings.BackupStats.RecordRestoreFile(_taskZalmeliaThreadBase.PartnerId, fileSize);
                    break;
                
                // Logged as information, not as an error.
                case RestoreTask.FileProgress.GettingFilesFromPeer:
                    isInformation = true;
                    log = true;
                    break;

                // Logged as information, with a resource-formatted message that takes the
                // destination path as its only argument.
                case RestoreTask.FileProgress.FileExistsNoOverwrite:
                    isInformation = true;
                    log = true;
                    printFile = String.Format(CultureInfo.CurrentCulture, Resources.LMRestoreFileExists, fullDestPathAndFilename);
                    break;

                // Any other kind, Failed included, is an error: the task is failed through
                // FailFromException and an Error entry is logged. Example: a Failed event with a
                // non-comms exception writes a diagnostic entry, reports progress, fails the task
                // and logs the destination path at Error severity.
                default:
                    isInformation = false;
                    log = true;
                    _taskZalmeliaThreadBase.FailFromException(ex);
                    break;
            }

            // Severity follows isInformation, and the entry also carries the exception and the
            // file size.
            if (log)
                UserSettings.Settings.RestoreLogManager.Log(LogEntryType.File, isInformation ? LogEntrySeverity.Information : LogEntrySeverity.Error, printFile, ex, fileSize);
        }

        /// <summary>
        /// Folder callback, in the same order as the file callback: diagnostic entry on failure,
        /// drop on comms exceptions or remote abort, then report. Only Failed also fails the task
        /// and writes a log entry; other folder progress kinds are reported but never logged.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", MessageId = "Member")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void RestoreTask_FolderDelegate(RestoreTask.FolderProgress progress, FolderRecord folderRecord, Exception ex)
        {
            // Stays null when no folder record is given; otherwise it is ParentName combined with
            // SubfolderName, passed through MiscHelper.RemoveLastBackslash.
            string folder = null;

            if (folderRecord != null)
                folder = MiscHelper.RemoveLastBackslash(Path.Combine(folderRecord.ParentName, folderRecord.SubfolderName));

            if (progress == RestoreTask.FolderProgress.Failed)
            {
                DiagHelper.LogException(DiagSeverity.Error, 
                    String.Format(CultureInfo.InvariantCulture, "RestoreTask_FolderDelegate failed: Folder={0}", folder), ex); 
            }

            // Completely ignore (and don't tell Peer) any exceptions which indicate a problem with comms to Peer, as that is handled elsewhere with more information.
            if (MiscHelper.ExceptionContainsZalmeliaCommsType(ex))
                return;
                
            // Ignore exceptions if remote aborted - remote will tell us about this anyway
            if (_taskZalmeliaThreadBase.RemoteAborted)
                return;

            _taskZalmeliaThreadBase.ReportFolderProgress(TaskCommon.TranslateProgress(progress), folder, ex);

            if (progress == RestoreTask.FolderProgress.Failed)
            {
                _taskZalmeliaThreadBase.FailFromException(ex);
                UserSettings.Settings.RestoreLogManager.Log(LogEntryType.Folder, LogEntrySeverity.Error, folder, ex, 0);
            }
        }

        /// <summary>
        /// Passes the value straight to ReportProgress, cast from uint to int, with no scaling.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", MessageId = "Member")]
        public void RestoreTask_ProgressDelegate(uint percentageComplete)
        {
            _taskZalmeliaThreadBase.ReportProgress((int)percentageComplete);
        }
    }
}

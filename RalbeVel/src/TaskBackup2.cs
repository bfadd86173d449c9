using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Threading;

using BackupTasks;
using WelteLix;
using CyveNix;
using SKYPE4COMLib;
using ElvaTor;

namespace RalbeVel
{
#if CODE_ANALYSIS
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
#endif
    public abstract class TaskSimpleBase : IRalbeVelTask
    {
        private const int RWLOCK_TIMEOUT = 360000;

        private Thread _monitorThread;
        private static ReaderWriterLock _rwLock = new ReaderWriterLock();
        private bool _cancelled;
        private bool _cancelIsSystemShutdown;
        private bool _completed;
        private bool _failed;
        private bool _nonCommsFailed;
        private bool _remoteAborted;
        private int _partnerId;
        private TimeSpan _timePaused;
        private LogManager _fatalErrorLogManager;
        private string _fatalErrorMessage;
        private ZalmeliaLocalStateStage _currentStage;

        //
        // Abstract declarations
        //
        protected abstract void DoWork();
        public abstract string Name { get; }

        //
        // Constructors
        //
#if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "partnerId")]
#endif
        protected TaskSimpleBase(int partnerId, LogManager fatalErrorLogManager, string fatalErrorMessage, ZalmeliaLocalStateStage defaultStage)
        {
            _partnerId = partnerId;
            _fatalErrorLogManager = fatalErrorLogManager;
            _fatalErrorMessage = fatalErrorMessage;
            _currentStage = defaultStage;
        }

        protected bool EventsHookedUp()
        {
            return (TaskProgressChanged != null &&
                    FileProgressChanged != null &&
                    FolderProgressChanged != null &&
                    PeerPauseOrResume != null &&
                    StageChanged != null);
        }

        #region Events
        public event TaskProgressChangedEventHandler TaskProgressChanged;
        public event FileProgressChangedEventHandler FileProgressChanged;
        public event FolderProgressChangedEventHandler FolderProgressChanged;
        public event PeerPauseOrResumeEventHandler PeerPauseOrResume;
        public event StageProgressChangedEventHandler StageChanged;
        #endregion

        #region Exposed Members
        public int PartnerId { get { return _partnerId; } }
        public int MaxProgress { get { return 0; } }
        public int CurrentProgress { get { return 0; } }
        public TimeSpan TimeRemaining { get { return TimeSpan.Zero; } }

        public TimeSpan TimePaused
        {
            get
            {
                _rwLock.AcquireReaderLock(RWLOCK_TIMEOUT);
                TimeSpan result = _timePaused;
                _rwLock.ReleaseReaderLock();
                return result;
            }
            set
            {
                _rwLock.AcquireWriterLock(RWLOCK_TIMEOUT);
                _timePaused = value;
                _rwLock.ReleaseWriterLock();
            }
        }

        public String CurrentFile { get { return null; } }
        public String CurrentFolder { get { return null; } }

        public ZalmeliaLocalStateStage CurrentStage
        {
            get
            {
                _rwLock.AcquireReaderLock(RWLOCK_TIMEOUT);
                ZalmeliaLocalStateStage result = _currentStage;
                _rwLock.ReleaseReaderLock();
                return result;
            }
        }

        public bool PausedLocal { get { return false; } }
        public bool PausedRemote { get { return false; } }
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Cancelled")]
        public bool Cancelled { get { _rwLock.AcquireReaderLock(RWLOCK_TIMEOUT); bool result = _cancelled; _rwLock.ReleaseReaderLock(); return result; } set { _rwLock.AcquireWriterLock(RWLOCK_TIMEOUT); _cancelled = value; _rwLock.ReleaseWriterLock(); } }
        public bool CancelIsSystemShutdown { get { _rwLock.AcquireReaderLock(RWLOCK_TIMEOUT); bool result = _cancelIsSystemShutdown; _rwLock.ReleaseReaderLock(); return result; } private set { _rwLock.AcquireWriterLock(RWLOCK_TIMEOUT); _cancelIsSystemShutdown = value; _rwLock.ReleaseWriterLock(); } }
        public bool Completed { get { _rwLock.AcquireReaderLock(RWLOCK_TIMEOUT); bool result = _completed; _rwLock.ReleaseReaderLock(); return result; } private set { _rwLock.AcquireWriterLock(RWLOCK_TIMEOUT); _completed = value; _rwLock.ReleaseWriterLock(); } }
        public bool Failed { get { _rwLock.AcquireReaderLock(RWLOCK_TIMEOUT); bool result = _failed; _rwLock.ReleaseReaderLock(); return result; } set { _rwLock.AcquireWriterLock(RWLOCK_TIMEOUT); _failed = value; _rwLock.ReleaseWriterLock(); } }
        public bool NonCommsFailed { get { _rwLock.AcquireReaderLock(RWLOCK_TIMEOUT); bool result = _nonCommsFailed; _rwLock.ReleaseReaderLock(); return result; } set { _rwLock.AcquireWriterLock(RWLOCK_TIMEOUT); _nonCommsFailed = value; _rwLock.ReleaseWriterLock(); } }
        public bool RemoteAborted { get { _rwLock.AcquireReaderLock(RWLOCK_TIMEOUT); bool result = _remoteAborted; _rwLock.ReleaseReaderLock(); return result; } set { _rwLock.AcquireWriterLock(RWLOCK_TIMEOUT); _remoteAborted = value; _rwLock.ReleaseWriterLock(); } }

#if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
#endif
        public void SampleStats(out TaskCommsMode commsMode, out long bps, out long fileSize, out long filePos)
        {
            commsMode = TaskCommsMode.None;
            bps = 0;
            fileSize = 0;
            filePos = 0;
        }
        #endregion

        #region Exposed methods
        public void Start()
        {
            _monitorThread = new Thread(DoWorkWrapper);
            _monitorThread.IsBackground = true;
            _monitorThread.Name = Name;
            _monitorThread.Start();
        }

        public bool Join(int millisecondsTimeout)
        {
            return _monitorThread == null ? true : _monitorThread.Join(millisecondsTimeout);
        }

        public void RequestPause()
        {
        }

        public void RequestResume()
        {
        }

        public void RequestCancel(bool systemShutdown)
        {
            Cancelled = true;
            CancelIsSystemShutdown = systemShutdown;
        }
        #endregion

        //
        // Private methods
        //
        private void LogUnhandledException(Exception ex)
        {
            if (_fatalErrorLogManager != null && _fatalErrorMessage != null)
            {
                _fatalErrorLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, _fatalErrorMessage, ex, 0);
            }
        }

        // Mainly handles exceptions
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void DoWorkWrapper()
        {
            DiagHelper.LogThreadStart(Thread.CurrentThread);
            try
            {
                DoWork();
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, String.Format(CultureInfo.InvariantCulture, "{0} Failed", Name), ex);
                Failed = true;
                LogUnhandledException(ex);
            }
            finally
            {
                // Signal completion to anyone who is interested
                Completed = true;

                DiagHelper.LogThreadEnd(Thread.CurrentThread);
            }
        }
    }

#if CODE_ANALYSIS
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
#endif
    public class TaskLocalBackupFinalize : TaskSimpleBase
    {
        //
        // Constructors
        //

        public TaskLocalBackupFinalize() :
            base(-1, UserSettings.Settings.BackupLogManager, Properties.Resources.LMBackupFailed, ZalmeliaLocalStateStage.Finalize)
        {
        }

        //
        // Abstract methods
        //

        protected override void DoWork()
        {
            UserSettings.Settings.LastBackupCompleted = DateTime.Now;
            UserSettings.Settings.BackupRequested = false;
            UserSettings.Settings.LastBackupCancelled = Cancelled;
            UserSettings.Settings.Save(PersistItems.UserSettings);

            if (Cancelled)
            {
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, Properties.Resources.LMBackupCancelled, null, 0);
            }
            // now always close the log after every backup.
            UserSettings.Settings.BackupLogManager.EndLog();

            // Get some stats for the user message
            long numFiles = 0;
            long numBytes = 0;
            long allNumFiles = 0;
            long allNumBytes = 0;

            {
                // Find the local stats
                BackupPartnerStats stats = UserSettings.Settings.BackupStats.GetPartnerStats(-1);
                numFiles = stats.SessionBackupFiles;
                numBytes = stats.SessionBackupBytes;
                allNumFiles = stats.Files;
                allNumBytes = stats.Bytes;
            }
            UserSettings.Settings.BackupStats.ResetSession(-1);

            if (Cancelled)
            {
                UserSettings.Settings.UserMessageManager.AddCustomMessage(UserMessagePriority.LumpSum, UserMessageType.Backup, Properties.Resources.UMBackupCancelledTitle, Properties.Resources.UMBackupCancelledText, String.Empty, Properties.Resources.UMBackupLog);
                DiagHelper.LogMessageToSysEventLog(String.Format(CultureInfo.CurrentCulture, Properties.Resources.ELMBackupCancelled, numFiles, MiscHelper.GetSizeString(numBytes, 2)), EventLogEntryType.Information);
            }
            else if (Failed)
            {
                UserSettings.Settings.UserMessageManager.AddCustomMessage(UserMessagePriority.Urgent, UserMessageType.Backup, Properties.Resources.UMBackupFailedTitle, Properties.Resources.UMBackupFailedText, String.Empty, Properties.Resources.UMBackupLog);
                DiagHelper.LogMessageToSysEventLog(String.Format(CultureInfo.CurrentCulture, Properties.Resources.ELMBackupFailed, numFiles, MiscHelper.GetSizeString(numBytes, 2)), EventLogEntryType.Error);
            }
            else
            {
                UserSettings.Settings.UserMessageManager.AddCustomMessage(UserMessagePriority.LumpSum, UserMessageType.Backup, Properties.Resources.UMBackupSuccessTitle, Properties.Resources.UMBackupSuccessText, String.Empty, Properties.Resources.UMBackupLog);
                DiagHelper.LogMessageToSysEventLog(String.Format(CultureInfo.CurrentCulture, Properties.Resources.ELMBackupComplete, numFiles, MiscHelper.GetSizeString(numBytes, 2)), EventLogEntryType.Information);

                // Show the 'export locations' message if we haven't done so already
                if (!UserSettings.Settings.ExportAdviceShown)
                {
                    UserSettings.Settings.UserMessageManager.AddCustomMessage(UserMessagePriority.LumpSum, UserMessageType.Export, Properties.Resources.UMExportAdviceTitle, Properties.Resources.UMExportAdviceText, String.Empty, Properties.Resources.UMExportBackupLocations);
                    UserSettings.Settings.ExportAdviceShown = true;
                    UserSettings.Settings.Save(PersistItems.UserSettings);
                }

                if (UserSettings.Settings.SendStatsToAccount)
                {
                    UserSettings.Settings.BackupPartnerManager.BackupComplete(-1, numFiles, numBytes, allNumFiles, allNumBytes);
                }

            }

            // unload all index files for this backup since we're done.
            UserSettings.Settings.BackupIndexManager.UnloadAll();
        }

        public override string Name { get { return "Completing Local Backup"; } }
    }

#if CODE_ANALYSIS
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
#endif
    public class TaskLocalBackupInitialize : TaskSimpleBase
    {
        //
        // Constructors
        //

        public TaskLocalBackupInitialize() :
            base(-1, UserSettings.Settings.BackupLogManager, Properties.Resources.LMBackupFailed, ZalmeliaLocalStateStage.Initialize)
        {
        }

        //
        // Abstract methods
        //

        protected override void DoWork()
        {
            // Wipe the returned catalogs if we got any, we will replace them shortly
            UserSettings.Settings.ShadowLCFManager.ClearAll();
            UserSettings.Settings.Save(PersistItems.ShadowLCFManager);

            StringCollection allCatalogSerials = UserSettings.Settings.BackupLCFManager.GetNonEmptySerialList();

            // Deal with any old remote tasks that are still hanging around
            bool taskModified = UserSettings.Settings.RemoteTaskManager.RemoveObsoleteTasks(allCatalogSerials);

            if (taskModified)
            {
                UserSettings.Settings.Save(PersistItems.RemoteTaskManager);
            }

            BackupIndexManager.DoIndexStartup();

            // Check for folders moved around on disk
            List<SpecialFolderMapping> movedList = SpecialFolderMapping.UpdateMappings();
            if (movedList != null && movedList.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (SpecialFolderMapping move in movedList)
                {
                    sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", move.ExpectedPath, Properties.Resources.UMFoldersMovedFolderText, move.ActualPath));
                }

                UserSettings.Settings.UserMessageManager.AddCustomMessage(UserMessagePriority.ActNow, UserMessageType.Warning, Properties.Resources.UMFoldersMovedTitle, String.Format(CultureInfo.CurrentCulture, Properties.Resources.UMFoldersMovedText, sb), null, null);
            }

            try
            {
                // Is VSS missing
                if (Win32Helper.IsServiceMissingOrDisabled(Properties.Settings.Default.VSSName1) || Win32Helper.IsServiceMissingOrDisabled(Properties.Settings.Default.VSSName2))
                {
                    UserSettings.Settings.UserMessageManager.AddCustomMessage(UserMessagePriority.ActNow, UserMessageType.VSS, Properties.Resources.UMVSSWarningTitle, Properties.Resources.UMVSSWarningText, HelpTopic.VssWarningUserMessage.ToString(), Properties.Resources.UMVSSHelpLink);
                }
            }
            catch (System.ComponentModel.Win32Exception win32ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "Failed to check VSS services", win32ex);
            }
        }

        public override string Name { get { return "Initializing for Local Backup"; } }
    }

#if CODE_ANALYSIS
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
#endif
    public class TaskLocalCheckDeleted : TaskZalmeliaThreadBase
    {
        private string _serial;
        public TaskLocalCheckDeleted(string serial) :
            base(10, UserSettings.Settings.BackupLogManager, Properties.Resources.LMCheckDeletedFailed, ZalmeliaLocalStateStage.CheckDeleted)
        {
            if (serial == null) { throw new ArgumentNullException("serial"); }
            _serial = serial;
        }

        //
        // Abstract methods
        //

        protected override bool StartupCheck()
        {
            return true;
        }

        protected override void Initialize()
        {
            DriveInfo drive = Win32Helper.GetDriveInfoForSerial(_serial);
            if (drive == null)
            {
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMCheckDeletedMissingDrive, MiscHelper.GetSerialDisplayString(_serial)), null, 0);
                FailFromException(null /* no exception */);
                return;
            }

            BackupIndexStatus indexStatus = UserSettings.Settings.BackupIndexManager.GetIndexStatus(_serial, false /* checkFilesFolder */, false /* forceLoad */);
            if (BackupIndexManager.IndexStatusIsBad(indexStatus))
            {
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMCheckDeletedBadIndex, UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial).IndexBasePath), null, 0);
                FailFromException(null /* no exception */);
                return;
            }

            char drivePath = drive.RootDirectory.FullName[0];
            ZalmeliaThread = new BackupTasks.CheckDeletedTask(true, true, UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(_serial), UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial), UserSettings.Settings.ZalmeliaSecrets, new Redirector(drivePath), CheckDeleted_ProgressDelegate);
            UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Information, String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMCheckDeletedStarted, MiscHelper.GetDriveDisplayString(_serial)), null, 0);
        }

        protected override void CompleteTask()
        {
            if (ZalmeliaThread == null)
            {
                // Not even initialized because we were cancelled before we even began
            }
            else if (ZalmeliaThread.LastException != null)
            {
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Error, Properties.Resources.LMCheckDeletedFailed, ZalmeliaThread.LastException, 0);
            }
            else
            {
                UserSettings.Settings.BackupLogManager.Log(LogEntryType.Message, LogEntrySeverity.Information, String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMCheckDeletedCompleted, MiscHelper.GetDriveDisplayString(_serial)), null, 0);
            }
        }

        public override string Name { get { return "Local Check Deleted for " + _serial; } }

        private void CheckDeleted_ProgressDelegate(uint percentageComplete)
        {
            ReportProgress((int)percentageComplete);
        }
    }

}

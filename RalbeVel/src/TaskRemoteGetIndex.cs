using System;
using System.Management;
using System.Globalization;

using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

using WelteLix;
using CyveNix;
using ElvaTor;
using PelteRel;
using BackupTasks;

namespace RalbeVel
{
    public class TaskRemoteGetIndex : TaskZalmeliaThreadBase
    {
        #region Private state

        /// <summary>
        /// Drive serial used, together with PartnerId, as the key for this partner's remote index.
        /// </summary>
        private string _serial;
        private string _backupPartnerDisplayName;

        #endregion
        #region Task

        /// <summary>
        /// A null serial is rejected at construction because every index lookup depends on it.
        /// </summary>
        public TaskRemoteGetIndex(string serial, int backupPartnerId)
            : base(10, UserSettings.Settings.RemoteTaskManager.LogManager(backupPartnerId), Properties.Resources.LMRemoteGetIndexFailed, ZalmeliaLocalStateStage.Initialize)
        {
            if (serial == null) throw new ArgumentNullException("serial");

            _serial = serial;
            // work out which remote we are executing this task for, passed in as a parameter
            PartnerId = backupPartnerId;
            
            // use the remote GetIndex channel
            ChannelId = PeerCommChannelId.ChannelGetIndex;

            // we want to indicate that we are receiving a file
            CommsMode = TaskCommsMode.RXConnecting;
        }

        // Any checks that have to be done before the task even starts (overriden from the base). 
        protected override bool StartupCheck()
        {
            // We are going to try to connect. If that fails, the connection will be retried in the background,
            // so as long as we are not aborted, return true
            return true;        
        }

        /// <summary>
        /// Initialize - called when the task is started, before calling ThreadProc.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void Initialize()
        {
            BackupIndexLocation location;

            // Any existing remote index for this serial and partner is removed first, so the
            // download always starts from an empty location.
            if (UserSettings.Settings.BackupIndexManager.HasLocationForSerial(_serial, PartnerId, BackupIndexType.Remote))
            {
                location = UserSettings.Settings.BackupIndexManager.GetLocationForSerial(_serial, PartnerId, BackupIndexType.Remote);

                DiagHelper.LogMessage(DiagSeverity.Debug, String.Format(CultureInfo.InvariantCulture,
                    "TaskRemoteGetIndex: Index {0} exists, deleting prior to download...",
                    location));

                // checks whether the index is already loaded before trying to delete it
                if (UserSettings.Settings.BackupIndexManager.IsIndexForSerialLoaded(_serial, PartnerId, BackupIndexType.Remote))
                {
                    UserSettings.Settings.BackupIndexManager.UnloadBackupIndexForSerial(_serial, PartnerId, BackupIndexType.Remote);
                }

                UserSettings.Settings.BackupIndexManager.DeleteIndex(location);
            }
            
            // choose a location and persist it for next time
            UserSettings.Settings.BackupIndexManager.ChooseAndAddLocationForSerial(_serial, PartnerId, BackupIndexType.Remote, 0);
            // The new location is saved before connecting, so it stays recorded even if the
            // connection then fails.
            UserSettings.Settings.Save(PersistItems.BackupIndexManager);

            // write a registry entry (only used to tell remote whether backups are on a drive or not)
            UserSettings.Settings.BackupIndexManager.SetIndexRegistryString(UserSettings.Settings.BackupIndexManager.GetGuidForSerial(_serial).ToString(), _serial, PartnerId,
                BackupIndexType.Remote, BackupIndexRegistryId.InstanceGUID, 0, 0);

            // cache the remote name for logging purposes
            _backupPartnerDisplayName = UserSettings.Settings.BackupPartnerManager.GetPartner(PartnerId).DisplayName;

            ushort sessionId = UserSettings.Settings.GetNextSessionId();

            // Starts as the error result so that an exception before the out value is set still
            // reports an error.
            StartPeerTaskResult possibleTaskResult = StartPeerTaskResult.NoResponse;

            // Proxy is NULL if we couldn't complete initialization, otherwise is valid
            try
            {
                // Any exception leaves Proxy null, which makes the task fail below instead of
                // throwing out of Initialize.
                Proxy = UserSettings.Settings.PeerCommManager.StartIndexSend(PartnerId, _serial, sessionId,
                    UserSettings.Settings.BackupIndexManager.GetGuidForSerial(_serial), out possibleTaskResult);
            }
            catch (Exception ex)
            {
                Proxy = null;
                possibleTaskResult = StartPeerTaskResult.NoResponse;

                DiagHelper.LogException(DiagSeverity.Error, "StartIndexSend Failed", ex);
            }

            // Called whether the connection worked or not, so both outcomes pass through one place
            // before the Proxy check.
            HandleLastConnectAttemptResult(Proxy != null, possibleTaskResult, UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId), _serial);

            // Without a proxy the worker thread is never created, so CompleteTask logs nothing for
            // this run.
            if (Proxy != null)
            {
                // Some more stuff might not have been set yet - do them now
                UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.PeerCommFailed, PartnerId);
                // Messages left by earlier connection failures are cleared once a connection
                // succeeds.
                UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.RemoteBadPublicKey, PartnerId);
                UserSettings.Settings.UserMessageManager.DeleteMessage(UserMessageType.RemoteBadConnectionSetup, PartnerId);

                // now initialise the task on success
                ZalmeliaThread = new GetBkupIndexTask(true /* parallel get index */, 
                                                   true /* double checking space */,
                                                   UserSettings.Settings.BackupIndexManager.GetIndexPathForSerial(_serial, PartnerId, BackupIndexType.Remote),
                                                   UserSettings.Settings.BackupIndexManager.GetFilesPathForSerial(_serial, PartnerId, BackupIndexType.Remote),
                                                   UserSettings.Settings.ZalmeliaSecrets,
                                                   null,
                                                   new GetBkupIndexTask.ProgressDelegate(GetBkupIndexTask_ProgressDelegate),
                                                   Proxy, UserSettings.Settings.PeerCommManager.GetChannel(ChannelId, PartnerId), PartnerId, sessionId);


                UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Ok,
                    String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMRemoteGetIndexStarted,
                    _backupPartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), null, 0);


                // We are only interested in messages going back to BbClient regarding cancelling the comms that we started (PAUSE)
                this.CommsMode = TaskCommsMode.Receive;

                this.ReportStage(ZalmeliaLocalStateStage.DownloadIndex);
            }
            else
            {
                // Marked failed without throwing.
                this.Failed = true;
            }           
        }

        // Tidy up on task completion
        protected override void CompleteTask()
        {
            // Unlike the check-deleted task, nothing is removed from a task queue here; only the
            // result is logged.
            if (ZalmeliaThread != null)
            {
                if (ZalmeliaThread.LastException == null)
                {
                    UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Ok,
                        String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMRemoteGetIndexCompleted,
                        _backupPartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), null, 0);
                }
                else
                {
                    UserSettings.Settings.RemoteTaskManager.LogManager(PartnerId).Log(LogEntryType.Message, LogEntrySeverity.Warning,
                        String.Format(CultureInfo.CurrentCulture, Properties.Resources.LMRemoteGetIndexInterrupted,
                        _backupPartnerDisplayName, MiscHelper.GetDriveDisplayString(_serial)), ZalmeliaThread.LastException, 0);
                }
            }
        }


        public override string Name
        {
            get 
            {
                // Current culture, unlike the check-deleted task's name, so the text can differ
                // between locales.
                return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                    "Remote get index task for {0}, {1}", _serial, PartnerId);
            }
        }


        #endregion
        #region Remote get index task events

        private void GetBkupIndexTask_ProgressDelegate(uint percentageComplete)
        {
            // The value is passed on as it is, with no check that it is at most 100.
            ReportProgress((int)percentageComplete);
        }

        #endregion
    }
}

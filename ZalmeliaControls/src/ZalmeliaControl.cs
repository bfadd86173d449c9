using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using CyveNix;
using ElvaTor;
using RalbeVel;
using WelteLix;

namespace ZalmeliaControls
{
    /// <summary>
    /// The GUI's engine (WelteLix.IZalmeliaControl): connects the service and Skype as the command line
    /// does (RalbeVel.CommandLineProcessor), then runs on its own monitor thread the tasks that are due
    /// (restore, purge, local backup, verify, remote backup) through RalbeVel.TaskFactory, serves the
    /// partners' peer tasks, polls the web service (CwsHelper.RunPeriodicTasks) and reports state,
    /// progress and stats through the interface's events.
    /// </summary>
    public class ZalmeliaControl : IZalmeliaControl
    {
        #region Constants

        private const int MonitorIntervalMS = 1000;
        private const int HighFrequencyIntervalMS = 250;
        private const int ShutdownWaitMS = 60000;
        private const int SkypeAttachWaitMS = 10000;
        private const int PeriodicTasksMinutes = 15;

        #endregion

        #region Fields

        private readonly object _lock = new object();
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private Thread _monitorThread;
        private volatile bool _shutdownRequested;
        private bool _shutdownComplete;
        private bool _guiStarted;
        private int _preventCount;
        private bool _highFrequencyMonitor;
        private readonly Queue<GuiAction> _guiActions = new Queue<GuiAction>();

        private IRalbeVelTask _localTask;
        private ZalmeliaLocalState _localState = ZalmeliaLocalState.Startup;
        private ZalmeliaLocalState _previousLocalState = ZalmeliaLocalState.Startup;
        private ZalmeliaLocalState _taskState = ZalmeliaLocalState.Idle;
        private ZalmeliaLocalStateStage _stage = ZalmeliaLocalStateStage.None;
        private bool _paused;
        private bool _localPausedByPartner;
        private string _currentFile;
        private bool _currentFileIsPreparing;
        private string _currentFolder;
        private TaskCommsMode _localCommsMode;
        private long _localBps, _localTXFileLength, _localTXFilePos;

        private int _remoteRequestPartnerId = -1;
        private DateTime _nextRemoteBackup = DateTime.MinValue;
        private DateTime _nextPeriodicTasks = DateTime.MinValue;
        private bool _forcePartnerUpdate;
        private bool _commsConnected;
        private bool _skypeConnectRequested;

        private readonly List<IRalbeVelTask> _peerTasks = new List<IRalbeVelTask>();
        private readonly Dictionary<int, ZalmeliaPeerState> _peerStates = new Dictionary<int, ZalmeliaPeerState>();
        private readonly Dictionary<int, ZalmeliaPeerState> _previousPeerStates = new Dictionary<int, ZalmeliaPeerState>();
        private readonly Dictionary<int, PartnerStats> _peerStats = new Dictionary<int, PartnerStats>();
        private bool _peerEventsAttached;

        #endregion

        #region Events

        public event ZalmeliaControlShutdownCompleteEventHandler ShutdownComplete;
        public event ZalmeliaControlGuiRequestEventHandler GuiRequest;
        public event LocalStateChangedEventHandler LocalStateChanged;
        public event PeerStateChangedEventHandler PeerStateChanged;
        public event FolderStartedEventHandler FolderStarted;
        public event FileStartedEventHandler FileStarted;
        public event ZalmeliaControlProgressChangedEventHandler ProgressChanged;
        public event ZalmeliaControlStatsChangedEventHandler StatsChanged;
        public event PauseResumeCancelChangedEventHandler PauseResumeCancelChanged;
        public event PartnerPauseResumeChangedEventHandler PartnerPauseResumeChanged;
        public event TaskCompleteEventHandler LocalTaskComplete;
#pragma warning disable 67 // the update check has no caller in this start (UpdatePromptDialog is never created)
        public event UpdateUIRequestEventHandler UpdateUIRequest;
#pragma warning restore 67
        public event ZalmeliaControlCheckPartnerUpdatesEventHandler CheckPartnerUpdates;
        public event ZalmeliaControlUpdateSleepStateEventHandler UpdateSleepState;

        #endregion

        #region Properties

        public bool HighFrequencyMonitor
        {
            get { return _highFrequencyMonitor; }
            set { _highFrequencyMonitor = value; _wake.Set(); }
        }

        public bool IsShutdownComplete
        {
            get { lock (_lock) return _shutdownComplete; }
        }

        public ZalmeliaLocalState LocalState
        {
            get { lock (_lock) return _localState; }
        }

        public ZalmeliaLocalState PreviousLocalState
        {
            get { lock (_lock) return _previousLocalState; }
        }

        public ZalmeliaLocalStateStage LocalStateStage
        {
            get { lock (_lock) return _stage; }
        }

        public int MaxProgress
        {
            get { IRalbeVelTask task = _localTask; return task == null ? 0 : task.MaxProgress; }
        }

        public int CurrentProgress
        {
            get { IRalbeVelTask task = _localTask; return task == null ? 0 : task.CurrentProgress; }
        }

        public TimeSpan TimeRemaining
        {
            get { IRalbeVelTask task = _localTask; return task == null ? TimeSpan.Zero : task.TimeRemaining; }
        }

        public string CurrentFile
        {
            get { lock (_lock) return _currentFile; }
        }

        public bool CurrentFileIsPreparing
        {
            get { lock (_lock) return _currentFileIsPreparing; }
        }

        public string CurrentFolder
        {
            get { lock (_lock) return _currentFolder; }
        }

        public int LocalPartnerID
        {
            get { IRalbeVelTask task = _localTask; return task == null ? -1 : task.PartnerId; }
        }

        public TaskCommsMode LocalCommsMode
        {
            get { lock (_lock) return _localCommsMode; }
        }

        public long LocalBps
        {
            get { lock (_lock) return _localBps; }
        }

        public long LocalTXFileLength
        {
            get { lock (_lock) return _localTXFileLength; }
        }

        public long LocalTXFilePos
        {
            get { lock (_lock) return _localTXFilePos; }
        }

        public bool LocalTaskPausedByPartner
        {
            get { lock (_lock) return _localPausedByPartner; }
        }

        public bool PauseAvailable
        {
            get { lock (_lock) return !_paused && _localState != ZalmeliaLocalState.Startup; }
        }

        public bool ResumeAvailable
        {
            get { lock (_lock) return _paused; }
        }

        public bool CancelAvailable
        {
            get { return _localTask != null; }
        }

        /// <summary>
        /// True once the service answers (set by StartZalmelia's connection step).
        /// </summary>
        public bool ServiceConnected { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the monitor thread; it connects the service and Skype, then runs what is due.
        /// </summary>
        public void StartZalmelia()
        {
            if (_monitorThread != null)
                return;
            _monitorThread = new Thread(new ThreadStart(MonitorThread));
            _monitorThread.Name = "Zalmelia Control Monitor";
            _monitorThread.IsBackground = true;
            _monitorThread.Start();
        }

        public void RequestShutdown()
        {
            _shutdownRequested = true;
            _wake.Set();
            if (_monitorThread == null)
                FinishShutdown();
        }

        public void RequestPause()
        {
            IRalbeVelTask task;
            lock (_lock)
            {
                if (_paused || _localState == ZalmeliaLocalState.Startup)
                    return;
                _paused = true;
                task = _localTask;
            }
            if (task != null)
                task.RequestPause();
            SetLocalState(ZalmeliaLocalState.Paused);
            RaisePauseResumeCancel();
        }

        public void RequestResume()
        {
            IRalbeVelTask task;
            lock (_lock)
            {
                if (!_paused)
                    return;
                _paused = false;
                task = _localTask;
            }
            if (task != null)
                task.RequestResume();
            SetLocalState(task != null ? _taskState : ZalmeliaLocalState.Idle);
            RaisePauseResumeCancel();
            _wake.Set();
        }

        public void RequestCancel(bool cancelIsSystem)
        {
            IRalbeVelTask task = _localTask;
            if (task == null)
                return;
            // A paused task has to run again to see the cancel.
            RequestResume();
            task.RequestCancel(cancelIsSystem);
        }

        public void PreventTasks()
        {
            lock (_lock) _preventCount++;
        }

        public void AllowTasks()
        {
            lock (_lock)
            {
                if (_preventCount > 0)
                    _preventCount--;
            }
            _wake.Set();
        }

        public void RequestBackup()
        {
            UserSettings.Settings.BackupRequested = true;
            UserSettings.Settings.Save(PersistItems.UserSettings);
            _wake.Set();
        }

        public void RequestRemoteBackup(int partnerId)
        {
            lock (_lock) _remoteRequestPartnerId = partnerId;
            _wake.Set();
        }

        /// <summary>
        /// From here on tasks run. A first run (UserSettings.IsConfigurationAssistantNeeded) asks for the
        /// Configuration Assistant first, with tasks prevented: the GUI calls AllowTasks when it closes.
        /// </summary>
        public void GuiStartupComplete()
        {
            bool assistant = UserSettings.Settings.IsConfigurationAssistantNeeded();
            lock (_lock)
            {
                if (assistant)
                    _preventCount++;
                _guiStarted = true;
            }
            if (assistant)
                RaiseGuiRequest(GuiAction.ConfigurationAssistant);
            _wake.Set();
        }

        /// <summary>
        /// The next screen the GUI was asked for by GuiRequest, or GuiAction.None.
        /// </summary>
        public GuiAction NextGuiAction()
        {
            lock (_lock) return _guiActions.Count > 0 ? _guiActions.Dequeue() : GuiAction.None;
        }

        #endregion

        #region Partner methods

        public ZalmeliaPeerState GetPeerState(int partnerId)
        {
            lock (_lock)
            {
                ZalmeliaPeerState state;
                return _peerStates.TryGetValue(partnerId, out state) ? state : ZalmeliaPeerState.Idle;
            }
        }

        public ZalmeliaPeerState GetPreviousPeerState(int partnerId)
        {
            lock (_lock)
            {
                ZalmeliaPeerState state;
                return _previousPeerStates.TryGetValue(partnerId, out state) ? state : ZalmeliaPeerState.Idle;
            }
        }

        public TaskCommsMode GetPeerCommsMode(int partnerId)
        {
            lock (_lock)
            {
                PartnerStats stats;
                return _peerStats.TryGetValue(partnerId, out stats) ? stats.CommsMode : TaskCommsMode.None;
            }
        }

        public long GetPeerBps(int partnerId)
        {
            lock (_lock)
            {
                PartnerStats stats;
                return _peerStats.TryGetValue(partnerId, out stats) ? stats.Bps : 0;
            }
        }

        public bool GetPeerTaskPausedByPartner(int partnerId)
        {
            lock (_lock)
            {
                foreach (IRalbeVelTask task in _peerTasks)
                    if (task.PartnerId == partnerId && !task.Completed)
                        return task.PausedRemote;
                return false;
            }
        }

        #endregion

        #region Monitor thread

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void MonitorThread()
        {
            DiagHelper.LogThreadStart(Thread.CurrentThread);

            ServiceConnected = ConnectService();
            if (!ServiceConnected)
                RaiseGuiRequest(GuiAction.ServiceError);
            SetLocalState(ZalmeliaLocalState.Idle);
            RaisePauseResumeCancel();

            while (!_shutdownRequested)
            {
                try
                {
                    bool guiStarted;
                    lock (_lock) guiStarted = _guiStarted;

                    if (guiStarted)
                    {
                        ConnectComms();
                        RunPeriodicTasks();
                    }
                    SweepPeerTasks();

                    IRalbeVelTask task = _localTask;
                    if (task != null)
                    {
                        if (task.Completed)
                            FinishLocalTask(task);
                        else
                            RaiseStats(task);
                    }
                    else if (guiStarted && TasksAllowed())
                    {
                        StartNextTask();
                    }
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.Error, "Zalmelia control monitor pass failed", ex);
                }

                _wake.WaitOne(_highFrequencyMonitor ? HighFrequencyIntervalMS : MonitorIntervalMS);
            }

            Shutdown();
            DiagHelper.LogThreadEnd(Thread.CurrentThread);
            FinishShutdown();
        }

        private bool TasksAllowed()
        {
            lock (_lock) return _preventCount == 0 && !_paused;
        }

        /// <summary>
        /// As CommandLineProcessor.ConnectService: connect by name, then ask the service whether it is alive.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static bool ConnectService()
        {
            try
            {
                UserSettings.Settings.CsConn.ConnectClient(RalbeVel.Properties.Settings.Default.ServiceConnectionName);
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.NonCriticalError, "Service connection failed", ex);
            }
            return UserSettings.Settings.IsDortaVikAlive();
        }

        /// <summary>
        /// As CommandLineProcessor.ConnectComms, without its unbounded waits: when Skype is not running or
        /// does not attach, the GUI is asked (once) to show the Skype connect screen, and the next pass
        /// tries again.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ConnectComms()
        {
            // Comms wait for the Configuration Assistant, where the user chooses whether Skype is used.
            if (_commsConnected || !UserSettings.Settings.CommsNeeded || UserSettings.Settings.IsConfigurationAssistantNeeded())
                return;

            try
            {
                if (!UserSettings.Settings.IsSkypeAPIAttached())
                {
                    if (UserSettings.Settings.Skype.Client.IsRunning)
                    {
                        UserSettings.Settings.Skype.Attach(-1, false);
                        DateTime end = DateTime.Now.AddMilliseconds(SkypeAttachWaitMS);
                        while (!UserSettings.Settings.IsSkypeAPIAttached() && DateTime.Now < end && !_shutdownRequested)
                            Thread.Sleep(250);
                    }
                    if (!UserSettings.Settings.IsSkypeAPIAttached())
                    {
                        if (!_skypeConnectRequested)
                        {
                            _skypeConnectRequested = true;
                            RaiseGuiRequest(GuiAction.SkypeConnect);
                        }
                        return;
                    }
                }

                string clientVer;
                string apiVer;
                UserSettings.Settings.GetSkypeVersions(out clientVer, out apiVer);
                DiagHelper.LogMessage(DiagSeverity.Informational,
                    string.Format(CultureInfo.InvariantCulture, "Skype API Connected (Client: {0}, API: {1})", clientVer, apiVer));
                UserSettings.Settings.UpdateRemoteBackupList();
                UserSettings.Settings.PeerCommManager.Connect();
                AttachForPeerConnections();
                _commsConnected = true;
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "ConnectComms Failed", ex);
                if (!_skypeConnectRequested)
                {
                    _skypeConnectRequested = true;
                    RaiseGuiRequest(GuiAction.SkypeConnect);
                }
            }
        }

        /// <summary>
        /// Web-service polling: licence and partner list (CwsHelper.RunPeriodicTasks); rejected saved
        /// credentials ask the GUI for the login screen.
        /// </summary>
        private void RunPeriodicTasks()
        {
            bool force;
            lock (_lock)
            {
                force = _forcePartnerUpdate;
                if (!force && DateTime.Now < _nextPeriodicTasks)
                    return;
                _forcePartnerUpdate = false;
                _nextPeriodicTasks = DateTime.Now.AddMinutes(PeriodicTasksMinutes);
            }

            UserSettings settings = UserSettings.Settings;
            if (settings.ZalmeliaWebServicesToken == null && !settings.IsConfigurationAssistantNeeded()
                && !String.IsNullOrEmpty(settings.Email))
            {
                bool failedToCall;
                if (!CwsHelper.Login(out failedToCall) && !failedToCall)
                    RaiseGuiRequest(GuiAction.Login);
            }

            CwsHelper.RunPeriodicTasks(force);

            if (settings.IsPro && !settings.ProWelcomePosted)
            {
                settings.UserMessageManager.AddCustomMessage(UserMessagePriority.LumpSum, UserMessageType.Information,
                    RalbeVel.Properties.Resources.UMProWelcomeTitle, RalbeVel.Properties.Resources.UMProWelcomeText, String.Empty, String.Empty);
                settings.ProWelcomePosted = true;
                settings.Save(PersistItems.UserSettings);
            }

            if (CheckPartnerUpdates != null)
                CheckPartnerUpdates(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts the first job that is due, in this order: a partner the user asked for, restore, purge,
        /// local backup, local verify, remote backup.
        /// </summary>
        private void StartNextTask()
        {
            UserSettings settings = UserSettings.Settings;
            IRalbeVelTask task = null;
            ZalmeliaLocalState state = ZalmeliaLocalState.Idle;

            int requested;
            lock (_lock)
            {
                requested = _remoteRequestPartnerId;
                _remoteRequestPartnerId = -1;
            }
            if (requested >= 0)
            {
                task = TaskFactory.CreateRemoteBackup(requested);
                state = ZalmeliaLocalState.RemoteBackup;
            }

            if (task == null && settings.RestoreRequested)
            {
                task = TaskFactory.CreateRestore();
                state = settings.RestoreIsRemote ? ZalmeliaLocalState.RemoteRestore : ZalmeliaLocalState.LocalRestore;
                if (task == null)
                    settings.RestoreRequested = false;
            }

            if (task == null && settings.PurgeRequested)
            {
                task = TaskFactory.CreatePurge();
                state = ZalmeliaLocalState.LocalPurge;
                if (task == null)
                    settings.PurgeRequested = false;
            }

            if (task == null && settings.LocalBackupEnabled && settings.IsBackupNeeded())
            {
                task = TaskFactory.CreateLocalBackup();
                state = ZalmeliaLocalState.LocalBackup;
                if (task == null && settings.BackupRequested)
                    settings.BackupRequested = false; // nothing selected to back up
            }

            if (task == null && settings.LastBackupCompleted != DateTime.MinValue && (settings.LocalVerifyRequested
                || (settings.LocalVerifyDays > 0 && DateTime.Now > settings.LastLocalVerify.AddDays(settings.LocalVerifyDays))))
            {
                task = TaskFactory.CreateLocalVerify();
                state = ZalmeliaLocalState.LocalVerify;
            }

            if (task == null && _commsConnected && settings.RemoteBackupEnabled && DateTime.Now >= _nextRemoteBackup)
            {
                task = TaskFactory.CreateRemoteBackup(-1);
                state = ZalmeliaLocalState.RemoteBackup;
            }

            if (task != null)
                StartLocalTask(task, state);
        }

        private void StartLocalTask(IRalbeVelTask task, ZalmeliaLocalState state)
        {
            lock (_lock)
            {
                _taskState = state;
                _stage = task.CurrentStage;
                _currentFile = null;
                _currentFolder = null;
                _localPausedByPartner = false;
            }
            task.FileProgressChanged += task_FileProgressChanged;
            task.FolderProgressChanged += task_FolderProgressChanged;
            task.TaskProgressChanged += task_TaskProgressChanged;
            task.StageChanged += task_StageChanged;
            task.PeerPauseOrResume += task_PeerPauseOrResume;
            _localTask = task;

            if (UserSettings.Settings.PreventSleep && UpdateSleepState != null)
                UpdateSleepState(this, new SleepStateEventArgs(false));

            SetLocalState(state);
            RaisePauseResumeCancel();
            DiagHelper.LogMessage(DiagSeverity.Informational, "Starting " + task.Name);
            task.Start();
        }

        private void FinishLocalTask(IRalbeVelTask task)
        {
            task.FileProgressChanged -= task_FileProgressChanged;
            task.FolderProgressChanged -= task_FolderProgressChanged;
            task.TaskProgressChanged -= task_TaskProgressChanged;
            task.StageChanged -= task_StageChanged;
            task.PeerPauseOrResume -= task_PeerPauseOrResume;

            ZalmeliaLocalState state;
            lock (_lock)
            {
                state = _taskState;
                _localTask = null;
                _paused = false;
                _stage = ZalmeliaLocalStateStage.None;
                _currentFile = null;
                _currentFolder = null;
                _localCommsMode = TaskCommsMode.None;
                _localBps = _localTXFileLength = _localTXFilePos = 0;
            }

            // A failed remote backup is tried again after the retry time; one that succeeded goes on at
            // once while partners still need backups.
            if (state == ZalmeliaLocalState.RemoteBackup && (task.Failed || task.Cancelled))
                _nextRemoteBackup = DateTime.Now.AddMinutes(UserSettings.Settings.RemoteBackupRetryMins);

            DiagHelper.LogMessage(DiagSeverity.Informational, string.Format(CultureInfo.InvariantCulture,
                "{0} ended (failed {1}, cancelled {2})", task.Name, task.Failed, task.Cancelled));

            if (UserSettings.Settings.PreventSleep && UpdateSleepState != null)
                UpdateSleepState(this, new SleepStateEventArgs(true));

            SetLocalState(ZalmeliaLocalState.Idle);
            RaisePauseResumeCancel();
            if (LocalTaskComplete != null)
                LocalTaskComplete(this, new TaskCompleteEventArgs(state, task.Cancelled, task.Failed, task.PartnerId));
        }

        private void RaiseStats(IRalbeVelTask task)
        {
            TaskCommsMode mode;
            long bps, length, pos;
            task.SampleStats(out mode, out bps, out length, out pos);
            Dictionary<int, PartnerStats> peerStats;
            lock (_lock)
            {
                _localCommsMode = mode;
                _localBps = bps;
                _localTXFileLength = length;
                _localTXFilePos = pos;
                peerStats = new Dictionary<int, PartnerStats>(_peerStats);
            }
            if (StatsChanged != null)
                StatsChanged(this, new StatsEventArgs(task.PartnerId, mode, bps, length, pos, peerStats));
        }

        private void SetLocalState(ZalmeliaLocalState state)
        {
            LocalStateChangedEventArgs args;
            lock (_lock)
            {
                if (_localState == state)
                    return;
                _previousLocalState = _localState;
                _localState = state;
                args = new LocalStateChangedEventArgs(LocalPartnerID, _localState, _previousLocalState, _stage);
            }
            if (LocalStateChanged != null)
                LocalStateChanged(this, args);
        }

        private void RaisePauseResumeCancel()
        {
            if (PauseResumeCancelChanged != null)
                PauseResumeCancelChanged(this, new PauseResumeCancelEventArgs(PauseAvailable, ResumeAvailable, CancelAvailable));
        }

        private void RaiseGuiRequest(GuiAction action)
        {
            lock (_lock) _guiActions.Enqueue(action);
            if (GuiRequest != null)
                GuiRequest(this, EventArgs.Empty);
        }

        #endregion

        #region Local task events

        private void task_FileProgressChanged(object sender, FileProgressEventArgs e)
        {
            bool preparing = e.Progress == TaskProgress.PreparingDiffFileForTransmission
                || e.Progress == TaskProgress.PreparingFullFileForTransmission;
            if (e.Progress != TaskProgress.Started && !preparing && e.Progress != TaskProgress.SendingFileToPeer)
                return;
            lock (_lock)
            {
                _currentFile = e.File;
                _currentFileIsPreparing = preparing;
            }
            if (FileStarted != null)
                FileStarted(this, new PathEventArgs(((IRalbeVelTask)sender).PartnerId, e.File, preparing));
        }

        private void task_FolderProgressChanged(object sender, FolderProgressEventArgs e)
        {
            if (e.Progress != TaskProgress.Started)
                return;
            lock (_lock) _currentFolder = e.Folder;
            if (FolderStarted != null)
                FolderStarted(this, new PathEventArgs(((IRalbeVelTask)sender).PartnerId, e.Folder, false));
        }

        private void task_TaskProgressChanged(object sender, TaskProgressEventArgs e)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, new ProgressEventArgs(((IRalbeVelTask)sender).PartnerId, e.Progress, e.MaxProgress, e.TimeRemaining));
        }

        private void task_StageChanged(object sender, StageProgressEventArgs e)
        {
            LocalStateChangedEventArgs args;
            lock (_lock)
            {
                _stage = e.Stage;
                args = new LocalStateChangedEventArgs(LocalPartnerID, _localState, _previousLocalState, _stage);
            }
            if (LocalStateChanged != null)
                LocalStateChanged(this, args);
        }

        private void task_PeerPauseOrResume(object sender, EventArgs e)
        {
            IRalbeVelTask task = (IRalbeVelTask)sender;
            lock (_lock) _localPausedByPartner = task.PausedRemote;
            RaisePartnerPauseResume();
        }

        private void RaisePartnerPauseResume()
        {
            Dictionary<int, bool> peers = new Dictionary<int, bool>();
            bool local;
            lock (_lock)
            {
                local = _localPausedByPartner;
                foreach (IRalbeVelTask peerTask in _peerTasks)
                    if (!peerTask.Completed)
                        peers[peerTask.PartnerId] = peerTask.PausedRemote;
            }
            if (PartnerPauseResumeChanged != null)
                PartnerPauseResumeChanged(this, new PartnerPauseResumeEventArgs(LocalPartnerID, local, peers));
        }

        #endregion

        #region Peer tasks (as CommandLineProcessor's /p)

        private void AttachForPeerConnections()
        {
            PeerCommManager manager = UserSettings.Settings.PeerCommManager;
            manager.StartIndexSendRequest += PeerCommManager_StartIndexSendRequest;
            manager.StartPeerBackupRequest += PeerCommManager_StartPeerBackupRequest;
            manager.StartPeerCheckDeletedRequest += PeerCommManager_StartPeerCheckDeletedRequest;
            manager.StartPeerRestoreRequest += PeerCommManager_StartPeerRestoreRequest;
            manager.StartPeerPurgeRequest += PeerCommManager_StartPeerPurgeRequest;
            manager.UpdatePartnerList += PeerCommManager_UpdatePartnerList;
            _peerEventsAttached = true;
        }

        private void DetachForPeerConnections()
        {
            if (!_peerEventsAttached)
                return;
            PeerCommManager manager = UserSettings.Settings.PeerCommManager;
            manager.StartIndexSendRequest -= PeerCommManager_StartIndexSendRequest;
            manager.StartPeerBackupRequest -= PeerCommManager_StartPeerBackupRequest;
            manager.StartPeerCheckDeletedRequest -= PeerCommManager_StartPeerCheckDeletedRequest;
            manager.StartPeerRestoreRequest -= PeerCommManager_StartPeerRestoreRequest;
            manager.StartPeerPurgeRequest -= PeerCommManager_StartPeerPurgeRequest;
            manager.UpdatePartnerList -= PeerCommManager_UpdatePartnerList;
            _peerEventsAttached = false;
        }

        private void PeerCommManager_UpdatePartnerList(object sender, EventArgs e)
        {
            lock (_lock) _forcePartnerUpdate = true;
            _wake.Set();
        }

        private void PeerCommManager_StartPeerRestoreRequest(object sender, StartPeerTaskEventArgs e)
        {
            StartPeerTask(e, new TaskPeerRestore(e), ZalmeliaPeerState.PeerRestore);
        }

        private void PeerCommManager_StartPeerCheckDeletedRequest(object sender, StartPeerTaskEventArgs e)
        {
            StartPeerTask(e, new TaskPeerCheckDeleted(e), ZalmeliaPeerState.PeerCheckDeleted);
        }

        private void PeerCommManager_StartPeerBackupRequest(object sender, StartPeerTaskEventArgs e)
        {
            StartPeerTask(e, new TaskPeerBackup(e), ZalmeliaPeerState.PeerBackup);
        }

        private void PeerCommManager_StartIndexSendRequest(object sender, StartPeerTaskEventArgs e)
        {
            StartPeerTask(e, new TaskPeerSendIndex(e), ZalmeliaPeerState.PeerSendIndex);
        }

        private void PeerCommManager_StartPeerPurgeRequest(object sender, StartPeerTaskEventArgs e)
        {
            StartPeerTask(e, new TaskPeerPurge(e), ZalmeliaPeerState.PeerPurge);
        }

        private void StartPeerTask(StartPeerTaskEventArgs e, IRalbeVelTask peerTask, ZalmeliaPeerState state)
        {
            lock (_lock)
            {
                if (_shutdownRequested || _peerTasks.Count >= UserSettings.Settings.ConcurrentPeerConnections)
                {
                    e.Result = StartPeerTaskResult.Busy;
                    return;
                }
                peerTask.Start();
                if (!e.TaskStarted)
                    return;
                _peerTasks.Add(peerTask);
            }
            peerTask.PeerPauseOrResume += peerTask_PeerPauseOrResume;
            SetPeerState(e.PartnerId, state);
        }

        private void peerTask_PeerPauseOrResume(object sender, EventArgs e)
        {
            RaisePartnerPauseResume();
        }

        private void SweepPeerTasks()
        {
            List<IRalbeVelTask> completed = new List<IRalbeVelTask>();
            lock (_lock)
            {
                foreach (IRalbeVelTask peerTask in _peerTasks)
                {
                    if (peerTask.Completed)
                    {
                        completed.Add(peerTask);
                        _peerStats.Remove(peerTask.PartnerId);
                    }
                    else
                    {
                        TaskCommsMode mode;
                        long bps, length, pos;
                        peerTask.SampleStats(out mode, out bps, out length, out pos);
                        _peerStats[peerTask.PartnerId] = new PartnerStats(peerTask.PartnerId, bps, mode);
                    }
                }
                foreach (IRalbeVelTask peerTask in completed)
                    _peerTasks.Remove(peerTask);
            }
            foreach (IRalbeVelTask peerTask in completed)
            {
                peerTask.PeerPauseOrResume -= peerTask_PeerPauseOrResume;
                DiagHelper.LogMessage(DiagSeverity.Informational, string.Format(CultureInfo.InvariantCulture,
                    "Peer task {0} ended (failed {1})", peerTask.Name, peerTask.Failed));
                SetPeerState(peerTask.PartnerId, ZalmeliaPeerState.Idle);
            }
            if (_localTask == null && StatsChanged != null && _peerStats.Count > 0)
            {
                Dictionary<int, PartnerStats> peerStats;
                lock (_lock) peerStats = new Dictionary<int, PartnerStats>(_peerStats);
                StatsChanged(this, new StatsEventArgs(-1, TaskCommsMode.None, 0, 0, 0, peerStats));
            }
        }

        private void SetPeerState(int partnerId, ZalmeliaPeerState state)
        {
            ZalmeliaPeerState previous;
            lock (_lock)
            {
                if (!_peerStates.TryGetValue(partnerId, out previous))
                    previous = ZalmeliaPeerState.Idle;
                _previousPeerStates[partnerId] = previous;
                _peerStates[partnerId] = state;
            }
            if (PeerStateChanged != null)
                PeerStateChanged(this, new PeerStateChangedEventArgs(partnerId, state, previous));
        }

        #endregion

        #region Shutdown

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void Shutdown()
        {
            DetachForPeerConnections();

            List<IRalbeVelTask> running = new List<IRalbeVelTask>();
            lock (_lock) running.AddRange(_peerTasks);
            IRalbeVelTask local = _localTask;
            if (local != null)
            {
                RequestResume();
                local.RequestCancel(true);
                running.Add(local);
            }
            foreach (IRalbeVelTask task in running)
                task.RequestCancel(true);

            DateTime end = DateTime.Now.AddMilliseconds(ShutdownWaitMS);
            foreach (IRalbeVelTask task in running)
                while (!task.Completed && DateTime.Now < end)
                    task.Join(250);
            if (local != null && local.Completed)
                FinishLocalTask(local);

            if (_commsConnected)
            {
                try
                {
                    UserSettings.Settings.PeerCommManager.Disconnect();
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.NonCriticalError, "PeerCommManager.Disconnect failed", ex);
                }
                _commsConnected = false;
            }
        }

        private void FinishShutdown()
        {
            lock (_lock) _shutdownComplete = true;
            if (ShutdownComplete != null)
                ShutdownComplete(this, EventArgs.Empty);
        }

        #endregion
    }
}

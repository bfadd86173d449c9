/*
 * Defines the contract between a task controller and its user interface. It holds enums for local
 * and per-partner task states, message box choices and log kinds, plus event delegates, a struct
 * that bundles filesystem query callbacks, and the IZalmeliaControl interface. A consumer
 * subscribes to the interface's events to learn of state, progress, stats and shutdown changes,
 * and reads its properties for the current values. It calls the Request and task methods to drive
 * work. Partner queries take a partner ID and answer for that one partner.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveNix;
using Microsoft.Win32;

namespace WelteLix
{
    /// <summary>
    /// Icon choices for a message box; it is a plain enum, so an unassigned value defaults to
    /// Information.
    /// </summary>
    public enum ZalmeliaMessageBoxIcon
    {
        Information,
        Question,
        Warning,
        Error
    }

    /// <summary>
    /// Each value names one whole button set rather than a combinable bit, so the enum is not
    /// [Flags]; the attribute silences the analyzer rule against plural names on such enums.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
    public enum ZalmeliaMessageBoxButtons
    {
        Ok,
        OkCancel,
        YesNo,
        RetryExit
    }

    /// <summary>
    /// Each delegate here is declared explicitly instead of using EventHandler&lt;T&gt;; this
    /// attribute and the matching ones below silence the analyzer rule that asks for the generic
    /// form.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void ZalmeliaControlShutdownCompleteEventHandler(object sender, EventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void ZalmeliaControlGuiRequestEventHandler(object sender, EventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void ZalmeliaControlCheckPartnerUpdatesEventHandler(
            object sender,
            EventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void ZalmeliaControlUpdateSleepStateEventHandler(
            object sender,
            SleepStateEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void ZalmeliaControlProgressChangedEventHandler(
            object sender,
            ProgressEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void ZalmeliaControlStatsChangedEventHandler(
            object sender,
            StatsEventArgs e);

    /// <summary>
    /// Top-level activity of the local side, reported through LocalState and PreviousLocalState;
    /// Startup is the first member, so it is the zero default of an unassigned field.
    /// </summary>
    public enum ZalmeliaLocalState
    {
        Startup,
        Idle,
        Paused,
        LocalBackup,
        LocalVerify,
        LocalRestore,
        RemoteBackup,
        RemoteRestore,
        LocalPurge
    }

    /// <summary>
    /// Finer step inside the current local state, read through LocalStateStage; None is the zero
    /// value and so the default.
    /// </summary>
    public enum ZalmeliaLocalStateStage
    {
        None,
        Initialize,
        Running,
        CheckDeleted,
        PrepareForVSS,
        Finalize,
        RemotePurge,
        DownloadIndex
    }

    /// <summary>
    /// Activity of one partner, returned per partner ID by GetPeerState and GetPreviousPeerState;
    /// Idle is the zero default.
    /// </summary>
    public enum ZalmeliaPeerState
    {
        Idle,
        Paused,
        PeerCheckDeleted,
        PeerBackup,
        PeerSendIndex,
        PeerRestore,
        PeerPurge
    }
    #region Filesystem structures/delegates

    /// <summary>
    /// Callback types for listing drives, folders, files and file versions, and for asking whether
    /// a folder has children; serial and path are always passed together to pick the drive and
    /// folder.
    /// </summary>
    public delegate ZalmeliaSetSelectDriveInfo[] ZalmeliaGetDrives(bool includeDeleted);

    public delegate ZalmeliaSetSelectDirectoryInfo[] ZalmeliaGetDirectories(
            string serial,
            string path,
            bool includeDeleted);

    public delegate ZalmeliaSetSelectFileInfo[] ZalmeliaGetFiles(
            string serial,
            string path,
            bool includeDeleted);

    public delegate ZalmeliaSetSelectFileInfo[] ZalmeliaGetFileVersions(
            string serial,
            string path);

    public delegate bool ZalmeliaDirectoryContainsFiles(
            string serial,
            string path,
            bool includeDeleted);

    public delegate bool ZalmeliaDirectoryContainsDirectories(
            string serial,
            string path,
            bool includeDeleted);

    /// <summary>
    /// Groups the six browsing callbacks so they travel as one value. As a struct it is copied on
    /// assignment, but the copies share the same delegate instances. Any field left unset is null,
    /// so check it before invoking. The attributes silence analyzer rules about public fields and
    /// value-type equality.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct ZalmeliaFilesystemDelegates
    {
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ZalmeliaGetDrives getDrives;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ZalmeliaGetDirectories getDirectories;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ZalmeliaGetFiles getFiles;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ZalmeliaGetFileVersions getFileVersions;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ZalmeliaDirectoryContainsFiles directoryContainsFiles;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ZalmeliaDirectoryContainsDirectories directoryContainsDirectories;
    }
    #endregion
    #region Event delegates

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void DriveMappingChangedEventHandler(
            object sender,
            DriveMappingChangedEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void FolderStartedEventHandler(object sender, PathEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void FileStartedEventHandler(object sender, PathEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void LocalStateChangedEventHandler(
            object sender,
            LocalStateChangedEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void PauseResumeCancelChangedEventHandler(
            object sender,
            PauseResumeCancelEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void PartnerPauseResumeChangedEventHandler(
            object sender,
            PartnerPauseResumeEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void SelectedItemCountChangedEventHandler(
            object sender,
            BackupSetSelectedItemCountEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void TaskCompleteEventHandler(object sender, TaskCompleteEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void SelectedContactChangedEventHandler(object sender, EventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void PeerStateChangedEventHandler(object sender, PeerStateChangedEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void LineAvailableEventHandler(object sender, LineAvailableEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void SettingsCancelStateEventHandler(
            object sender,
            SettingsCancelStateEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void UpdateUIRequestEventHandler(object sender, UpdateCheckEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void SkypeConnectionEventHandler(object sender, SkypeConnectionEventArgs e);
    #endregion
    /// <summary>
    /// Kinds of log that a log view can be asked to show.
    /// </summary>
    public enum ViewLogDialogType
    {
        BackupLog,
        RestoreLog,
        RemoteBackupLog,
        VerifyLog,
        PurgeLog
    }

    /// <summary>
    /// Lets a GUI watch and drive the controller without depending on its class: events push
    /// changes, properties give the latest values, and methods ask for work.
    /// </summary>
    public interface IZalmeliaControl
    {
        #region Events

        event ZalmeliaControlShutdownCompleteEventHandler ShutdownComplete;

        event ZalmeliaControlGuiRequestEventHandler GuiRequest;

        event LocalStateChangedEventHandler LocalStateChanged;

        event PeerStateChangedEventHandler PeerStateChanged;

        event FolderStartedEventHandler FolderStarted;

        event FileStartedEventHandler FileStarted;

        event ZalmeliaControlProgressChangedEventHandler ProgressChanged;

        event ZalmeliaControlStatsChangedEventHandler StatsChanged;

        event PauseResumeCancelChangedEventHandler PauseResumeCancelChanged;

        event PartnerPauseResumeChangedEventHandler PartnerPauseResumeChanged;

        event TaskCompleteEventHandler LocalTaskComplete;

        event UpdateUIRequestEventHandler UpdateUIRequest;

        event ZalmeliaControlCheckPartnerUpdatesEventHandler CheckPartnerUpdates;

        event ZalmeliaControlUpdateSleepStateEventHandler UpdateSleepState;

        #endregion

        #region Properties

        /// <summary>
        /// This is the only settable property; every other property here is read-only.
        /// </summary>
        bool HighFrequencyMonitor { get; set; }

        bool IsShutdownComplete { get; }

        ZalmeliaLocalState LocalState { get; }

        /// <summary>
        /// Compare this with LocalState to see which transition just happened, for example
        /// LocalBackup to Idle.
        /// </summary>
        ZalmeliaLocalState PreviousLocalState { get; }

        ZalmeliaLocalStateStage LocalStateStage { get; }

        /// <summary>
        /// Progress is a count against a maximum, not a percentage. A caller showing 50 of 200
        /// works out 25 percent itself and must guard against a MaxProgress of zero.
        /// </summary>
        int MaxProgress { get; }

        int CurrentProgress { get; }

        TimeSpan TimeRemaining { get; }

        string CurrentFile { get; }

        bool CurrentFileIsPreparing { get; }

        string CurrentFolder { get; }

        int LocalPartnerID { get; }

        TaskCommsMode LocalCommsMode { get; }

        long LocalBps { get; }

        long LocalTXFileLength { get; }

        long LocalTXFilePos { get; }

        bool LocalTaskPausedByPartner { get; }

        /// <summary>
        /// These three report which of RequestPause, RequestResume and RequestCancel currently
        /// apply.
        /// </summary>
        bool PauseAvailable { get; }

        bool ResumeAvailable { get; }

        bool CancelAvailable { get; }

        #endregion

        #region Methods

        /// <summary>
        /// RequestShutdown below only asks for shutdown; completion is reported afterwards through
        /// ShutdownComplete and IsShutdownComplete.
        /// </summary>
        void StartZalmelia();

        void RequestShutdown();

        void RequestPause();

        void RequestResume();

        void RequestCancel(bool cancelIsSystem);

        void PreventTasks();

        void AllowTasks();

        void RequestBackup();

        /// <summary>
        /// RequestBackup acts locally, while this targets one partner by the same ID that the
        /// partner methods take.
        /// </summary>
        void RequestRemoteBackup(int partnerId);

        /// <summary>
        /// Called by the GUI once its own startup is done.
        /// </summary>
        void GuiStartupComplete();

        #endregion

        #region Partner methods

        /// <summary>
        /// Per-partner counterparts of LocalState, PreviousLocalState, LocalCommsMode, LocalBps and
        /// LocalTaskPausedByPartner, keyed by partner ID; the interface leaves the result for an
        /// unknown ID to the implementation.
        /// </summary>
        ZalmeliaPeerState GetPeerState(int partnerId);

        ZalmeliaPeerState GetPreviousPeerState(int partnerId);

        TaskCommsMode GetPeerCommsMode(int partnerId);

        long GetPeerBps(int partnerId);

        bool GetPeerTaskPausedByPartner(int partnerId);

        #endregion
    }
}

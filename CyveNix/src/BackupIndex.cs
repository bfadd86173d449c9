/*
 * Declares the shared enumerations, event delegate types and one interface that CyveNix code
 * passes between its parts; none of it has behaviour, so what matters is each member's number.
 * Many enums give a second or third name to an existing value, and code that compares, switches on
 * or stores these enums sees only that number. Two names for one value cannot both be case labels
 * in the same switch, and .NET does not fix which of them ToString returns. PersistItems is a bit
 * set, where some names stand for several parts at once.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace CyveNix
{
	/// <summary>
	/// Values run from 0 to 2, and each Included name shares its value with the plain name, so
	/// IncludedSome == Some.
	/// </summary>
	public enum InternalPathState
	{
		None,
		Some,
		All,
		IncludedNone = None,
		IncludedSome = Some,
		IncludedAll = All
	}

	/// <summary>
	/// Severity rises with the number, from Ok at 0 to Error at 2. Verbose shares Ok's 0 and
	/// Information shares Warning's 1, so a filter such as severity &gt;= Warning also keeps
	/// Information entries.
	/// </summary>
	public enum LogEntrySeverity
	{
		Ok,
		Warning,
		Error,
		OK = Ok,
		Verbose = Ok,
		Information = Warning
	}

	/// <summary>
	/// DialogCancel takes Message's value 3, so once an entry is stored the two cannot be told
	/// apart.
	/// </summary>
	public enum LogEntryType
	{
		File,
		Folder,
		Drive,
		Message,
		Exception,
		DialogCancel = Message
	}

	/// <summary>
	/// Each alias shares a value with one of the first three members: KBPS is 0, Bytes is 1 and
	/// Percentage is 2.
	/// </summary>
	public enum RemoteTaskProgressDisplay
	{
		Kbits,
		FileProgress,
		TaskProgress,
		KBPS = Kbits,
		Bytes = FileProgress,
		Percentage = TaskProgress
	}

	/// <summary>
	/// Unknown shares 0 with BackupItemTypeList, File is 1 and Folder is 3. RestoreItemDeleted
	/// takes DeletedFolder's 4, so it never equals DeletedFile (2).
	/// </summary>
	public enum RestoreItemType
	{
		BackupItemTypeList,
		NormalFile,
		DeletedFile,
		NormalFolder,
		DeletedFolder,
		Unknown = BackupItemTypeList,
		File = NormalFile,
		Folder = NormalFolder,
		RestoreItemDeleted = DeletedFolder
	}

	/// <summary>
	/// Describes one step of a connection test: a description, its outcome as Result, Passed and
	/// Warning with advice text, and a time estimate in whole seconds, while RunTestStep performs
	/// the step.
	/// </summary>
	public interface ITestConnectionStep
	{
		string Description { get; }
		string Result { get; }
		string AdviceMessage { get; }
		bool Passed { get; }
		bool Warning { get; }
		int EstimatedSeconds { get; }
		void RunTestStep();
	}

	/// <summary>
	/// Each base member holds one distinct bit, so any set of parts can be ORed into one value, and
	/// None (0) selects nothing.
	/// </summary>
	[Flags]
	public enum PersistItems
	{
		None                = 0x0000,
		Settings            = 0x0001,
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")] // We can live with 'LCF'.
		BackupLCFManager    = 0x0002,
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")] // We can live with 'LCF'.
		RestoreLCFManager   = 0x0004,
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")] // We can live with 'LCF'.
		DeletedLCFManager   = 0x0008,
		RedirectorManager   = 0x0010,
		UserMessageManager  = 0x0020,
		BackupIndexManager  = 0x0040,
		BackupItemManager   = 0x0080,
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")] // We can live with 'LCF'.
		TempLCFManager      = 0x0100,
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")] // We can live with 'LCF'.
		ShadowLCFManager    = 0x0200,
		BackupPartnerManager     = 0x0400,
		State               = 0x0800,
		BackupStats         = 0x1000,
		RemoteTaskManager   = 0x2000,
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")] // We can live with 'LCF'.
		RemotePurgeLCFManager = 0x4000,
		/// <summary>
		/// Reserved3 fills the top bit, so Everything's 0xFFFF is the OR of all sixteen single bits
		/// declared above.
		/// </summary>
		Reserved3 = 0x8000,

		Everything      = 0xFFFF,

		// Names the GUI uses for the parts above, or for the parts a screen changes.
		All = Everything,
		/// <summary>
		/// From here on, each name reuses an existing bit or a combination of bits. Testing Peers
		/// is therefore the same test as testing BackupIndexManager.
		/// </summary>
		BackupIndexLocations = BackupIndexManager,
		Index = BackupIndexManager,
		Peers = BackupIndexManager,
		/// <summary>
		/// LCF sets two bits: 0x0002 | 0x0040 = 0x0042. HasFlag(LCF) or (value &amp; LCF) == LCF
		/// needs both bits, while (value &amp; LCF) != 0 passes on either one.
		/// </summary>
		LCF = BackupLCFManager | BackupIndexManager,
		LCFDirManager = LCF,
		CronusBackup = BackupItemManager,
		/// <summary>
		/// BackupItems is 0x0080 | 0x0100 = 0x0180, which covers both the item bit and the
		/// TempLCFManager bit.
		/// </summary>
		BackupItems = BackupItemManager | TempLCFManager,
		BackupPartners = BackupPartnerManager,
		SkypePartnerList = BackupPartnerManager,
		GuiCache = BackupPartnerManager,
		RemoteBackupTasks = RemoteTaskManager,
		/// <summary>
		/// RestoreOptions and SaveOnClose are both 0x0004 | 0x0008 = 0x000C, so the two names are
		/// interchangeable.
		/// </summary>
		RestoreOptions = RestoreLCFManager | DeletedLCFManager,
		SaveOnClose = RestoreLCFManager | DeletedLCFManager,
		Gui = Settings,
		GuiFrequency = Settings,
		User = Settings,
		Partners = Settings,
		Registry = Settings,
		LoginCommon = Settings,
		AutoUpdateCheck = State,
		Chronology = State,
		ConsolePlacement = State,
		TrayProperties = State,
		RootKeyForSpace = BackupStats,
		/// <summary>
		/// UserSettings is 0x0001 | 0x0800 | 0x1000 = 0x1801, which is Settings, State and
		/// BackupStats together.
		/// </summary>
		UserSettings = Settings | State | BackupStats
	}

	/// <summary>
	/// These are custom delegate types rather than EventHandler&lt;T&gt;, and the suppression
	/// silences the analysis rule that asks for the generic form.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
	public delegate void StartPeerTaskEventHandler( object sender, StartPeerTaskEventArgs e );

	/// <summary>
	/// Success is 0, so an unassigned or default(StartPeerTaskResult) value reads as Success.
	/// </summary>
	public enum StartPeerTaskResult
	{
		Success,
		Invalid,
		NoResponse,
		PeerTaskRunning,
		Paused,
		LocalBackupRunning,
		SquatterBackupDisabled,
		RequestingPartnerUnknown,
		RequestingPartnerNotActive,
		NotIdle,		// NCTS
		Busy,			// NCTS
		IndexMissing,
		IndexOther,
		IndexNeedsRefresh,
		NotEnabled,
		NoHandle
	}
	
	/// <summary>
	/// Skype is the only member, so it is also the default value 0.
	/// </summary>
	public enum LocalCommsType
	{
		Skype
	}

	/// <summary>
	/// High is 0, so an ascending sort on this enum puts High-priority partners first.
	/// </summary>
	public enum PartnerPriority
	{
		High,
		Medium,
		Low
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
	public delegate void PartnerUpdatesEventHandler( object sender, EventArgs e );

	/// <summary>
	/// Every value is written out, so reordering or inserting members cannot shift an existing
	/// channel's number.
	/// </summary>
	public enum PeerCommChannelId
	{
		ChannelControl              = 0,
		ChannelRemoteBackup         = 1,
		ChannelRemoteRestore        = 2,
		ChannelGetIndex             = 3,
		ChannelRemoteCheckDeleted   = 4,
		ChannelRemotePurge          = 5,
		ChannelPeerBackup           = 6,
		ChannelPeerRestore          = 7,
		ChannelSendIndex            = 8,
		ChannelPeerCheckDeleted     = 9,
		ChannelPeerPurge            = 10,
	}

	/// <summary>
	/// Unknown is 0, so it is the value a default or unassigned field holds.
	/// </summary>
	public enum PeerCommFailureReason
	{
		Unknown,
		Internal,
		CommsConnect,
		ControlResponseFailed,
		ProxyInitialize,
		ProxyCreateChannel,
		PeerConnectRefused,
		PeerConnectTimeout,
		PeerConnectNotPossible,
		PeerConnectOther,
		MessageTXTimeout,
		MessageTXOther,
		MessageRXTimeout,
		MessageRXInvalid,
		MessageRXOther
	}

	/// <summary>
	/// Topic numbers are explicit and leave gaps, for example 102, 103, 111 and 130, and Invalid
	/// (0) is the default.
	/// </summary>
	public enum HelpTopic
	{
		Invalid                   = 0,

		ZalmeliaDefaultHelp          = 100,
		ZalmeliaItemSelectDialog     = 101,

		SkypeConnectDialog        = 104,
		SkypeBlockedDialog        = 105,

		CAWelcomePage             = 106,
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
		CALoginPage               = 107,
		CAPartnerPage             = 108,
		CAFilesPage               = 109,
		CABackupPage              = 110,

		ZalmeliaConsole              = 112,

		RWWelcomePage             = 113,
		RWFilesPage               = 114,
		RWOptionsPage             = 115,
		RWRestorePage             = 116,

		DriveMapUpdateDialog      = 118,
		ZalmeliaItemSelectDialogVizMode = 119,
		RWRestoreSizeScan         = 120,
		RWSpecialFolderChanged    = 121,

		ZalmeliaSettingsBackupPage   = 122,
		ZalmeliaSettingsAboutPage    = 123,

		BackupIndexDialog          = 124,
		BackupTypeListAddTypeDialog = 125,
		BackupTypeListEditDialog  = 126,
		BackupFolderEditDialog    = 127,
		BackupSetEditDialog       = 128,
		RestoreFileEditDialog     = 129,
		IndexBrowseDialog         = 131,
		IndexFileHistoryDialog    = 132,
		UpdateDialog              = 133,
		ZalmeliaSettingsPartnersPage = 134,
		ZalmeliaSettingsStatisticsPage = 135,
		ZalmeliaSettingsAdvancedPage = 136,
		DortaVikErrorDialog       = 137,
		SkypeAddContactDialog     = 138,
		SkypeEditContactDialog    = 139,
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
		LoginDialog               = 140,
		SpeedWarningUserMessage   = 141,
		IndexBrowseDialogRestore  = 143,
		UpdatePromptDialog        = 144,
		ViewLogDialogBackup       = 145,
		ViewLogDialogRestore      = 146,
		KeyExportDialog           = 147,
		KeyImportDialog           = 148,
		VssWarningUserMessage     = 149,
		TestConnectionDialog      = 150,
		InternetErrorDialog       = 151,
		PWWelcomePage             = 152,
		PWPreviewPage             = 153,
		PWPurgePage               = 154,
		ViewLogDialogVerify       = 155,
		ViewLogDialogPurge        = 156,
		RemoteIndexRepairDialog   = 157,
		RWResolveDrive            = 158,
		BackupIndexExportDialog   = 159,
		BackupIndexImportDialog   = 160,
		RWTypePage                = 161,
		RWLocalPage               = 162,
		RWPartnerPage             = 163,
		RWImportPage              = 164,
		InviteResponseDialog      = 165,
		NotifyPartnerDialog       = 166,
		ToDoDialog                = 167,

		/// <summary>
		/// A second block of topics starts at 500 and numbers upward by one.
		/// </summary>
		ZalmeliaAccount              = 500 ,
		SetupOverview             = 501 ,
		RestoreOverview           = 502 ,
		ZalmeliaInternetAccess       = 503 ,
		RestoreDeletedItem        = 504 ,
		RestorePreviousVersionItem= 505 ,
		RestoreAllItems           = 506 ,
		TrayIcon                  = 507 ,
		RestoreEntireFolder       = 508 ,
		CommandLine               = 509 ,
		Uninstall                 = 510 ,
		SkypeTechnicalOverview    = 511 ,

		// Names the GUI uses for the topics above.
		Unknown                   = Invalid,
		BOContents                = ZalmeliaItemSelectDialogVizMode,
		SelectFiles               = ZalmeliaItemSelectDialog,
		ZalmeliaAmpHelp           = ZalmeliaDefaultHelp,
		HTSkypeBlocked            = SkypeBlockedDialog,
		WelcomeToBackupAssistant  = CAWelcomePage,
		hidRestoreWelcome         = RWWelcomePage,
		ManageExistingBackups     = RWFilesPage,
		RestoreOptions            = RWOptionsPage,
		RestoreWizardCompleting   = RWRestorePage,
		Mapping                   = DriveMapUpdateDialog,
		UpgradeStorageServer      = RWRestoreSizeScan,
		CommonFoldersChangedWizard = RWSpecialFolderChanged,
		BackupSettings            = ZalmeliaSettingsBackupPage,
		SettingsAbout             = ZalmeliaSettingsAboutPage,
		UpdateAvailDialog         = UpdateDialog,
		SettingsDialogPartnersTab = ZalmeliaSettingsPartnersPage,
		SharedStats               = ZalmeliaSettingsStatisticsPage,
		Settings_Advanced         = ZalmeliaSettingsAdvancedPage,
		PartnerEdit               = SkypeEditContactDialog,
		CheckForUpdateDialog      = UpdatePromptDialog,
		ViewLogBackup             = ViewLogDialogBackup,
		ViewLogRestore            = ViewLogDialogRestore,
		TestConnectionWithInternetPartner = TestConnectionDialog,
		Plugin_Proxy              = InternetErrorDialog,
		Hilfe_Wizards             = PWWelcomePage,
		Purge_PreviewHowItWorks   = PWPreviewPage,
		Purge_RemoveFilesPage     = PWPurgePage,
		ViewLogVerify             = ViewLogDialogVerify,
		ViewLogPurge              = ViewLogDialogPurge,
		BackupIndexTasksExportBackupIndex = BackupIndexExportDialog,
		BackupLocationImportDialogHelp = BackupIndexImportDialog,
		hidRestoreIntro           = RWTypePage,
		RWLocal                   = RWLocalPage,
		RWPartnerCommuncation     = RWPartnerPage,
		RWImport                  = RWImportPage,
		Backup_Partners           = InviteResponseDialog,
		HT_Cm_NotifyZalmelia      = NotifyPartnerDialog,
		BackupIndexToDoList       = ToDoDialog,
	}

	/// <summary>
	/// The four aliases map onto values 1 to 4 in order: Transmit is 1, Drip is 2, Receive is 3 and
	/// Update is 4.
	/// </summary>
	public enum TaskCommsMode
	{
		None,
		TXConnecting,
		TXConnected,
		RXConnecting,
		RXConnected,
		Transmit = TXConnecting,
		Drip = TXConnected,
		Receive = RXConnecting,
		Update = RXConnected
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
	public delegate void UpdatePartnerListEventHandler( object sender, EventArgs e );

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
	public delegate void UserMessageAddedOrRemovedEventHandler( object sender, EventArgs e );

	/// <summary>
	/// Eleven names share three values, with Error at 0, Warning at 1 and Information at 2, so an
	/// ascending sort puts the most urgent messages first.
	/// </summary>
	public enum UserMessagePriority
	{
		Error,
		Warning,
		Information,
		Urgent = Error,
		ActNow = Error,
		High = Error,
		Medium = Warning,
		Advisory = Warning,
		Normal = Information,
		Standard = Information,
		LumpSum = Information
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
	public delegate void UserMessageSeverityEventHandler( object sender, UserMessageSeverityEventArgs e );

	/// <summary>
	/// The first fifteen members run implicitly from Default 0 to ExportAdvice 14. The aliases that
	/// follow may refer forward to members declared later.
	/// </summary>
	public enum UserMessageType
	{
		Default,
		Welcome,
		Information,
		LastBackup,
		LastRestore,
		LastRemoteBackup,
		RemoteBackupConnectWarning,
		SpeedWarning,
		PeerBackupAbort,
		VssServiceWarning,
		LastVerify,
		LastPurge,
		LastRemoteBackupIndexError,
		SquatterIndexError,
		ExportAdvice,
		Backup = BackupLog,
		BackupAborted = PeerBackupAbort,
		VssNotRunning = VssServiceWarning,
		VSS = VssServiceWarning,
		Export = BackupIndexExport,
		PurgeResult = PurgeLog,
		ViewMessageAndRestoreLog = RestoreLog,
		VerifyResult = VerifyLog,
		/// <summary>
		/// Pinning 15 restarts numbering after the aliases, so BackupLog becomes 20, VerifyLog 35
		/// and Warning 36. Without it, BackupFailedOffsite would depend on VerifyResult, which
		/// depends on VerifyLog, which depends back on BackupFailedOffsite, and the cycle would not
		/// compile.
		/// </summary>
		BackupFailedOffsite = 15,
		BackupFailedPartner,
		BackupIndex,
		BackupIndexExport,
		BackupIndexImport,
		BackupLog,
		DownloadBackupIndex,
		Initialize,
		PeerCommFailed,
		PurgeLog,
		ReleaseNotes,
		RemoteBackupLog,
		RemoteBadConnectionSetup,
		RemoteBadPublicKey,
		RemotePurgeDisabled,
		RemotePurgeFailed,
		RemotePurgeStopped,
		RemoteRepairFailed,
		RestoreLog,
		ServerInfo,
		VerifyLog,
		Warning
	}

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
	public delegate void UserSettingsLicenseChangedEventHandler( object sender, EventArgs e );
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
	public delegate void UserSettingsSavedEventHandler( object sender, UserSettingsSavedEventArgs e );
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
	public delegate void UserSettingsShutdownRequestEventHandler( object sender, EventArgs e );

	/// <summary>
	/// A bit set where None is 0 and SystemDrive is bit 0x01, so more bits can be ORed in alongside
	/// it.
	/// </summary>
	[Flags]
	public enum IndexHeaderVolumeAttributes
	{
		None         = 0x00,
		SystemDrive  = 0x01
	}

	/// <summary>
	/// AllDrives equals All (3), and the other three aliases all equal BackupTarget (0), which is
	/// also the default value.
	/// </summary>
	public enum GetDrivesOfType
	{
		BackupTarget,
		RestoreTarget,
		RestoreTargetAndSubst,
		All,
		DriveTypeFixed,
		AllDrives = All,
		AllFixedAndRemovable = BackupTarget,
		FixedAndRemovable = BackupTarget,
		Local = BackupTarget
	};

	/// <summary>
	/// Upgrade, ProUpgrade and ProductOverview all equal Purchase (0), and Login equals
	/// ManageAccount (1).
	/// </summary>
	public enum SiteTokenPage
	{
		Purchase,
		ManageAccount,
		Upgrade = Purchase,
		ProUpgrade = Purchase,
		ProductOverview = Purchase,
		Login = ManageAccount
	}

}

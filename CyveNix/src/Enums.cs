using System;

namespace CyveNix
{
	/// <summary>
	/// Which kind of backup index a location holds: our own backups (LocalIndex), the copy of our
	/// index held by a partner (RemoteIndex) or a partner's backups stored here (SquatterIndex).
	/// The integer is saved in the index locator files.
	/// </summary>
	public enum BackupIndexType
	{
		LocalIndex = 0,
		RemoteIndex = 1,
		SquatterIndex = 2,
		Local = LocalIndex,
		Remote = RemoteIndex,
		Squatter = SquatterIndex,
		// Names the GUI uses for the same three kinds.
		Backup = LocalIndex,
		Filesystem = LocalIndex,
		Main = LocalIndex,
		Primary = LocalIndex,
		LocalBackupType = LocalIndex,
		RemotePrimary = RemoteIndex,
		RestoreType = RemoteIndex,
		Imported = RemoteIndex,
		Received = RemoteIndex,
		PartnerBackup = SquatterIndex,
		Sent = SquatterIndex
	}

	public enum BackupIndexStatus
	{
		Unknown,
		Ok,
		Busy,
		Bad,
		AccessDenied,
		ExpectedFilesPresent,
		ExpectedFilesMissing,
		// Names the GUI uses: a full verify answers Ok, a quick check ExpectedFilesPresent; both are usable.
		Writable = Ok,
		ReadOnly = ExpectedFilesPresent,
		Unavailable = AccessDenied,
		Missing = ExpectedFilesMissing
	}

	/// <summary>
	/// Ids of the records kept in a backup index's registry (below RegistryKeys.FirstTaskRegistryId).
	/// </summary>
	public enum BackupIndexRegistryId : uint
	{
		BackupItems = 1,
		SpecialFolders = 2,
		BackupInstance = 3,
		BackupCount = 4,
		BackupSequence = 5,
		RemoteFlags = 6,
		BackupItemSpecific = BackupItems,
		InstanceGUID = BackupInstance
	}

	/// <summary>
	/// The sub-types of a backup item's records under BackupIndexRegistryId.BackupItems.
	/// </summary>
	public enum BackupItemRegField : uint
	{
		Bitmap = 0,
		Name = 1,
		Description = 2,
		Type = 3,
		Selector = 4
	}

	public enum BackupItemType
	{
		Folder,
		File,
		TypeList,
		EffectiveBomb = TypeList
	}

	/// <summary>
	/// Ids of the built-in backup items (their LCF ids); user items start at 1000.
	/// </summary>
	public enum BackupItemId : uint
	{
		Desktop = 1,
		MyDocuments,
		Favorites,
		Contacts,
		MyMusic,
		MyPictures,
		MyVideos,
		SavedGames,
		AllEmail,
		AllMusic,
		AllOfficeFiles,
		AllPictures,
		AllVideos,
		AllFinance,
		AllCustom,
		FirefoxBookmarks,
		ThunderbirdProfiles,
		AOLOrganizeFolder
	}

	[Flags]
	public enum BackupPartnerChanges
	{
		None = 0x0000,
		Email = 0x0001,
		DisplayName = 0x0002,
		SendPermission = 0x0004,
		ReceivePermission = 0x0008,
		SendQuota = 0x0010,
		ReceiveQuota = 0x0020,
		Priority = 0x0040,
		BackupTo = 0x0080,
		BackupFrom = 0x0100,
		LastBackup = 0x0200,
		Inviter = 0x0400,
		All = 0x07FF
	}

	public enum BackupFrequency
	{
		Daily,
		Weekly
	}

	/// <summary>
	/// Same order as the web service's PermissionEnum.
	/// </summary>
	public enum CommsPermission
	{
		None,
		InvitationPending,
		InvitationApproved,
		InvitationRejected,
		Blocked,
		Disabled,
		// Names the GUI uses for the same states.
		Active = InvitationApproved,
		Allow = InvitationApproved,
		Enabled = InvitationApproved,
		Rejected = InvitationRejected,
		Unsure = InvitationPending
	}

	public enum ZalmeliaLicense : int
	{
		Free = 0,
		Pro = 1,
		NotForRetailPro = 2
	}

	/// <summary>
	/// ErrorLauncher shows the resource string "ERROR" + the number.
	/// </summary>
	public enum ZalmeliaErrorNumber
	{
		AssertionFailureAskUser = 101,
		BackupIndexExportDialogSearchFailed = 102,
		BackupIndexMove = 103,
		BackupIndexRepair = 104,
		CvcUnexpected = 105,
		FailedToImportBackupIndex = 106,
		InternalSelectDialogError = 107,
		Num117_SkypeUnavailable = 117,
		FailedToConnectToSkype = Num117_SkypeUnavailable,
		ZalmeliaNoErr_117 = Num117_SkypeUnavailable,
		GeneralSkypeError = 118,
		SkypeUnknownError = GeneralSkypeError
	}

	/// <summary>
	/// The special folders whose location is recorded in a backup index (the value is the
	/// registry type of the record).
	/// </summary>
	public enum ZalmeliaSpecialFolder : uint
	{
		CSF_DESKTOPDIRECTORY,
		CSF_FAVORITES,
		CSF_PROFILE,
		CSF_PERSONAL,
		CSF_MYMUSIC,
		CSF_MYPICTURES,
		CSF_MYVIDEO,
		CSF_FOLDERID_Profile,
		CSF_FOLDERID_Downloads,
		CSF_FOLDERID_Contacts,
		CSF_FOLDERID_SavedGames,
		CSF_FOLDERID_RecordedTV,
		Desktop = CSF_DESKTOPDIRECTORY,
		MyDocuments = CSF_PERSONAL,
		UserFiles = CSF_FOLDERID_Profile
	}

	/// <summary>
	/// Shell folder ids (shell32 CSIDL values).
	/// </summary>
	public enum CSIDL
	{
		CSIDL_DESKTOP = 0x0000,
		CSIDL_PERSONAL = 0x0005,
		CSIDL_FAVORITES = 0x0006,
		CSIDL_MYMUSIC = 0x000d,
		CSIDL_MYVIDEO = 0x000e,
		CSIDL_DESKTOPDIRECTORY = 0x0010,
		CSIDL_WINDOWS = 0x0024,
		CSIDL_PROGRAM_FILES = 0x0026,
		CSIDL_MYPICTURES = 0x0027,
		CSIDL_PROFILE = 0x0028,
		PERSONAL = CSIDL_PERSONAL,
		PROFILE = CSIDL_PROFILE
	}

	/// <summary>
	/// Shell known-folder ids (KNOWNFOLDERID).
	/// </summary>
	public static class KNOWNFOLDERIDS
	{
		public static readonly Guid FOLDERID_Profile = new Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173");
		public static readonly Guid FOLDERID_Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
		public static readonly Guid FOLDERID_Contacts = new Guid("56784854-C6CB-462B-8169-88E350ACB882");
		public static readonly Guid FOLDERID_SavedGames = new Guid("4C5C32FF-BB9D-43B0-B5B4-2D72E54EAAA4");
		public static readonly Guid FOLDERID_RecordedTV = new Guid("BD85E001-112E-431E-983B-7B15AC09FFF1");
		// The user's files folder is the profile folder.
		public static readonly Guid FOLDERID_UsersFiles = FOLDERID_Profile;
	}

	public enum ZalmeliaDriveType
	{
		Unknown,
		NoRootDirectory,
		Floppy,
		Removable,
		Fixed,
		Network,
		CDRom,
		RamDisk
	}
}

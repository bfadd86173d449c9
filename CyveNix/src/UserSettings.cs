using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using System.Globalization;
using System.Threading;
using System.Security.Cryptography;
using System.Security.Principal;

using System.Xml;

using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;

using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Drawing;
using System.Windows.Forms;

using PelteRel;
using ElvaTor;

using SKYPE4COMLib;

using LCF = LocalCtrl;

namespace CyveNix
{
	public class UserSettings : IDisposable
	{
		#region Non-Members
		private static object _creationLock = new object();

		//Protect user settings
		private static ReaderWriterLock _rwLock = new ReaderWriterLock();

		//Protection for sensitive user settings
		private static Byte[] CWSEntropy = { 0, 0, 0, 0, 0, 0, 0, 0 };
		#endregion Non-Members

		#region Const
		public static char NoDefaultDrive { get { return _noDefaultDrive; } }
		const char _noDefaultDrive = '*';

		public const string CSPassword = "CHANGE_ME";
		public const ushort CSKeyLen = 256;
		public const ushort CSKeyLenBytes = CSKeyLen / 8;
		public const Int32 CSVecLenBytes = 16;

		public const int LockTimeoutMS = 360000;//Wait up to 6mins for lock

		private const float FontNormalPoints = 8.25f;
		private const float FontConsoleHeadlinePoints = 9.75f;
		private const float FontWizardHeadlinePoints = 14.25f;

		private const string SettingsOwnerPersistTag = "SettingsOwner";

		private const int CurrentSettingsVersion = 1;

		private const int CurrentStateVersion = 1;


		private const string RootSettingsTag = "ZalmeliaUserSettings";
		private const string RootSettingsVersionAttribute = "version";

		private const string RootStateTag = "ZalmeliaState";
		private const string RootStateVersionAttribute = "version";

		private const string ZalmeliaSecretsHashString = "ZalmeliaSecretsHash";

		//---------------------
		//User Settings Persist Tags
		private const string DesktopLogTag = "DesktopLog";
		private const string WebServiceHostTag = "WebServiceHost";//NOTE: WEB SERVICE HOST IS ONLY READ OUT OF THE OVERRIDE FILE - not persisted from anywhere in app


		//---------------------
		//Backup Index Locations File Tags/Atts
		//---------------------
		private const string BackupIndexLocationGroupPersistTag = "BackupIndexLocations";
		private const string BackupIndexLocationPersistTag = "BackupIndexLocation";
		private const string BackupIndexLocationSerialAttribite = "Serial";
		private const string BackupIndexLocationBasePathAttribute = "Base";
		private const string BackupIndexLocationFilesPathAttribute = "Files";
		private const string BackupIndexLocationIndexPathAttribute = "Index";
		private const string BackupIndexLocationAllowCreateAttribute = "AllowCreate";
		private const string BackupIndexLocationBackupPartnerIDAttribute = "BackupPartnerID";
		private const string BackupIndexLocationTypeAttribute = "Type";
		private const string BackupIndexLocationHintLetterAttribute = "HintLetter";
		private const string BackupIndexLocationVolumeLabelAttribute = "VolumeLabel";
		private const string BackupIndexLocationRemoteIsCurrentAttribute = "RemoteIsCurrent";
		private const string BackupIndexLocationInstanceGuid = "InstanceGuid";
		private const string BackupIndexLocationRemoteIsImportAttribute = "RemoteIsImport";
		private const string BackupIndexLocationZalmeliaSecretsHash = "SH";


		//---------------------
		//User State Tags / Atts
		//---------------------
		private const string Upgrade200PersistTag = "Upgrade200";

		private const string LocalBackupEnabledPersistTag = "LocalBackupEnabled";
		private const string RemoteBackupEnabledPersistTag = "RemoteBackupEnabled";
		private const string ContinuousFirstBackupPersistTag = "ContinuousFirstBackup";

		private const string ZalmeliaSecretsPersistTag = "WindowPosList";

		private const string RestoreRequestedPersistTag = "RestoreRequested";
		private const string UseCustomRestorePathPersistTag = "UseCustomRestorePath";
		private const string UseCustomRestoreDatePersistTag = "UseCustomRestoreDate";
		private const string CustomRestorePathPersistTag = "CustomRestorePath";
		private const string CustomRestoreDatePersistTag = "CustomRestoreDate";
		private const string BackupIndexFolderPersistTag = "BackupIndexFolder";
		private const string RestoreOverwritesExistingPersistTag = "RestoreOverwritesExisting";

		private const string BackupFrequencyPersistTag = "BackupFrequency";
		private const string BackupDayPersistTag = "BackupDay";
		private const string BackupTimePersistTag = "BackupTime";

		private const string LastBackupCompletedPersistTag = "LastBackupCompleted";

		private const string BackupWaitsForIdlePersistTag = "BackupWaitsForIdle";
		private const string ConfigurationCompletedPersistTag = "ConfigurationCompleted";
		private const string BackupRequestedPersistTag = "BackupRequested";

		private const string IdleWaitTimePersistTag = "IdleWaitTime";

		private const string InstallTimePersistTag = "InstallTime";

		private const string BackupItemPersistNeededPersistTag = "BackupItemPersistNeeded";

		private const string BalloonOnConsoleClosePersistTag = "BalloonOnConsoleClose";
		private const string LastBackupCancelledPersistTag = "LastBackupCancelled";
		private const string LastRestoreCancelledPersistTag = "LastRestoreCancelled";
		private const string DesktopLogPersistTag = "DesktopLog";

		private const string SquatterBackupEnabledPersistTag = "SquatterBackupEnabled";

		private const string CommsWaitsForIdlePersistTag = "CommsWaitsForIdle";

		private const string RestoreIsRemotePersistTag = "RestoreIsRemote";
		private const string RemoteRestorePartnerIDPersistTag = "RemoteRestorePartnerID";

		private const string RemoteBackupSerialsPersistTag = "RemoteBackupSerial";
		private const string RemoteBackupRetryMinsPersistTag = "RemoteBackupRetryMins";

		private const string LastAdviceCheckPersistTag = "LastAdviceCheck";
		private const string LastUpdateCheckPersistTag = "LastUpdateCheck";
		private const string PromptOnUpdateCheckPersistTag = "PromptOnUpdateCheck";

		private const string CommsTimeoutPersistTag = "CommsTimeout";

		private const string InstanceIDPersistTag = "InstanceID";

		private const string EmailPersistTag = "CWSA";
		private const string PasswordPersistTag = "CWSB";

		private const string LastLocalVerifyPersistTag = "LastLocalVerify";

		private const string LicensePersistTag = "CWSL";

		private const string TxBlockSizePersistTag = "TxBlockSize";
		private const string ChunksBeforeChunkResponsePersistTag = "ChunksBeforeChunkResponse";
		private const string PingPongWaitTimerPersistTag = "PingPongWaitTimer";
		private const string RemoteCheckDeletedSerialsPersistTag = "RemoteCheckDeletedSerial";
		private const string RemoteCheckDeletedMinRecordsPersistTag = "RemoteCheckDeletedMinRecords";

		private const string PeerTeardownSecondsPersistTag = "PeerTeardownSeconds";

		private const string NextSessionIDPersistTag = "NextSessionID";

		private const string LocalVerifyDaysPersistTag = "LocalVerifyDays";
		private const string RemoteVerifyDaysPersistTag = "RemoteVerifyDays";

		private const string DefaultLocalIndexDrivePersistTag = "DefaultLocalIndexDrive";
		private const string DefaultSquatterIndexDrivePersistTag = "DefaultSquatterIndexDrive";

		private const string MinFreeDriveSpacePercentPersistTag = "MinFreeDriveSpacePercent";

		private const string PreventSleepPersistTag = "PreventSleep";

		private const string LocalVerifyRequestedPersistTag = "LocalVerifyRequested";

		private const string RemoteTaskProgressDisplayPersistTag = "RemoteTaskProgressDisplay";

		private const string SaveLoginPersistTag = "SaveLogin";

		private const string ProWelcomePostedPersistTag = "ProWelcomePosted";

		private const string UseProxyPeristTag = "UseProxy";
		private const string UseProxyAuthenticationPersistTag = "UseProxyAuthentication";
		private const string ProxyHostPersistTag = "ProxyHost";
		private const string ProxyPortPersistTag = "ProxyPort";
		private const string ProxyUserPeristTag = "CWSC";
		private const string ProxyPasswordPersistTag = "CWSD";

		private const string PurgeRequestedPersistTag = "PurgeRequested";
		private const string PurgeIsDeletedPersistTag = "PurgeIsDeleted";
		private const string PurgePartnersPeristTag = "PurgePartner";
		private const string NextUserIdPersistTag = "NextUserId";

		private const string RemoteDeleteMinRecordsPersistTag = "RemoteDeleteMinRecords";
		private const string SendIndexMinRecordsPersistTag = "SendIndexMinRecords";

		private const string ConcurrentPeerConnectionsPersistTag = "ConcurrentPeerConnections";

		private const string ExportMaxRecordsPersistTag = "ExportMaxRecords";
		private const string ExportAdviceShownPersistTag = "ExportAdviceShown";
		private const string SendStatsToAccountPersistTag = "SendStatsToAccount";

		private const string Upgrade200IndexPersistTag = "Upgrade200Index";

		private const string StartAtBootPersistTag = "StartAtBoot";

		private const string DefaultLocalIndexSerialPersistTag = "DefaultLocalIndexSerial";
		private const string DefaultSquatterIndexSerialPersistTag = "DefaultSquatterIndexSerial";

		private const string ExpectedDpiPersistTag = "ExpectedDpi";

		private const string ConnectIfOfflinePersistTag = "ConnectIfOffline";

		private const string AnyRemoteBackupCompletedPersistTag = "AnyRemoteBackupCompleted";

		private const string NextToDoDatePersistTag = "NextToDoDate";
		private const string LastToDoDaysPersistTag = "LastToDoDays";
		#endregion Const

		#region Accessors
		[SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
		public static UserSettings Settings
		{
			get { return GetSettings(); }
		}
		#endregion Accessors

		#region Singleton
		static UserSettings _instance = null;
		#endregion Singleton

		#region Member Variables

		#region UI Settings
		private System.Drawing.Font _fontNormal;
		private System.Drawing.Font _fontNormalBold;
		private System.Drawing.Font _fontNormalItalic;

		private System.Drawing.Font _fontConsoleHeadline;
		private System.Drawing.Font _fontWizardHeadline;

		#endregion UI Settings

		#region Local
		string _settingsPath;
		string _statePath;

		bool _unitTestMode;

		string _settingsOwner;

		string _basePath;

		string _tempLCFManagerBasePath;
		string _remotePurgeLCFManagerBasePath;
		string _backupLCFManagerBasePath;
		string _restoreLCFManagerBasePath;
		string _deletedLCFManagerBasePath;
		string _shadowLCFManagerBasePath;

		string _redirectorManagerBasePath;

		string _backupIndexManagerLocationsFile;

		string _backupItemManagerSavePath;

		string _backupPartnerManagerSavePath;

		//Interop Items
		Skype _skype;
		string _xDeltaPath;
		DortaVikConnection _csConn;
		TextWriterTraceListener _listener;

		//Peer Communication Manager - handles all active operations
		PeerCommManager _peerCommManager;

		// ZalmeliaWebServices Objects
		com.zalmelia.www.IZalmeliaWebServices _zalmeliaWebServices;
		byte[] _zalmeliaWebServicesToken;
		int _zalmeliaMajorVersion;
		int _zalmeliaMinorVersion;
		bool _usingOverrideXml;

		//Manages LCF Caches
		LCFManager _tempLCFManager;

		DateTime _settingsCreated;
		BackupStats _backupStats;

		bool _toDoOpen = false;
		#endregion Local

		#region Loaded from Override.xml
		string _webServiceHost;
		#endregion Loaded from Override.xml

		#region Runtime
		LCFManager _backupLCFManager;
		LCFManager _restoreLCFManager;
		LCFManager _deletedLCFManager;
		LCFManager _shadowLCFManager;
		LCFManager _remotePurgeLCFManager;

		string _allFilesInIndexGroupPath;
		string _noCompressGroupPath;

		RedirectorManager _redirectorManager;
		UserMessageManager _userMessageManager;

		LogManager _backupLogManager;

		LogManager _restoreLogManager;
		LogManager _verifyLogManager;
		LogManager _purgeLogManager;

		BackupItemManager _backupItemManager;

		BackupPartnerManager _backupPartnerManager;

		RemoteTaskManager _remoteTaskManager;

		Dictionary<string, byte[]> _placementDictionary;

		string _titleRoot;

		#endregion Runtime

		#region Disk Settings
		BackupIndexManager _backupIndexManager;

		//--------------
		//From Disk
		//--------------
		bool _upgrade200;

		bool _localBackupEnabled;
		bool _remoteBackupEnabled;
		bool _continuousFirstBackup;

		ZalmeliaSecrets _zalmeliaSecrets;

		bool _restoreRequested;
		bool _useCustomRestorePath;
		bool _useCustomRestoreDate;
		string _customRestorePath;
		DateTime _customRestoreDate;
		string _backupIndexFolder;
		bool _restoreOverwritesExisting;

		BackupFrequency _backupFrequency;
		DayOfWeek _backupDay;
		DateTime _backupTime;

		DateTime _lastBackupCompleted;

		bool _backupWaitsForIdle;
		bool _configurationCompleted;
		bool _backupRequested;

		int _idleWaitTime;

		DateTime _installTime;

		bool _backupItemPersistNeeded;

		bool _balloonOnConsoleClose;
		bool _lastBackupCancelled;
		bool _lastRestoreCancelled;
		bool _desktopLog;

		bool _squatterBackupEnabled;

		bool _commsWaitsForIdle;

		bool _restoreIsRemote;
		int _remoteRestorePartnerID;

		StringCollection _remoteBackupSerials;
		int _remoteBackupRetryMins;

		DateTime _lastAdviceCheck;

		DateTime _lastUpdateCheck;
		bool _promptOnUpdateCheck;

		int _commsTimeout;

		Guid _instanceID;

		byte[] _email;
		byte[] _password;

		DateTime _lastLocalVerify;

		ZalmeliaLicense _license;

		int _txBlockSize;
		int _chunksBeforeChunkResponse;
		int _pingPongWaitTimer;
		StringCollection _remoteCheckDeletedSerials;
		int _remoteCheckDeletedMinRecords;

		int _peerTeardownSeconds;

		ushort _nextSessionID;

		int _localVerifyDays;
		int _remoteVerifyDays;

		char _defaultLocalIndexDrive;
		char _defaultSquatterIndexDrive;

		int _minFreeDriveSpacePercent;

		bool _preventSleep;

		bool _localVerifyRequested;

		RemoteTaskProgressDisplay _remoteTaskProgressDisplay;

		bool _saveLogin;

		bool _proWelcomePosted;

		bool _useProxy;
		bool _useProxyAuthentication;
		string _proxyHost;
		int _proxyPort;
		byte[] _proxyUser;
		byte[] _proxyPassword;

		bool _purgeRequested;
		bool _purgeIsDeleted;
		List<int> _purgePartners;

		uint _nextUserId;

		int _remoteDeleteMinRecords;
		int _sendIndexMinRecords;

		int _concurrentPeerConnections;

		int _exportMaxRecords;
		bool _exportAdviceShown;
		bool _sendStatsToAccount;

		bool _upgrade200Index;

		bool _startAtBoot;

		string _defaultLocalIndexSerial;
		string _defaultSquatterIndexSerial;

		int _expectedDpi;

		bool _connectIfOffline;
		#endregion Disk Settings

		#region Disk State
		bool _anyRemoteBackupCompleted;

		DateTime _nextToDoDate;
		int _lastToDoDays;
		#endregion Disk State

		#endregion Member Variables

		#region Disposable
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool canDisposeManagedResources)
		{
			if (canDisposeManagedResources == true)
			{
				EndTrace();

				SavePlacementDictionary();

				if (_backupStats != null)
				{
					_backupStats.SaveIfNeeded();
				}

				//Safely free Log Managers
				if (_backupLogManager != null)
					_backupLogManager.Dispose();

				if (_restoreLogManager != null)
					_restoreLogManager.Dispose();

				if (_verifyLogManager != null)
					_verifyLogManager.Dispose();

				if (_purgeLogManager != null)
					_purgeLogManager.Dispose();

				if (_remoteTaskManager != null)
					_remoteTaskManager.DisposeLogManagers();

				//Safely Disconnect and dispose the DortaVik interface
				if (_unitTestMode == false)
				{
					if (_csConn != null)
					{
						_csConn.Disconnect();
						_csConn.Dispose();
					}
				}

				//Dispose of UI elements
				if (_fontNormal != null)
					_fontNormal.Dispose();

				if (_fontConsoleHeadline != null)
					_fontConsoleHeadline.Dispose();

				if (_fontNormalBold != null)
					_fontNormalBold.Dispose();

				if (_fontNormalItalic != null)
					_fontNormalItalic.Dispose();

				if (_fontWizardHeadline != null)
					_fontWizardHeadline.Dispose();

				//Safely Stop any running peer operations
				if (_peerCommManager != null)
				{
					_peerCommManager.Dispose();
				}

				//---------------
				//Delete Temp LCFs
				if (_tempLCFManager != null)
				{
					_tempLCFManager.DeleteAll();
				}
			}
		}
		#endregion Disposable

		#region Events
		public event UserSettingsSavedEventHandler UserSettingsSaved;

		public event UserSettingsLicenseChangedEventHandler LicenseChanged;

		public void BroadcastShutdownRequest()
		{
			if (ShutdownRequest != null)
			{
				ShutdownRequest(this, EventArgs.Empty);
			}
		}
		public event UserSettingsShutdownRequestEventHandler ShutdownRequest;
		#endregion Events

		#region Titles and Styles
		public string TitleRoot
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				if (_titleRoot == null)
				{
					if (IsPro == true)
						_titleRoot = Properties.Resources.TitlePro;
					else
						_titleRoot = Properties.Resources.TitleFree;
				}

				string retVal = _titleRoot;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			internal set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_titleRoot = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		#endregion Titles and Styles

		#region IO
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public string AllFilesInIndexGroupPath
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				try
				{
					if (File.Exists(_allFilesInIndexGroupPath) == false)
					{
						LockCookie lc = _rwLock.UpgradeToWriterLock(LockTimeoutMS);

						try
						{
							if (File.Exists(_allFilesInIndexGroupPath) == false)
							{
								//we're alone - create our group!
								LCF.LcfGroup group = new LCF.LcfGroup(_allFilesInIndexGroupPath);
								char systemDrive = MiscHelper.GetSystemDriveLetter();
								group.IncludePath(PathUtils.GetDriveRoot(systemDrive), true, true);
								group.SetDrive(systemDrive);
								group.Save();
							}
						}
						finally
						{
							_rwLock.DowngradeFromWriterLock(ref lc);
						}
					}
					
					return _allFilesInIndexGroupPath;
				}
				finally
				{
					_rwLock.ReleaseReaderLock();
				}
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public string NoCompressGroupPath
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				try
				{
					if (_noCompressGroupPath == null)
					{
						LockCookie lc = _rwLock.UpgradeToWriterLock(LockTimeoutMS);

						try
						{
							if (_noCompressGroupPath == null)
							{
								_noCompressGroupPath = Path.Combine(_basePath, Properties.Settings.Default.NoCompressGroupPath);
								List<string> noCompressList = new List<string>();

								AddToNoCompressList(ref noCompressList, Properties.Settings.Default.TypeListAllMusic);
								AddToNoCompressList(ref noCompressList, Properties.Settings.Default.TypeListAllPictures);
								AddToNoCompressList(ref noCompressList, Properties.Settings.Default.TypeListAllVideos);
								AddToNoCompressList(ref noCompressList, Properties.Settings.Default.TypeListAllCompressed);

								//NOTE: No Compress List Does Not Include TypeListAllOffice

								LCF.LcfGroup group = new LCF.LcfGroup(_noCompressGroupPath);
								// The system drive: 'C' on Windows, '/' here, where "C:\" is no path.
								char systemDrive = MiscHelper.GetSystemDriveLetter();
								group.AddToIncludedWildcardList(PathUtils.GetDriveRoot(systemDrive), noCompressList);
								group.SetDrive(systemDrive);
								group.Save();
							}
						}
						finally
						{
							_rwLock.DowngradeFromWriterLock(ref lc);
						}
					}

					return _noCompressGroupPath;
				}
				finally
				{
					_rwLock.ReleaseReaderLock();
				}
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void AddToNoCompressList(ref List<string> noCompressList, string wildcardString)
		{
			try
			{
				String[] splitList = wildcardString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

				foreach (String str in splitList)
				{
					//Don't allow .bmp or .tif* to be in NoCompress list
					if (str != "*.bmp"
						&& str != "*.tif"
						&& str != "*.tiff")
					{
						if (!noCompressList.Contains(str))
							noCompressList.Add(str);
					}
				}
			}
			catch (Exception ex)
			{
				ElvaTor.DiagHelper.LogException(DiagSeverity.NonCriticalError, "AddToNoCompressList Failed", ex);
			}
		}

		public Dictionary<string, byte[]> PlacementDictionary
		{
			get
			{
				return _placementDictionary;
			}
		}
		#endregion IO

		#region Interop
		[SuppressMessage("Wintellect.DesignRules", "Wintellect2005:ExceptionDocumentationMissingRule")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public com.zalmelia.www.IZalmeliaWebServices ZalmeliaWebServices
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);
				try
				{
					if (_zalmeliaWebServices == null)
					{
						LockCookie lc = _rwLock.UpgradeToWriterLock(LockTimeoutMS);
						try
						{
							if (_zalmeliaWebServices == null)
							{
								if (_unitTestMode == true)
									throw new InvalidOperationException("ZalmeliaWebServices must be set before it can be accessed from Unit Tests");
								else
								{
									com.zalmelia.www.ZalmeliaWebServices watchedInst = new com.zalmelia.www.ZalmeliaWebServices();
									watchedInst.Url = _webServiceHost;

									_zalmeliaWebServices = watchedInst;

									//finally - Set the Web Proxy
									SetWebServicesProxy();
								}
							}
						}
						finally
						{
							_rwLock.DowngradeFromWriterLock(ref lc);
						}
					}

					return _zalmeliaWebServices;
				}
				finally
				{
					_rwLock.ReleaseReaderLock();
				}
			}
			internal set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);
				try
				{
					if (_unitTestMode == true)
					{
						_zalmeliaWebServices = value;
					}
					else
					{
						throw new InvalidOperationException("ZalmeliaWebServices can only be set from Unit Tests");
					}
				}
				finally
				{
					_rwLock.ReleaseWriterLock();
				}
			}
		}

		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		public byte[] ZalmeliaWebServicesToken
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				byte[] retVal = _zalmeliaWebServicesToken;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_zalmeliaWebServicesToken = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int ZalmeliaMajorVersion
		{
			get
			{
				return _zalmeliaMajorVersion;
			}
		}

		public int ZalmeliaMinorVersion
		{
			get
			{
				return _zalmeliaMinorVersion;
			}
		}

		public CallerVersion ZalmeliaCallerVersion
		{
			get
			{
				CallerVersion cv = new CallerVersion();
				cv.versionMajor = unchecked((UInt32)_zalmeliaMajorVersion);
				cv.versionMinor = unchecked((UInt32)_zalmeliaMinorVersion);

				return cv;
			}
		}

		public bool UsingOverrideXml
		{
			get { return _usingOverrideXml; }
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Wintellect.DesignRules", "Wintellect2005:ExceptionDocumentationMissingRule")]
		public Skype Skype
		{
			get
			{
				//Lock Pattern Step 1 - Test w/o Lock
				if (_skype == null)
				{
					//Lock and Test again
					_rwLock.AcquireWriterLock(LockTimeoutMS);
					try
					{
						if (_skype == null)
						{
							if (_unitTestMode == true)
								throw new InvalidOperationException("Skype must be set before it can be accessed from Unit Tests");
							else
								_skype = new SkypeClass();
						}
					}
					finally
					{
						_rwLock.ReleaseWriterLock();
					}
				}
				
				return _skype;
			}
			internal set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);
				try
				{
					if (_unitTestMode == true)
					{
						_skype = value;
					}
					else
					{
						throw new InvalidOperationException("Skype can only be set from Unit Tests");
					}
				}
				finally
				{
					_rwLock.ReleaseWriterLock();
				}
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Wintellect.DesignRules", "Wintellect2005:ExceptionDocumentationMissingRule")]
		public string XDeltaPath
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				try
				{
					if (_xDeltaPath == null)
					{
						LockCookie lc = _rwLock.UpgradeToWriterLock(LockTimeoutMS);

						try
						{
							if (_xDeltaPath == null)
							{
								DirectoryInfo di;


								if (_unitTestMode == true)
								{
									di = new DirectoryInfo(PathUtils.GetPhysicalPath(@"R:\3rdparty\Xdelta"));
								}
								else
								{
									di = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Properties.Settings.Default.XDeltaPath));
								}

								FileInfo[] files = di.GetFiles(Properties.Settings.Default.XDeltaFilter);

								if (files.Length == 1)
								{
									_xDeltaPath = files[0].FullName;
								}
								else
								{
									throw new InvalidOperationException("xDelta directory contains more than one xDelta executable");
								}
							}
						}
						finally
						{
							_rwLock.DowngradeFromWriterLock(ref lc);
						}
					}

					return _xDeltaPath;
				}
				finally
				{
					_rwLock.ReleaseReaderLock();
				}
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1706:ShortAcronymsShouldBeUppercase", MessageId = "Member")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public DortaVikConnection CsConn
		{
			get
			{
				//Lock Pattern Step 1 - Test w/o Lock
				if (_csConn == null)
				{
					//Lock and Test again
					_rwLock.AcquireWriterLock(LockTimeoutMS);
					try
					{
						if (_csConn == null)
						{
							//start the CsConn Immediately (Remoting Object will be created)
							_csConn = new DortaVikConnection(true);
						}
					}
					finally
					{
						_rwLock.ReleaseWriterLock();
					}
				}

				return _csConn;
			}
			internal set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);
				try
				{
					if (_unitTestMode == true)
					{
						_csConn = value;
					}
					else
					{
						throw new InvalidOperationException("CsConn can only be set from Unit Tests");
					}
				}
				finally
				{
					_rwLock.ReleaseWriterLock();
				}
			}
		}

		public PeerCommManager PeerCommManager
		{
			get
			{
				//Lock Pattern Step 1 - Test w/o Lock
				if (_peerCommManager == null)
				{
					//Lock and Test again
					_rwLock.AcquireWriterLock(LockTimeoutMS);
					try
					{
						if (_peerCommManager == null)
						{
							_peerCommManager = new PeerCommManager();
						}
					}
					finally
					{
						_rwLock.ReleaseWriterLock();
					}
				}

				return _peerCommManager;
			}
		}

		public BackupStats BackupStats
		{
			get
			{
				return _backupStats;
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")]
		public LCFManager TempLCFManager
		{
			get
			{
				//Lock Pattern Step 1 - Test w/o Lock
				if (_tempLCFManager == null)
				{
					//Lock and Test again
					_rwLock.AcquireWriterLock(LockTimeoutMS);
					try
					{
						if (_tempLCFManager == null)
						{
							_tempLCFManager = new LCFManager(_tempLCFManagerBasePath);
						}
					}
					finally
					{
						_rwLock.ReleaseWriterLock();
					}
				}

				return _tempLCFManager;
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")]
		public LCFManager RemotePurgeLCFManager
		{
			get
			{
				//Lock Pattern Step 1 - Test w/o Lock
				if (_remotePurgeLCFManager == null)
				{
					//Lock and Test again
					_rwLock.AcquireWriterLock(LockTimeoutMS);
					try
					{
						if (_remotePurgeLCFManager == null)
						{
							_remotePurgeLCFManager = new LCFManager(_remotePurgeLCFManagerBasePath);
						}
					}
					finally
					{
						_rwLock.ReleaseWriterLock();
					}
				}

				return _remotePurgeLCFManager;
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")]
		public LCFManager BackupLCFManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _backupLCFManager;
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")]
		public LCFManager RestoreLCFManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _restoreLCFManager;
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")]
		public LCFManager DeletedLCFManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _deletedLCFManager;
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")]
		public LCFManager ShadowLCFManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _shadowLCFManager;
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public BackupIndexManager BackupIndexManager
		{
			get
			{
				//Lock Pattern Step 1 - Test w/o Lock
				if (_backupIndexManager == null)
				{
					//Lock and Test again
					_rwLock.AcquireWriterLock(LockTimeoutMS);
					try
					{
						if (_backupIndexManager == null)
						{
							if (_zalmeliaSecrets == null)
								throw new InvalidOperationException("Can't construct BackupIndexManager when ZalmeliaSecrets is null");

							LoadLocations();
						}
					}
					finally
					{
						_rwLock.ReleaseWriterLock();
					}
				}

				return _backupIndexManager;
			}
		}

		public bool HasBackupIndexManager
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);
				bool retVal = (_backupIndexManager != null);
				_rwLock.ReleaseReaderLock();

				return retVal;
			}
		}

		public UserMessageManager UserMessageManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _userMessageManager;
			}
		}

		public LogManager BackupLogManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _backupLogManager;
			}
		}

		public LogManager RestoreLogManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _restoreLogManager;
			}
		}

		public LogManager VerifyLogManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _verifyLogManager;
			}
		}

		public LogManager PurgeLogManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _purgeLogManager;
			}
		}

		public RedirectorManager RedirectorManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _redirectorManager;
			}
		}

		public BackupItemManager BackupItemManager
		{
			get
			{
				//Lock Pattern Step 1 - Test w/o Lock
				if (_backupItemManager == null)
				{
					//Lock and Test again
					_rwLock.AcquireWriterLock(LockTimeoutMS);
					try
					{
						if (_backupItemManager == null)
						{
							_backupItemManager = new BackupItemManager(_backupItemManagerSavePath);
							_backupItemManager.Load();
						}
					}
					finally
					{
						_rwLock.ReleaseWriterLock();
					}
				}

				return _backupItemManager;
			}
		}

		public BackupPartnerManager BackupPartnerManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _backupPartnerManager;
			}
		}

		public RemoteTaskManager RemoteTaskManager
		{
			get
			{
				//NOTE: No need to lock - created on ctor
				return _remoteTaskManager;
			}
		}

		public bool LocalBackupEnabled
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _localBackupEnabled;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_localBackupEnabled = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool CommsNeeded
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = ((_remoteBackupEnabled == true)
					|| (_squatterBackupEnabled == true)
					|| ((_restoreRequested == true) && (_restoreIsRemote == true)));

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
		}

		public bool RemoteBackupEnabled
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _remoteBackupEnabled;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_remoteBackupEnabled = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool ContinuousFirstBackup
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _continuousFirstBackup;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_continuousFirstBackup = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public long ZalmeliaSecretsHash
		{
			get
			{
				long retVal = 0;

				_rwLock.AcquireReaderLock(LockTimeoutMS);

				//Safely get the ZalmeliaSecrets
				if (_zalmeliaSecrets != null)
				{
					Byte[] hashBytes = _zalmeliaSecrets.GetHash(ZalmeliaSecretsHashString, 8);
					retVal = BitConverter.ToInt64(hashBytes, 0);
				}

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
		}

		[SuppressMessage("Wintellect.DesignRules", "Wintellect2006:ExceptionDocumentationInvalidRule")]
		[SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public ZalmeliaSecrets ZalmeliaSecrets
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				ZalmeliaSecrets retVal = _zalmeliaSecrets;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				//Require for non-Unit Tests - may be null for Unit Tests (for Remote Task Manager Serialize/Deserialize)
				if ((_unitTestMode == false) && (value == null))
					throw new ArgumentNullException("ZalmeliaSecrets");

				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_zalmeliaSecrets = value;

				if (_backupIndexManager != null)
				{
					_backupIndexManager.ZalmeliaSecrets = _zalmeliaSecrets;
					_backupIndexManager.ZalmeliaSecretsHash = ZalmeliaSecretsHash;
				}

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool RestoreRequested
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _restoreRequested;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_restoreRequested = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool UseCustomRestorePath
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _useCustomRestorePath;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_useCustomRestorePath = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool UseCustomRestoreDate
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _useCustomRestoreDate;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_useCustomRestoreDate = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		[SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Wintellect.DesignRules", "Wintellect2006:ExceptionDocumentationInvalidRule")]
		public string CustomRestorePath
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				string retVal = _customRestorePath;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException(CustomRestorePathPersistTag);

				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_customRestorePath = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public DateTime CustomRestoreDate
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				DateTime retVal = _customRestoreDate;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_customRestoreDate = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		[SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Wintellect.DesignRules", "Wintellect2006:ExceptionDocumentationInvalidRule")]
		public string BackupIndexFolder
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				string retVal = _backupIndexFolder;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException(BackupIndexFolderPersistTag);

				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_backupIndexFolder = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool RestoreOverwritesExisting
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _restoreOverwritesExisting;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_restoreOverwritesExisting = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public BackupFrequency BackupFrequency
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				BackupFrequency retVal = _backupFrequency;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_backupFrequency = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public DayOfWeek BackupDay
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				DayOfWeek retVal = _backupDay;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_backupDay = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public DateTime BackupTime
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				DateTime retVal = _backupTime;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_backupTime = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public DateTime LastBackupCompleted
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				DateTime retVal = _lastBackupCompleted;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_lastBackupCompleted = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool BackupWaitsForIdle
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _backupWaitsForIdle;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_backupWaitsForIdle = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool ConfigurationCompleted
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _configurationCompleted;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_configurationCompleted = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool BackupRequested
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _backupRequested;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_backupRequested = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int IdleWaitTime
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _idleWaitTime;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				int newVal = value;

				if (newVal < MinIdleWaitTime)
				{
					newVal = MinIdleWaitTime;
				}

				if (newVal > MaxIdleWaitTime)
				{
					newVal = MaxIdleWaitTime;
				}

				_idleWaitTime = newVal;

				_rwLock.ReleaseWriterLock();
			}
		}

		public static int MinIdleWaitTime
		{
			get
			{
				return Properties.Settings.Default.MinIdleWaitTime;
			}
		}

		public static int MaxIdleWaitTime
		{
			get
			{
				return Properties.Settings.Default.MaxIdleWaitTime;
			}
		}

		public static int MinVerifyDays
		{
			get
			{
				return Properties.Settings.Default.MinVerifyDays;
			}
		}

		public static int MaxVerifyDays
		{
			get
			{
				return Properties.Settings.Default.MaxVerifyDays;
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public DateTime InstallTime
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				DateTime retVal = _installTime;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			internal set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				if (_unitTestMode == true)
				{
					_installTime = value;
				}
				else
				{
					throw new InvalidOperationException("InstallTime can only be set from Unit Tests");
				}

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool BackupItemPersistNeeded
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _backupItemPersistNeeded;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_backupItemPersistNeeded = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool BalloonOnConsoleClose
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _balloonOnConsoleClose;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_balloonOnConsoleClose = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Cancelled")]
		public bool LastBackupCancelled
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _lastBackupCancelled;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_lastBackupCancelled = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Cancelled")]
		public bool LastRestoreCancelled
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _lastRestoreCancelled;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_lastRestoreCancelled = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool DesktopLog
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _desktopLog;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_desktopLog = value;

				if (_desktopLog == true)
				{
					StartTrace();
				}
				else
				{
					EndTrace();
				}

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool SquatterBackupEnabled
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _squatterBackupEnabled;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_squatterBackupEnabled = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool CommsWaitsForIdle
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _commsWaitsForIdle;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_commsWaitsForIdle = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool RestoreIsRemote
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _restoreIsRemote;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_restoreIsRemote = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int RemoteRestorePartnerId
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _remoteRestorePartnerID;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_remoteRestorePartnerID = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public StringCollection RemoteBackupSerials
		{
			get
			{
				//NOTE: No Need to lock - allocated once on ctor
				return _remoteBackupSerials;
			}
		}

		public StringCollection RemoteCheckDeletedSerials
		{
			get
			{
				//NOTE: No Need to lock - allocated once on ctor
				return _remoteCheckDeletedSerials;
			}
		}

		public int RemoteBackupRetryMins
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _remoteBackupRetryMins;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_remoteBackupRetryMins = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public DateTime LastAdviceCheck
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				DateTime retVal = _lastAdviceCheck;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_lastAdviceCheck = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public DateTime LastUpdateCheck
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				DateTime retVal = _lastUpdateCheck;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_lastUpdateCheck = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool PromptOnUpdateCheck
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _promptOnUpdateCheck;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_promptOnUpdateCheck = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int CommsTimeout
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _commsTimeout;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_commsTimeout = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int CommsTimeoutMS
		{
			get
			{
				return ((int)CommsTimeout * 1000);
			}
		}

		public Guid InstanceId
		{
			get
			{
				//Lock Pattern Step 1 - Test w/o Lock
				if (_instanceID == Guid.Empty)
				{
					//Lock and Test again
					_rwLock.AcquireWriterLock(LockTimeoutMS);
					try
					{
						if (_instanceID == Guid.Empty)
						{
							_instanceID = Guid.NewGuid();
						}
					}
					finally
					{
						_rwLock.ReleaseWriterLock();
					}
				}

				return _instanceID;
			}
		}

		//string _webServiceHost - READ ONLY FROM DESKTOP override xml
		public string WebServiceHost
		{
			get
			{
				return _webServiceHost;
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public string Email
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				try
				{
					if (_email == null)
					{
						return null;
					}

					try
					{
						Byte[] data = ProtectedData.Unprotect(_email, CWSEntropy, DataProtectionScope.CurrentUser);
						StringBuilder sb = new StringBuilder(Encoding.Unicode.GetString(data));
						return sb.ToString();
					}
					catch (CryptographicException ex)
					{
						ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Warning, "Failed to unprotect email", ex);
						_email = null;
						return null;
					}
				}
				finally
				{
					_rwLock.ReleaseReaderLock();
				}
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				try
				{
					if (value == null)
					{
						_email = null;
					}
					else
					{
						StringBuilder sb = new StringBuilder(value);
						Byte[] data = Encoding.Unicode.GetBytes(sb.ToString());
						_email = ProtectedData.Protect(data, CWSEntropy, DataProtectionScope.CurrentUser);
					}
				}
				finally
				{
					_rwLock.ReleaseWriterLock();
				}
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		public byte[] Password
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				try
				{
					if (_password == null)
					{
						return null;
					}

					try
					{
						Byte[] retVal = ProtectedData.Unprotect(_password, CWSEntropy, DataProtectionScope.CurrentUser);
						return retVal;
					}
					catch (CryptographicException ex)
					{
						ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Warning, "Failed to unprotect password", ex);
						_password = null;
						return null;
					}
				}
				finally
				{
					_rwLock.ReleaseReaderLock();
				}
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				try
				{
					if (value == null)
					{
						_password = null;
					}
					else
					{
						_password = ProtectedData.Protect(value, CWSEntropy, DataProtectionScope.CurrentUser);
					}
				}
				finally
				{
					_rwLock.ReleaseWriterLock();
				}
			}
		}

		public DateTime LastLocalVerify
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				DateTime retVal = _lastLocalVerify;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_lastLocalVerify = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public ZalmeliaLicense License
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				ZalmeliaLicense retVal = _license;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				bool fireChanged = false;

				_rwLock.AcquireWriterLock(LockTimeoutMS);

				if (_license != value)
				{
					_license = value;
					fireChanged = true;
				}

				_rwLock.ReleaseWriterLock();

				if (fireChanged == true)
				{
					TitleRoot = null;//Rebuild TitleRoot from License setting

					//Notify listeners of event
					if (LicenseChanged != null)
					{
						LicenseChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public int TXBlockSize
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _txBlockSize;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_txBlockSize = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int ChunksBeforeChunkResponse
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _chunksBeforeChunkResponse;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_chunksBeforeChunkResponse = value;

				_rwLock.ReleaseWriterLock();
			}
		}
		
		public int PingPongWaitTimer
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _pingPongWaitTimer;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_pingPongWaitTimer = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int RemoteCheckDeletedMinRecords
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _remoteCheckDeletedMinRecords;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_remoteCheckDeletedMinRecords = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int PeerTeardownSeconds
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _peerTeardownSeconds;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_peerTeardownSeconds = value;

				_rwLock.ReleaseWriterLock();
			}
		}
		
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public UInt16 GetNextSessionId()
		{
			_rwLock.AcquireWriterLock(LockTimeoutMS);

			if (_nextSessionID == UInt16.MaxValue)
				_nextSessionID = 1;
			else
				_nextSessionID++;

			UInt16 retVal = _nextSessionID;

			_rwLock.ReleaseWriterLock();

			return retVal;
		}

		public int LocalVerifyDays
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _localVerifyDays;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				int newVal = value;

				if (newVal < MinVerifyDays)
				{
					newVal = MinVerifyDays;
				}

				if (newVal > MaxVerifyDays)
				{
					newVal = MaxVerifyDays;
				}

				_localVerifyDays = newVal;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int RemoteVerifyDays
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _remoteVerifyDays;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				int newVal = value;

				if (newVal < MinVerifyDays)
				{
					newVal = MinVerifyDays;
				}

				if (newVal > MaxVerifyDays)
				{
					newVal = MaxVerifyDays;
				}

				_remoteVerifyDays = newVal;

				_rwLock.ReleaseWriterLock();
			}
		}

		public char DefaultLocalIndexDrive
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				char retVal = _defaultLocalIndexDrive;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_defaultLocalIndexDrive = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public char DefaultSquatterIndexDrive
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				char retVal = _defaultSquatterIndexDrive;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_defaultSquatterIndexDrive = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		[SuppressMessage("Wintellect.DesignRules", "Wintellect2005:ExceptionDocumentationMissingRule")]
		public string DefaultLocalIndexSerial
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				string retVal = _defaultLocalIndexSerial;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_defaultLocalIndexSerial = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		[SuppressMessage("Wintellect.DesignRules", "Wintellect2005:ExceptionDocumentationMissingRule")]
		public string DefaultSquatterIndexSerial
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				string retVal = _defaultSquatterIndexSerial;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_defaultSquatterIndexSerial = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int MinFreeDriveSpacePercent
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _minFreeDriveSpacePercent;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_minFreeDriveSpacePercent = value;

				if (_minFreeDriveSpacePercent < 0)
					_minFreeDriveSpacePercent = 0;

				if (_minFreeDriveSpacePercent > 100)
					_minFreeDriveSpacePercent = 100;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool PreventSleep
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _preventSleep;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_preventSleep = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool LocalVerifyRequested
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _localVerifyRequested;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_localVerifyRequested = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public RemoteTaskProgressDisplay RemoteTaskProgressDisplay
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				RemoteTaskProgressDisplay retVal = _remoteTaskProgressDisplay;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_remoteTaskProgressDisplay = value;

				_rwLock.ReleaseWriterLock();
			}
		}
		
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
		public bool SaveLogin
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _saveLogin;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_saveLogin = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool ProWelcomePosted
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _proWelcomePosted;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_proWelcomePosted = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool UseProxy
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _useProxy;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_useProxy = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool UseProxyAuthentication
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _useProxyAuthentication;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_useProxyAuthentication = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public string ProxyHost
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				string retVal = _proxyHost;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_proxyHost = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int ProxyPort
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _proxyPort;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_proxyPort = value;

				_rwLock.ReleaseWriterLock();
			}

		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity,System.String,System.Exception)")]
		public string ProxyUser
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				try
				{
					if (_proxyUser == null)
					{
						return null;
					}

					try
					{
						Byte[] data = ProtectedData.Unprotect(_proxyUser, CWSEntropy, DataProtectionScope.CurrentUser);
						StringBuilder sb = new StringBuilder(Encoding.Unicode.GetString(data));
						return sb.ToString();
					}
					catch (CryptographicException ex)
					{
						ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Warning, "Failed to unprotect ProxyUser", ex);
						_proxyUser = null;
						return null;
					}
				}
				finally
				{
					_rwLock.ReleaseReaderLock();
				}
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				try
				{
					if (value == null)
					{
						_proxyUser = null;
					}
					else
					{
						StringBuilder sb = new StringBuilder(value);
						Byte[] data = Encoding.Unicode.GetBytes(sb.ToString());
						_proxyUser = ProtectedData.Protect(data, CWSEntropy, DataProtectionScope.CurrentUser);
					}
				}
				finally
				{
					_rwLock.ReleaseWriterLock();
				}
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity,System.String,System.Exception)")]
		public string ProxyPassword
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				try
				{
					if (_proxyPassword == null)
					{
						return null;
					}

					try
					{
						Byte[] data = ProtectedData.Unprotect(_proxyPassword, CWSEntropy, DataProtectionScope.CurrentUser);
						StringBuilder sb = new StringBuilder(Encoding.Unicode.GetString(data));
						return sb.ToString();
					}
					catch (CryptographicException ex)
					{
						ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Warning, "Failed to unprotect ProxyPassword", ex);
						_proxyPassword = null;
						return null;
					}
				}
				finally
				{
					_rwLock.ReleaseReaderLock();
				}
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				try
				{
					if (value == null)
					{
						_proxyPassword = null;
					}
					else
					{
						StringBuilder sb = new StringBuilder(value);
						Byte[] data = Encoding.Unicode.GetBytes(sb.ToString());
						_proxyPassword = ProtectedData.Protect(data, CWSEntropy, DataProtectionScope.CurrentUser);
					}
				}
				finally
				{
					_rwLock.ReleaseWriterLock();
				}
			}
		}

		public bool PurgeRequested
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _purgeRequested;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_purgeRequested = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool PurgeIsDeleted
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _purgeIsDeleted;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_purgeIsDeleted = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		public List<int> PurgePartners
		{
			get
			{
				//NOTE: No need to lock - created on ctor and never changed
				return _purgePartners;
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public uint GetNextUserId(uint mustBeGreaterThan)
		{
			_rwLock.AcquireWriterLock(LockTimeoutMS);

			_nextUserId++;
			if (_nextUserId <= mustBeGreaterThan)
				_nextUserId = mustBeGreaterThan + 1;

			uint retVal = _nextUserId;

			_rwLock.ReleaseWriterLock();

			return retVal;
		}
		public int RemoteDeleteMinRecords
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _remoteDeleteMinRecords;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_remoteDeleteMinRecords = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int SendIndexMinRecords
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _sendIndexMinRecords;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_sendIndexMinRecords = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int ConcurrentPeerConnections
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				//OK to modify under reader lock - this way we repair broken immediately - caution if we move to double check pattern!
				CheckConcurrentPeerConnections();

				int retVal = _concurrentPeerConnections;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_concurrentPeerConnections = value;

				CheckConcurrentPeerConnections();

				_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// NOTE: Assumes that you hold a lock since it modifies _concurrentPeerConnections - this should run under read or write lock
		/// </summary>
		private void CheckConcurrentPeerConnections()
		{
			//Enforce limits on concurrent peer connections
			if (_concurrentPeerConnections < MinConcurrentPeerConnections)
			{
				_concurrentPeerConnections = MinConcurrentPeerConnections;
			}
            else if (_concurrentPeerConnections > MaxConcurrentPeerConnections)
			{
				_concurrentPeerConnections = MaxConcurrentPeerConnections;
			}
		}

		public static int MinConcurrentPeerConnections
		{
			get
			{
				return Properties.Settings.Default.MinConcurrentPeerConnections;
			}
		}

		public static int MaxConcurrentPeerConnections
		{
			get
			{
				return Properties.Settings.Default.MaxConcurrentPeerConnections;
			}
		}

		public int ExportMaxRecords
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _exportMaxRecords;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_exportMaxRecords = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool ExportAdviceShown
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _exportAdviceShown;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_exportAdviceShown = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool SendStatsToAccount
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _sendStatsToAccount;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_sendStatsToAccount = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool Upgrade200Index
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _upgrade200Index;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_upgrade200Index = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool StartAtBoot
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _startAtBoot;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_startAtBoot = value;

				_rwLock.ReleaseWriterLock();
			}
		}
		
		public int ExpectedDpi
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _expectedDpi;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_expectedDpi = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public bool ConnectIfOffline
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _connectIfOffline;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_connectIfOffline = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		//State
		public bool AnyRemoteBackupCompleted
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				bool retVal = _anyRemoteBackupCompleted;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_anyRemoteBackupCompleted = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public DateTime NextToDoDate
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				DateTime retVal = _nextToDoDate;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_nextToDoDate = value;

				_rwLock.ReleaseWriterLock();
			}
		}

		public int LastToDoDays
		{
			get
			{
				_rwLock.AcquireReaderLock(LockTimeoutMS);

				int retVal = _lastToDoDays;

				_rwLock.ReleaseReaderLock();

				return retVal;
			}
			set
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				_lastToDoDays = value;

				_rwLock.ReleaseWriterLock();
			}
		}
		#endregion Runtime

		#region Temp Handling
		public void FreeTempLcfManager()
		{
			if (_tempLCFManager != null)
			{
				_rwLock.AcquireWriterLock(LockTimeoutMS);

				if (_tempLCFManager != null)
				{
					_tempLCFManager = null;
				}

				_rwLock.ReleaseWriterLock();
			}
		}

		public static string DesktopLogFile
		{
			get
			{
				return Properties.Settings.Default.TraceFile;
			}
		}
		#endregion Temp Handling

		#region Singleton Handling
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public static UserSettings GetSettings()
		{
			if (_instance == null)
			{
				if (Monitor.TryEnter(_creationLock, LockTimeoutMS) == false)
				{
					throw new TimeoutException();
				}

				try
				{
					if (_instance == null)
					{
						_instance = new UserSettings(null);
					}
				}
				finally
				{
					Monitor.Exit(_creationLock);
				}
			}

			return _instance;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public static void FreeSettings()
		{
			if (_instance != null)
			{
				if (Monitor.TryEnter(_creationLock, LockTimeoutMS) == false)
				{
					throw new TimeoutException();
				}

				try
				{
					if (_instance != null)
					{
						_instance.Dispose();

						_instance = null;

						ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Info, "UserSettings Released");
					}
				}
				finally
				{
					Monitor.Exit(_creationLock);
				}
			}
		}
		#endregion Singleton Code

		#region Save/Load Placement Dictionary
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void SavePlacementDictionary()
		{
			// NOTE: We shouldn't be changing the dictionary without setting and releasing the writer lock
			//		BUT - we can't use the lock from Dispose anyway
			try
			{
				//Save the now updated _placementList
				String saveFilePath = Path.Combine(_basePath, Properties.Settings.Default.PlacementDictionaryPath);

				using (FileStream fs = File.Open(saveFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
				using (BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8))
				{
					bw.Write(_placementDictionary.Count);

					foreach (KeyValuePair<string, byte[]> pair in _placementDictionary)
					{
						bw.Write(pair.Key);

						if (pair.Value == null)
						{
							bw.Write(-1);
						}
						else
						{
							bw.Write(pair.Value.Length);
							bw.Write(pair.Value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.NonCriticalError, "SavePlacementDictionary Failed", ex);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void LoadPlacementDictionary()
		{
			try
			{
				//Load the _placementList
				String loadFilePath = Path.Combine(_basePath, Properties.Settings.Default.PlacementDictionaryPath);
				if (File.Exists(loadFilePath) == true)
				{
					using (FileStream fs = File.Open(loadFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
					using (BinaryReader br = new BinaryReader(fs, Encoding.UTF8))
					{
						int count = br.ReadInt32();
						if (count < 0)
							throw new InvalidDataException("Invalid placement dictionary entry count");

						Dictionary<string, byte[]> loaded = new Dictionary<string, byte[]>();

						for (int i = 0; i < count; i++)
						{
							string key = br.ReadString();
							int length = br.ReadInt32();

							byte[] value = null;
							if (length >= 0)
							{
								if (length > fs.Length - fs.Position)
									throw new InvalidDataException("Invalid placement dictionary entry length");

								value = br.ReadBytes(length);
							}

							loaded[key] = value;
						}

						_placementDictionary = loaded;
					}
				}
			}
			catch (Exception ex)
			{
				ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.NonCriticalError, "LoadPlacementDictionary Failed", ex);
				_placementDictionary = new Dictionary<string, byte[]>();
			}
		}
		#endregion Save/Load Placement Dictionary

		#region Utils
		//Unit Testing Helpers
		[NCoverIgnore]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		internal static UserSettings GetTestSettings(string basePath, string indexPath, string owner)
		{
			if (_instance == null)
			{
				if (Monitor.TryEnter(_creationLock, LockTimeoutMS) == false)
				{
					throw new TimeoutException();
				}

				try
				{
					if (_instance == null)
					{
						_instance = new UserSettings(basePath);

						//Set Test Values (anything that can't be set from disk during ctor)
						_instance.BackupIndexFolder = indexPath;
						_instance.SettingsOwner = owner;
						_instance.ZalmeliaSecrets = TempTestSettings.TestZalmeliaSecrets;
						_instance.Save(PersistItems.Everything);
					}
				}
				finally
				{
					Monitor.Exit(_creationLock);
				}
			}
			else
			{
				throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "UserSettings instance already exists (Owner={0})", _instance.SettingsOwner));
			}

			return _instance;
		}

		[NCoverIgnore]
		internal String SettingsFilePath
		{
			get
			{
				return _settingsPath;
			}
		}


		#region Reset Functions
		[NCoverIgnore]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public static void RemoveAllSettings(bool settings, bool index)
		{
			try
			{
				if (index == true)
				{
					//Clean indices
					try
					{
						if (Settings.ZalmeliaSecrets != null)
						{
							Settings.BackupIndexManager.UnloadAll();
							List<BackupIndexLocation> locations = Settings.BackupIndexManager.GetAllLocations();
							foreach (BackupIndexLocation loc in locations)
							{
								Settings.BackupIndexManager.DeleteIndex(loc);
							}
						}
					}
					catch (Exception)
					{ }
				}

				if (settings == true)
				{
					//Clean settings

					//Clean LCFMangers
					try
					{
						Settings.TempLCFManager.IsEmpty();
						Settings.RemotePurgeLCFManager.IsEmpty();

						Settings.Reload(PersistItems.Everything);

						Settings.RemotePurgeLCFManager.DeleteAll();
						Settings.TempLCFManager.DeleteAll();
						Settings.BackupLCFManager.DeleteAll();
						Settings.RestoreLCFManager.DeleteAll();
						Settings.DeletedLCFManager.DeleteAll();
						Settings.ShadowLCFManager.DeleteAll();
						Settings.RedirectorManager.DeleteAll();

						//Clean LogManagers
						Settings.BackupLogManager.DeleteAll();
						Settings.RestoreLogManager.DeleteAll();
						Settings.VerifyLogManager.DeleteAll();
						Settings.PurgeLogManager.DeleteAll();

						FreeSettings();

						String basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Properties.Settings.Default.BaseSettingsPath);
						String settingsPath = Path.Combine(basePath, Properties.Settings.Default.UserSettingsPath);
						String statePath = Path.Combine(basePath, Properties.Settings.Default.StateSettingsPath);
						String backupIndexManagerLocationsFile = Path.Combine(basePath, Properties.Settings.Default.BackupIndexLocationsFile);
						String userMessageManagerSaveFile = Path.Combine(basePath, Properties.Settings.Default.UserMessageManagerSaveFile);
						String backupItemManagerSaveFile = Path.Combine(basePath, Properties.Settings.Default.BackupItemManagerSaveFile);
						String backupPartnerManagerSaveFile = Path.Combine(basePath, Properties.Settings.Default.BackupPartnerManagerPersistFile);
						String backupStatsFile = Path.Combine(basePath, Properties.Settings.Default.BackupStatsSaveFile);
						String allFilesGroupPath = Path.Combine(basePath, Properties.Settings.Default.AllFilesInGroupPath);
						String noCompressGroupPath = Path.Combine(basePath, Properties.Settings.Default.NoCompressGroupPath);
						String placementDictionaryFile = Path.Combine(basePath, Properties.Settings.Default.PlacementDictionaryPath);
						String remoteTaskManagerFile = Path.Combine(basePath, Properties.Settings.Default.RemoteTaskManagerPath);

						if (File.Exists(settingsPath) == true)
							File.Delete(settingsPath);

						if (File.Exists(statePath) == true)
							File.Delete(statePath);

						if (File.Exists(backupIndexManagerLocationsFile) == true)
							File.Delete(backupIndexManagerLocationsFile);

						if (File.Exists(userMessageManagerSaveFile) == true)
							File.Delete(userMessageManagerSaveFile);

						if (File.Exists(backupItemManagerSaveFile) == true)
							File.Delete(backupItemManagerSaveFile);

						if (File.Exists(backupPartnerManagerSaveFile) == true)
							File.Delete(backupPartnerManagerSaveFile);

						if (File.Exists(backupStatsFile) == true)
							File.Delete(backupStatsFile);

						if (File.Exists(allFilesGroupPath) == true)
							File.Delete(allFilesGroupPath);

						if (File.Exists(noCompressGroupPath) == true)
							File.Delete(noCompressGroupPath);

						if (File.Exists(placementDictionaryFile) == true)
							File.Delete(placementDictionaryFile);

						if (File.Exists(remoteTaskManagerFile) == true)
							File.Delete(remoteTaskManagerFile);

						//Delete remote backup logs
						DirectoryInfo di = new DirectoryInfo(basePath);
						FileInfo[] files = di.GetFiles(Properties.Settings.Default.RemoteBackupLogBase + "*.*", SearchOption.TopDirectoryOnly);
						if (files != null)
						{
							foreach (FileInfo file in files)
							{
								File.Delete(file.FullName);
							}
						}

						//Clean folders
						DirectoryInfo[] directories = di.GetDirectories();
						if (directories != null)
						{
							foreach (DirectoryInfo directory in directories)
							{
								MiscHelper.DeleteFolderIfEmpty(directory.FullName);
							}
						}

						MiscHelper.DeleteFolderIfEmpty(basePath);
						MiscHelper.DeleteFolderIfEmpty(Path.GetDirectoryName(basePath));
		
						FileUtils.DeleteCoreTempFilesAndFolders();
					}
					catch (Exception)
					{ }
				}
			}
			catch (Exception)
			{ }
		}
		#endregion Reset Functions
		#endregion Utils

		#region Save/Reload Helpers
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void SaveSettings()
		{
			XmlWriterSettings xmlSettings = new XmlWriterSettings();
			xmlSettings.CheckCharacters = true;
			xmlSettings.CloseOutput = true;
			xmlSettings.ConformanceLevel = ConformanceLevel.Document;
			xmlSettings.Encoding = Encoding.UTF8;
			xmlSettings.Indent = true;

			if (_unitTestMode == true)
			{
				bool writeSkipped = false;
				Int32 failCount = 0;
				while (writeSkipped == false)
				{
					try
					{
						using (File.Open(_settingsPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
						{
							writeSkipped = true;
						}
					}
					catch (Exception ex)
					{
						ElvaTor.DiagHelper.LogException(DiagSeverity.Warning, "UserSettings.Save()", ex);

						failCount++;

						if (failCount > 300)
							break;

						Thread.Sleep(100);
					}
				}
			}

			using (XmlWriter xmlWriter = XmlWriter.Create(_settingsPath, xmlSettings))
			{
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteComment("Zalmelia Backup Settings File");
				xmlWriter.WriteComment("Updated " + DateTime.Now.ToString("g", CultureInfo.InvariantCulture));
				xmlWriter.WriteComment("Do not edit this file directly");

				xmlWriter.WriteStartElement(RootSettingsTag);
				xmlWriter.WriteAttributeString(RootSettingsVersionAttribute, CurrentSettingsVersion.ToString(CultureInfo.InvariantCulture));

				xmlWriter.WriteStartElement(BackupDayPersistTag);
				xmlWriter.WriteValue((int)_backupDay);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(BackupIndexFolderPersistTag);
				xmlWriter.WriteValue(_backupIndexFolder);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(BackupFrequencyPersistTag);
				xmlWriter.WriteValue((int)_backupFrequency);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(BackupTimePersistTag);
				xmlWriter.WriteValue(_backupTime.Ticks);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(BackupWaitsForIdlePersistTag);
				xmlWriter.WriteValue((bool)_backupWaitsForIdle);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(BalloonOnConsoleClosePersistTag);
				xmlWriter.WriteValue((bool)_balloonOnConsoleClose);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(ChunksBeforeChunkResponsePersistTag);
				xmlWriter.WriteValue((int)_chunksBeforeChunkResponse);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(CommsWaitsForIdlePersistTag);
				xmlWriter.WriteValue((bool)_commsWaitsForIdle);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(CommsTimeoutPersistTag);
				xmlWriter.WriteValue((int)_commsTimeout);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(ConcurrentPeerConnectionsPersistTag);
				xmlWriter.WriteValue((int)_concurrentPeerConnections);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(ConnectIfOfflinePersistTag);
				xmlWriter.WriteValue((bool)_connectIfOffline);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(ContinuousFirstBackupPersistTag);
				xmlWriter.WriteValue((bool)_continuousFirstBackup);
				xmlWriter.WriteEndElement();

				if (_email != null)
				{
					xmlWriter.WriteStartElement(EmailPersistTag);
					xmlWriter.WriteValue(Convert.ToBase64String(_email, Base64FormattingOptions.InsertLineBreaks));
					xmlWriter.WriteEndElement();
				}

				if (_password != null)
				{
					xmlWriter.WriteStartElement(PasswordPersistTag);
					xmlWriter.WriteValue(Convert.ToBase64String(_password, Base64FormattingOptions.InsertLineBreaks));
					xmlWriter.WriteEndElement();
				}

				if (_proxyUser != null)
				{
					xmlWriter.WriteStartElement(ProxyUserPeristTag);
					xmlWriter.WriteValue(Convert.ToBase64String(_proxyUser, Base64FormattingOptions.InsertLineBreaks));
					xmlWriter.WriteEndElement();
				}

				if (_proxyPassword != null)
				{
					xmlWriter.WriteStartElement(ProxyPasswordPersistTag);
					xmlWriter.WriteValue(Convert.ToBase64String(_proxyPassword, Base64FormattingOptions.InsertLineBreaks));
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteStartElement(DefaultLocalIndexDrivePersistTag);
				xmlWriter.WriteValue(_defaultLocalIndexDrive.ToString());
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(DefaultLocalIndexSerialPersistTag);
				xmlWriter.WriteValue(_defaultLocalIndexSerial);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(DefaultSquatterIndexDrivePersistTag);
				xmlWriter.WriteValue(_defaultSquatterIndexDrive.ToString());
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(DefaultSquatterIndexSerialPersistTag);
				xmlWriter.WriteValue(_defaultSquatterIndexSerial);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(DesktopLogTag);
				xmlWriter.WriteValue((bool)_desktopLog);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(ExportMaxRecordsPersistTag);
				xmlWriter.WriteValue((int)_exportMaxRecords);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(IdleWaitTimePersistTag);
				xmlWriter.WriteValue((int)_idleWaitTime);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LocalBackupEnabledPersistTag);
				xmlWriter.WriteValue((bool)_localBackupEnabled);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LocalVerifyDaysPersistTag);
				xmlWriter.WriteValue((int)_localVerifyDays);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LocalVerifyRequestedPersistTag);
				xmlWriter.WriteValue((bool)_localVerifyRequested);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(MinFreeDriveSpacePercentPersistTag);
				xmlWriter.WriteValue((int)_minFreeDriveSpacePercent);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(PeerTeardownSecondsPersistTag);
				xmlWriter.WriteValue((int)_peerTeardownSeconds);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(PingPongWaitTimerPersistTag);
				xmlWriter.WriteValue((int)_pingPongWaitTimer);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(PreventSleepPersistTag);
				xmlWriter.WriteValue((bool)_preventSleep);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(PromptOnUpdateCheckPersistTag);
				xmlWriter.WriteValue((bool)_promptOnUpdateCheck);
				xmlWriter.WriteEndElement();

				if (_proxyHost != null)
				{
					xmlWriter.WriteStartElement(ProxyHostPersistTag);
					xmlWriter.WriteValue(_proxyHost);
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteStartElement(ProxyPortPersistTag);
				xmlWriter.WriteValue((int)_proxyPort);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(RemoteBackupEnabledPersistTag);
				xmlWriter.WriteValue((bool)_remoteBackupEnabled);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(RemoteBackupRetryMinsPersistTag);
				xmlWriter.WriteValue((int)_remoteBackupRetryMins);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(RemoteCheckDeletedMinRecordsPersistTag);
				xmlWriter.WriteValue((int)_remoteCheckDeletedMinRecords);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(RemoteDeleteMinRecordsPersistTag);
				xmlWriter.WriteValue((int)_remoteDeleteMinRecords);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(RemoteTaskProgressDisplayPersistTag);
				xmlWriter.WriteValue((int)_remoteTaskProgressDisplay);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(RemoteVerifyDaysPersistTag);
				xmlWriter.WriteValue((int)_remoteVerifyDays);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(SaveLoginPersistTag);
				xmlWriter.WriteValue((bool)_saveLogin);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(SendIndexMinRecordsPersistTag);
				xmlWriter.WriteValue((int)_sendIndexMinRecords);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(SendStatsToAccountPersistTag);
				xmlWriter.WriteValue((bool)_sendStatsToAccount);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(SquatterBackupEnabledPersistTag);
				xmlWriter.WriteValue((bool)_squatterBackupEnabled);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(StartAtBootPersistTag);
				xmlWriter.WriteValue((bool)_startAtBoot);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(TxBlockSizePersistTag);
				xmlWriter.WriteValue((int)_txBlockSize);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(Upgrade200PersistTag);
				xmlWriter.WriteValue((bool)_upgrade200);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(Upgrade200IndexPersistTag);
				xmlWriter.WriteValue((bool)_upgrade200Index);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(UseProxyPeristTag);
				xmlWriter.WriteValue((bool)_useProxy);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(UseProxyAuthenticationPersistTag);
				xmlWriter.WriteValue((bool)_useProxyAuthentication);
				xmlWriter.WriteEndElement();


				// EOF ROOT
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndDocument();
				xmlWriter.Flush();
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void SaveState()
		{
			if (_instanceID == Guid.Empty)
			{
				_instanceID = Guid.NewGuid();
			}

			XmlWriterSettings xmlSettings = new XmlWriterSettings();
			xmlSettings.CheckCharacters = true;
			xmlSettings.CloseOutput = true;
			xmlSettings.ConformanceLevel = ConformanceLevel.Document;
			xmlSettings.Encoding = Encoding.UTF8;
			xmlSettings.Indent = true;

			if (_unitTestMode == true)
			{
				bool writeSkipped = false;
				Int32 failCount = 0;
				while (writeSkipped == false)
				{
					try
					{
						using (File.Open(_statePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
						{
							writeSkipped = true;
						}
					}
					catch (Exception ex)
					{
						ElvaTor.DiagHelper.LogException(DiagSeverity.Warning, "UserSettings.Save()", ex);

						failCount++;

						if (failCount > 300)
							break;

						Thread.Sleep(100);
					}
				}
			}

			using (XmlWriter xmlWriter = XmlWriter.Create(_statePath, xmlSettings))
			{
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteComment("Zalmelia Backup State File");
				xmlWriter.WriteComment("Updated " + DateTime.Now.ToString("g", CultureInfo.InvariantCulture));
				xmlWriter.WriteComment("Do not edit this file directly");

				xmlWriter.WriteStartElement(RootStateTag);
				xmlWriter.WriteAttributeString(RootStateVersionAttribute, CurrentStateVersion.ToString(CultureInfo.InvariantCulture));

				xmlWriter.WriteStartElement(AnyRemoteBackupCompletedPersistTag);
				xmlWriter.WriteValue((bool)_anyRemoteBackupCompleted);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(BackupItemPersistNeededPersistTag);
				xmlWriter.WriteValue((bool)_backupItemPersistNeeded);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(BackupRequestedPersistTag);
				xmlWriter.WriteValue((bool)_backupRequested);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(ConfigurationCompletedPersistTag);
				xmlWriter.WriteValue((bool)_configurationCompleted);
				xmlWriter.WriteEndElement();

				if (_zalmeliaSecrets != null)
				{
					xmlWriter.WriteStartElement(ZalmeliaSecretsPersistTag);
					xmlWriter.WriteString(Convert.ToBase64String(_zalmeliaSecrets.GetData(), Base64FormattingOptions.InsertLineBreaks));
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteStartElement(CustomRestoreDatePersistTag);
				xmlWriter.WriteValue((long)_customRestoreDate.Ticks);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(CustomRestorePathPersistTag);
				xmlWriter.WriteValue(_customRestorePath);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(ExpectedDpiPersistTag);
				xmlWriter.WriteValue((int)_expectedDpi);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(ExportAdviceShownPersistTag);
				xmlWriter.WriteValue((bool)_exportAdviceShown);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(InstallTimePersistTag);
				xmlWriter.WriteValue(_installTime.Ticks);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(InstanceIDPersistTag);
				xmlWriter.WriteValue(_instanceID.ToString());
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LastAdviceCheckPersistTag);
				xmlWriter.WriteValue((long)_lastAdviceCheck.Ticks);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LastBackupCancelledPersistTag);
				xmlWriter.WriteValue((bool)_lastBackupCancelled);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LastBackupCompletedPersistTag);
				xmlWriter.WriteValue((long)_lastBackupCompleted.Ticks);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LastLocalVerifyPersistTag);
				xmlWriter.WriteValue((long)_lastLocalVerify.Ticks);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LastRestoreCancelledPersistTag);
				xmlWriter.WriteValue((bool)_lastRestoreCancelled);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LastToDoDaysPersistTag);
				xmlWriter.WriteValue((int)_lastToDoDays);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LastUpdateCheckPersistTag);
				xmlWriter.WriteValue((long)_lastUpdateCheck.Ticks);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(LicensePersistTag);
				xmlWriter.WriteValue((int)_license);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(NextSessionIDPersistTag);
				xmlWriter.WriteValue((int)_nextSessionID);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(NextToDoDatePersistTag);
				xmlWriter.WriteValue((long)_nextToDoDate.Ticks);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(NextUserIdPersistTag);
				xmlWriter.WriteValue((long)_nextUserId);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(ProWelcomePostedPersistTag);
				xmlWriter.WriteValue((bool)_proWelcomePosted);
				xmlWriter.WriteEndElement();

				foreach (Int32 id in _purgePartners)
				{
					xmlWriter.WriteStartElement(PurgePartnersPeristTag);
					xmlWriter.WriteValue(id);
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteStartElement(PurgeRequestedPersistTag);
				xmlWriter.WriteValue((bool)_purgeRequested);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(PurgeIsDeletedPersistTag);
				xmlWriter.WriteValue((bool)_purgeIsDeleted);
				xmlWriter.WriteEndElement();

				foreach (string str in _remoteBackupSerials)
				{
					xmlWriter.WriteStartElement(RemoteBackupSerialsPersistTag);
					xmlWriter.WriteValue(str);
					xmlWriter.WriteEndElement();
				}

				foreach (string str in _remoteCheckDeletedSerials)
				{
					xmlWriter.WriteStartElement(RemoteCheckDeletedSerialsPersistTag);
					xmlWriter.WriteValue(str);
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteStartElement(RemoteRestorePartnerIDPersistTag);
				xmlWriter.WriteValue((int)_remoteRestorePartnerID);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(RestoreIsRemotePersistTag);
				xmlWriter.WriteValue((bool)_restoreIsRemote);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(RestoreOverwritesExistingPersistTag);
				xmlWriter.WriteValue((bool)_restoreOverwritesExisting);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(RestoreRequestedPersistTag);
				xmlWriter.WriteValue((bool)_restoreRequested);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(SettingsOwnerPersistTag);
				xmlWriter.WriteValue(_settingsOwner);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(UseCustomRestoreDatePersistTag);
				xmlWriter.WriteValue((bool)_useCustomRestoreDate);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement(UseCustomRestorePathPersistTag);
				xmlWriter.WriteValue((bool)_useCustomRestorePath);
				xmlWriter.WriteEndElement();


				// EOF ROOT
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndDocument();
				xmlWriter.Flush();
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void SaveLocations()
		{
			XmlWriterSettings xmlSettings = new XmlWriterSettings();
			xmlSettings.CheckCharacters = true;
			xmlSettings.CloseOutput = true;
			xmlSettings.ConformanceLevel = ConformanceLevel.Document;
			xmlSettings.Encoding = Encoding.UTF8;
			xmlSettings.Indent = true;

			using (XmlWriter xmlWriter = XmlWriter.Create(_backupIndexManagerLocationsFile, xmlSettings))
			{
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteComment("Zalmelia Backup Index Locations File");
				xmlWriter.WriteComment("Updated " + DateTime.Now.ToString("g", CultureInfo.InvariantCulture));
				xmlWriter.WriteComment("Do not edit this file directly");

				xmlWriter.WriteStartElement(BackupIndexLocationGroupPersistTag);

				if (_backupIndexManager != null)
				{
					List<BackupIndexLocation> locations = _backupIndexManager.GetAllLocations();

					//Save all backup index locations
					foreach (BackupIndexLocation location in locations)
					{
						xmlWriter.WriteStartElement(BackupIndexLocationPersistTag);
						xmlWriter.WriteAttributeString(BackupIndexLocationSerialAttribite, location.Serial);
						xmlWriter.WriteAttributeString(BackupIndexLocationBasePathAttribute, location.IndexBasePath);
						xmlWriter.WriteAttributeString(BackupIndexLocationFilesPathAttribute, location.IndexFilesPath);
						xmlWriter.WriteAttributeString(BackupIndexLocationIndexPathAttribute, location.IndexPath);
						xmlWriter.WriteAttributeString(BackupIndexLocationAllowCreateAttribute, location.AllowCreate.ToString(CultureInfo.InvariantCulture));
						xmlWriter.WriteAttributeString(BackupIndexLocationBackupPartnerIDAttribute, location.BackupPartnerId.ToString(CultureInfo.InvariantCulture));
						xmlWriter.WriteAttributeString(BackupIndexLocationTypeAttribute, ((int)(location.Type)).ToString(CultureInfo.InvariantCulture));
						xmlWriter.WriteAttributeString(BackupIndexLocationRemoteIsCurrentAttribute, location.RemoteIsCurrent.ToString(CultureInfo.InvariantCulture));
						xmlWriter.WriteAttributeString(BackupIndexLocationInstanceGuid, location.InstanceGuid.ToString());//We need to be able to separate out "re-pointed" peers, so the instance Guid must get persisted along with the serial
						xmlWriter.WriteAttributeString(BackupIndexLocationRemoteIsImportAttribute, location.RemoteIsImport.ToString(CultureInfo.InvariantCulture));//We need to be able to distinguish between real backup partners (remote) and truly unknown partner backups (import)
						xmlWriter.WriteAttributeString(BackupIndexLocationZalmeliaSecretsHash, location.ZalmeliaSecretsHash.ToString(CultureInfo.InvariantCulture));

						if (location.HintLetter != '\0')
						{
							xmlWriter.WriteAttributeString(BackupIndexLocationHintLetterAttribute, location.HintLetter.ToString(CultureInfo.InvariantCulture));
						}

						if (location.VolumeLabel != null)
						{
							xmlWriter.WriteAttributeString(BackupIndexLocationVolumeLabelAttribute, location.VolumeLabel);
						}

						xmlWriter.WriteEndElement();
					}
				}

				// EOF ROOT
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndDocument();
				xmlWriter.Flush();
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void LoadSettings()
		{
			LoadDefaultSettings();

			// Load
			try
			{
				if (File.Exists(_settingsPath))
				{
					XmlReaderSettings xmlSettings = new XmlReaderSettings();
					xmlSettings.CheckCharacters = true;
					xmlSettings.CloseInput = true;
					xmlSettings.ConformanceLevel = ConformanceLevel.Document;
					xmlSettings.IgnoreComments = true;
					xmlSettings.IgnoreProcessingInstructions = true;
					xmlSettings.IgnoreWhitespace = true;

					// Create the XmlReader object.
					using (XmlReader r = XmlReader.Create(_settingsPath, xmlSettings))
					{
						// Parse the file.
						while (r.Read())
						{
							switch (r.Name)
							{
								case LocalVerifyRequestedPersistTag:
									{
										try
										{
											_localVerifyRequested = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_localVerifyRequested = Properties.Settings.Default.DefaultLocalVerifyRequested;
										}
									}
									break;
								case Upgrade200PersistTag:
									{
										try
										{
											_upgrade200 = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_upgrade200 = false;
										}
									}
									break;
								case Upgrade200IndexPersistTag:
									{
										try
										{
											_upgrade200Index = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_upgrade200Index = Properties.Settings.Default.DefaultUpgrade200Index;
										}
									}
									break;
								case ConnectIfOfflinePersistTag:
									{
										try
										{
											_connectIfOffline = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_connectIfOffline = Properties.Settings.Default.DefaultConnectIfOffline;
										}
									}
									break;
								case StartAtBootPersistTag:
									{
										try
										{
											_startAtBoot = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_startAtBoot = Properties.Settings.Default.DefaultStartAtBoot;
										}
									}
									break;
								case SaveLoginPersistTag:
									{
										try
										{
											_saveLogin = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_saveLogin = Properties.Settings.Default.DefaultSaveLogin;
										}
									}
									break;
								case PreventSleepPersistTag:
									{
										try
										{
											_preventSleep = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_preventSleep = Properties.Settings.Default.DefaultPreventSleep;
										}
									}
									break;
								case SendStatsToAccountPersistTag:
									{
										try
										{
											_sendStatsToAccount = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_sendStatsToAccount = Properties.Settings.Default.DefaultSendStatsToAccount;
										}
									}
									break;
								case DefaultLocalIndexDrivePersistTag:
									{
										try
										{
											String str = r.ReadString();
											if (str != null && str.Length > 0)
											{
												_defaultLocalIndexDrive = str[0];
											}
											else
											{
												_defaultLocalIndexDrive = NoDefaultDrive;
											}
										}
										catch
										{
											_defaultLocalIndexDrive = NoDefaultDrive;
										}
									}
									break;
								case DefaultSquatterIndexDrivePersistTag:
									{
										try
										{
											String str = r.ReadString();
											if (str != null && str.Length > 0)
											{
												_defaultSquatterIndexDrive = str[0];
											}
											else
											{
												_defaultSquatterIndexDrive = NoDefaultDrive;
											}
										}
										catch
										{
											_defaultSquatterIndexDrive = NoDefaultDrive;
										}
									}
									break;
								case LocalVerifyDaysPersistTag:
									{
										try
										{
											_localVerifyDays = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_localVerifyDays = Properties.Settings.Default.DefaultLocalVerifyDays;
										}
									}
									break;
								case ExportMaxRecordsPersistTag:
									{
										try
										{
											_exportMaxRecords = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_exportMaxRecords = Properties.Settings.Default.DefaultExportMaxRecords;
										}
									}
									break;
								case ConcurrentPeerConnectionsPersistTag:
									{
										try
										{
											_concurrentPeerConnections = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_concurrentPeerConnections = Properties.Settings.Default.DefaultConcurrentPeerConnections;
										}
									}
									break;
								case RemoteDeleteMinRecordsPersistTag:
									{
										try
										{
											_remoteDeleteMinRecords = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_remoteDeleteMinRecords = Properties.Settings.Default.DefaultRemoteDeleteMinRecords;
										}
									}
									break;
								case SendIndexMinRecordsPersistTag:
									{
										try
										{
											_sendIndexMinRecords = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_sendIndexMinRecords = Properties.Settings.Default.DefaultSendIndexMinRecords;
										}
									}
									break;
								case MinFreeDriveSpacePercentPersistTag:
									{
										try
										{
											_minFreeDriveSpacePercent = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_minFreeDriveSpacePercent = Properties.Settings.Default.DefaultMinFreeDriveSpacePercent;
										}
									}
									break;
								case RemoteVerifyDaysPersistTag:
									{
										try
										{
											_remoteVerifyDays = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_remoteVerifyDays = Properties.Settings.Default.DefaultRemoteVerifyDays;
										}
									}
									break;
								case RemoteCheckDeletedMinRecordsPersistTag:
									{
										try
										{
											_remoteCheckDeletedMinRecords = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_remoteCheckDeletedMinRecords = Properties.Settings.Default.DefaultRemoteCheckDeletedMinRecords;
										}
									}
									break;
								case PeerTeardownSecondsPersistTag:
									{
										try
										{
											_peerTeardownSeconds = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_peerTeardownSeconds = Properties.Settings.Default.DefaultPeerTeardownSeconds;
										}
									}
									break;
								case TxBlockSizePersistTag:
									{
										try
										{
											_txBlockSize = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_txBlockSize = Properties.Settings.Default.DefaultTxBlockSize;
										}
									}
									break;
								case ChunksBeforeChunkResponsePersistTag:
									{
										try
										{
											_chunksBeforeChunkResponse = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_chunksBeforeChunkResponse = Properties.Settings.Default.DefaultChunksBeforeChunkResponse;
										}
									}
									break;
								case PingPongWaitTimerPersistTag:
									{
										try
										{
											_pingPongWaitTimer = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_pingPongWaitTimer = Properties.Settings.Default.DefaultPingPongWaitTimer;
										}
									}
									break;
								case EmailPersistTag:
									{
										try
										{
											_email = Convert.FromBase64String(r.ReadString());
										}
										catch
										{
											_email = null;
										}
									}
									break;
								case PasswordPersistTag:
									{
										try
										{
											_password = Convert.FromBase64String(r.ReadString());
										}
										catch
										{
											_password = null;
										}
									}
									break;
								case ProxyUserPeristTag:
									{
										try
										{
											_proxyUser = Convert.FromBase64String(r.ReadString());
										}
										catch
										{
											_proxyUser = null;
										}
									}
									break;
								case ProxyPasswordPersistTag:
									{
										try
										{
											_proxyPassword = Convert.FromBase64String(r.ReadString());
										}
										catch
										{
											_proxyPassword = null;
										}
									}
									break;
								case UseProxyPeristTag:
									{
										try
										{
											_useProxy = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_useProxy = Properties.Settings.Default.DefaultUseProxy;
										}
									}
									break;
								case UseProxyAuthenticationPersistTag:
									{
										try
										{
											_useProxyAuthentication = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_useProxyAuthentication = Properties.Settings.Default.DefaultUseProxyAuthentication;
										}
									}
									break;
								case ProxyHostPersistTag:
									{
										try
										{
											_proxyHost = r.ReadString();
										}
										catch
										{
											_proxyHost = null;
										}
									}
									break;
								case ProxyPortPersistTag:
									{
										try
										{
											_proxyPort = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_proxyPort = Properties.Settings.Default.DefaultProxyPort;
										}
									}
									break;
								case LocalBackupEnabledPersistTag:
									{
										try
										{
											_localBackupEnabled = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_localBackupEnabled = Properties.Settings.Default.DefaultLocalBackupEnabled;
										}
									}
									break;
								case RemoteBackupEnabledPersistTag:
									{
										try
										{
											_remoteBackupEnabled = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_remoteBackupEnabled = Properties.Settings.Default.DefaultRemoteBackupEnabled;
										}
									}
									break;
								case ContinuousFirstBackupPersistTag:
									{
										try
										{
											_continuousFirstBackup = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_continuousFirstBackup = Properties.Settings.Default.DefaultContinuousFirstBackup;
										}
									}
									break;
								case BackupIndexFolderPersistTag:
									{
										try
										{
											_backupIndexFolder = r.ReadString();
										}
										catch
										{
											_backupIndexFolder = Properties.Settings.Default.DefaultBackupIndexFolder;
										}
									}
									break;
								case DefaultLocalIndexSerialPersistTag:
									{
										try
										{
											_defaultLocalIndexSerial = r.ReadString();
										}
										catch
										{
											_defaultLocalIndexSerial = String.Empty;
										}
									}
									break;
								case DefaultSquatterIndexSerialPersistTag:
									{
										try
										{
											_defaultSquatterIndexSerial = r.ReadString();
										}
										catch
										{
											_defaultSquatterIndexSerial = String.Empty;
										}
									}
									break;
								case BackupFrequencyPersistTag:
									{
										try
										{
											_backupFrequency = (BackupFrequency)Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_backupFrequency = BackupFrequency.Daily;
										}
									}
									break;
								case BackupDayPersistTag:
									{
										try
										{
											_backupDay = (DayOfWeek)Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_backupDay = Properties.Settings.Default.DefaultBackupDay;
										}
									}
									break;
								case RemoteTaskProgressDisplayPersistTag:
									{
										try
										{
											_remoteTaskProgressDisplay = (RemoteTaskProgressDisplay)Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_remoteTaskProgressDisplay = RemoteTaskProgressDisplay.Kbits;//kbits is default
										}
									}
									break;
								case BackupTimePersistTag:
									{
										try
										{
											_backupTime = new DateTime(Convert.ToInt64(r.ReadString(), CultureInfo.InvariantCulture));
										}
										catch
										{
											_backupTime = Properties.Settings.Default.DefaultBackupTime;
										}
									}
									break;
								case BackupWaitsForIdlePersistTag:
									{
										try
										{
											_backupWaitsForIdle = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_backupWaitsForIdle = Properties.Settings.Default.DefaultBackupWaitsForIdle;
										}
									}
									break;
								case IdleWaitTimePersistTag:
									{
										try
										{
											_idleWaitTime = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_idleWaitTime = Properties.Settings.Default.DefaultIdleWaitTime;
										}
									}
									break;
								case BalloonOnConsoleClosePersistTag:
									{
										try
										{
											_balloonOnConsoleClose = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_balloonOnConsoleClose = Properties.Settings.Default.DefaultBalloonOnConsoleClose;
										}
									}
									break;
								case DesktopLogTag:
									{
										try
										{
											_desktopLog = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_desktopLog = Properties.Settings.Default.DefaultDesktopLog;
										}
									}
									break;
								case SquatterBackupEnabledPersistTag:
									{
										try
										{
											_squatterBackupEnabled = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_squatterBackupEnabled = Properties.Settings.Default.DefaultSquatterBackupEnabled;
										}
									}
									break;
								case CommsWaitsForIdlePersistTag:
									{
										try
										{
											_commsWaitsForIdle = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_commsWaitsForIdle = Properties.Settings.Default.DefaultCommsWaitsForIdle;
										}
									}
									break;
								case RemoteBackupRetryMinsPersistTag:
									{
										try
										{
											_remoteBackupRetryMins = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_remoteBackupRetryMins = Properties.Settings.Default.DefaultRemoteBackupRetryMins;
										}
									}
									break;
								case PromptOnUpdateCheckPersistTag:
									{
										try
										{
											_promptOnUpdateCheck = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_promptOnUpdateCheck = Properties.Settings.Default.DefaultPromptOnUpdateCheck;
										}
									}
									break;
								case CommsTimeoutPersistTag:
									{
										try
										{
											_commsTimeout = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_commsTimeout = Properties.Settings.Default.DefaultCommsTimeout;
										}
									}
									break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ElvaTor.DiagHelper.LogException(DiagSeverity.Warning, "LoadSettings Failed", ex);
			}

			HandleUpgrade();

			//Validate configuration
			if ((_pingPongWaitTimer * 2) > _commsTimeout)
			{
				ElvaTor.DiagHelper.LogMessage(DiagSeverity.Critical, "PingPongWaitTimer Invalid");
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void HandleUpgrade()
		{
			try
			{
				bool saveNeeded = false;

				if (_upgrade200 == false)
				{
					ElvaTor.DiagHelper.LogMessage(DiagSeverity.Info, "Upgrading settings for 2.00");

					//Enforce minimum Comms Timeout
					if (_commsTimeout < Properties.Settings.Default.DefaultCommsTimeout)
					{
						_commsTimeout = Properties.Settings.Default.DefaultCommsTimeout;
					}

					if (_pingPongWaitTimer < Properties.Settings.Default.DefaultPingPongWaitTimer)
					{
						_pingPongWaitTimer = Properties.Settings.Default.DefaultPingPongWaitTimer;
					}

					if (_remoteCheckDeletedMinRecords < Properties.Settings.Default.DefaultRemoteCheckDeletedMinRecords)
					{
						_remoteCheckDeletedMinRecords = Properties.Settings.Default.DefaultRemoteCheckDeletedMinRecords;
					}

					_upgrade200 = true;
					saveNeeded = true;
				}

				if (saveNeeded == true)
				{
					SaveSettings();
				}
			}
			catch (Exception ex)
			{
				DiagHelper.LogException(DiagSeverity.NonCriticalError, "HandleUpgrade Failed", ex);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void LoadState()
		{
			LoadDefaultState();

			// Load
			try
			{
				if (File.Exists(_statePath))
				{
					XmlReaderSettings xmlSettings = new XmlReaderSettings();
					xmlSettings.CheckCharacters = true;
					xmlSettings.CloseInput = true;
					xmlSettings.ConformanceLevel = ConformanceLevel.Document;
					xmlSettings.IgnoreComments = true;
					xmlSettings.IgnoreProcessingInstructions = true;
					xmlSettings.IgnoreWhitespace = true;

					// Create the XmlReader object.
					using (XmlReader r = XmlReader.Create(_statePath, xmlSettings))
					{
						// Parse the file.
						while (r.Read())
						{
							switch (r.Name)
							{
								case NextSessionIDPersistTag:
									{
										try
										{
											_nextSessionID = Convert.ToUInt16(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_nextSessionID = Properties.Settings.Default.DefaultNextSessionID;
										}
									}
									break;
								case NextUserIdPersistTag:
									{
										try
										{
											_nextUserId = Convert.ToUInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_nextUserId = 0;
										}
									}
									break;
								case ExpectedDpiPersistTag:
									{
										try
										{
											_expectedDpi = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_expectedDpi = 0;//0 means default (96dpi expected)
										}
									}
									break;
								case LastToDoDaysPersistTag:
									{
										try
										{
											_lastToDoDays = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_lastToDoDays = 1;
										}
									}
									break;
								case BackupItemPersistNeededPersistTag:
									{
										try
										{
											_backupItemPersistNeeded = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_backupItemPersistNeeded = Properties.Settings.Default.DefaultBackupItemPersistNeeded;
										}
									}
									break;
								case AnyRemoteBackupCompletedPersistTag:
									{
										try
										{
											_anyRemoteBackupCompleted = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_anyRemoteBackupCompleted = false;
										}
									}
									break;
								case ExportAdviceShownPersistTag:
									{
										try
										{
											_exportAdviceShown = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_exportAdviceShown = Properties.Settings.Default.DefaultExportAdviceShown;
										}
									}
									break;
								case PurgeRequestedPersistTag:
									{
										try
										{
											_purgeRequested = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_purgeRequested = Properties.Settings.Default.DefaultPurgeRequested;
										}
									}
									break;
								case PurgeIsDeletedPersistTag:
									{
										try
										{
											_purgeIsDeleted = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_purgeIsDeleted = Properties.Settings.Default.DefaultPurgeIsDeleted;
										}
									}
									break;
								case ProWelcomePostedPersistTag:
									{
										try
										{
											_proWelcomePosted = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_proWelcomePosted = Properties.Settings.Default.DefaultProWelcomePosted;
										}
									}
									break;
								case LicensePersistTag:
									{
										try
										{
											_license = (ZalmeliaLicense)Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_license = ZalmeliaLicense.Free;
										}
									}
									break;
								case ZalmeliaSecretsPersistTag:
									{
										try
										{
											_zalmeliaSecrets = new ZalmeliaSecrets(Convert.FromBase64String(r.ReadString()));
										}
										catch
										{
											_zalmeliaSecrets = null;
										}
									}
									break;
								case InstanceIDPersistTag:
									{
										try
										{
											_instanceID = new Guid(r.ReadString());
										}
										catch
										{
											_instanceID = Guid.NewGuid();
										}
									}
									break;
								case RestoreRequestedPersistTag:
									{
										try
										{
											_restoreRequested = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_restoreRequested = Properties.Settings.Default.DefaultRestoreRequested;
										}
									}
									break;
								case UseCustomRestorePathPersistTag:
									{
										try
										{
											_useCustomRestorePath = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_useCustomRestorePath = Properties.Settings.Default.DefaultUseCustomRestorePath;
										}
									}
									break;
								
								case UseCustomRestoreDatePersistTag:
									{
										try
										{
											_useCustomRestoreDate = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_useCustomRestoreDate = Properties.Settings.Default.DefaultUseCustomRestoreDate;
										}
									}
									break;
								case CustomRestorePathPersistTag:
									{
										try
										{
											_customRestorePath = r.ReadString();
										}
										catch
										{
											_customRestorePath = Properties.Settings.Default.DefaultCustomRestorePath;
										}
									}
									break;
								case CustomRestoreDatePersistTag:
									{
										try
										{
											_customRestoreDate = new DateTime(Convert.ToInt64(r.ReadString(), CultureInfo.InvariantCulture));
										}
										catch
										{
											_customRestoreDate = Properties.Settings.Default.DefaultCustomRestoreDate;
										}
									}
									break;
								case NextToDoDatePersistTag:
									{
										try
										{
											_nextToDoDate = new DateTime(Convert.ToInt64(r.ReadString(), CultureInfo.InvariantCulture));
										}
										catch
										{
											_nextToDoDate = DateTime.Now.AddDays(1);
										}
									}
									break;
								case BackupRequestedPersistTag:
									{
										try
										{
											_backupRequested = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_backupRequested = Properties.Settings.Default.DefaultBackupRequested;
										}
									}
									break;
								case ConfigurationCompletedPersistTag:
									{
										try
										{
											_configurationCompleted = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_configurationCompleted = Properties.Settings.Default.DefaultConfigrationCompleted;
										}
									}
									break;
								case InstallTimePersistTag:
									{
										try
										{
											_installTime = new DateTime(Convert.ToInt64(r.ReadString(), CultureInfo.InvariantCulture));
										}
										catch
										{
											_installTime = DateTime.Now;
										}
									}
									break;
								case LastAdviceCheckPersistTag:
									{
										try
										{
											_lastAdviceCheck = new DateTime(Convert.ToInt64(r.ReadString(), CultureInfo.InvariantCulture));
										}
										catch
										{
											_lastAdviceCheck = DateTime.MinValue;
										}
									}
									break;
								case LastUpdateCheckPersistTag:
									{
										try
										{
											_lastUpdateCheck = new DateTime(Convert.ToInt64(r.ReadString(), CultureInfo.InvariantCulture));
										}
										catch
										{
											_lastUpdateCheck = DateTime.MinValue;
										}
									}
									break;
								case LastLocalVerifyPersistTag:
									{
										try
										{
											_lastLocalVerify = new DateTime(Convert.ToInt64(r.ReadString(), CultureInfo.InvariantCulture));
										}
										catch
										{
											_lastLocalVerify = DateTime.MinValue;
										}
									}
									break;
								case LastBackupCancelledPersistTag:
									{
										try
										{
											_lastBackupCancelled = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_lastBackupCancelled = Properties.Settings.Default.DefaultLastBackupCancelled;
										}
									}
									break;
								case LastRestoreCancelledPersistTag:
									{
										try
										{
											_lastRestoreCancelled = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_lastRestoreCancelled = Properties.Settings.Default.DefaultLastRestoreCancelled;
										}
									}
									break;

								case LastBackupCompletedPersistTag:
									{
										try
										{
											_lastBackupCompleted = new DateTime(Convert.ToInt64(r.ReadString(), CultureInfo.InvariantCulture));
										}
										catch
										{
											_lastBackupCompleted = DateTime.MinValue;
										}
									}
									break;
								case RemoteBackupSerialsPersistTag:
									{
										try
										{
											String streamSerial = r.ReadString() as String;
											if (streamSerial != null && (!_remoteBackupSerials.Contains(streamSerial)))
											{
												_remoteBackupSerials.Add(streamSerial);
											}
										}
										catch
										{ }
									}
									break;
								case PurgePartnersPeristTag:
									{
										try
										{
											_purgePartners.Add(Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture));
										}
										catch
										{ }
									}
									break;
								case RemoteCheckDeletedSerialsPersistTag:
									{
										try
										{
											String streamSerial = r.ReadString() as String;
											if (streamSerial != null && (!_remoteCheckDeletedSerials.Contains(streamSerial)))
											{
												_remoteCheckDeletedSerials.Add(streamSerial);
											}
										}
										catch
										{ }
									}
									break;
								case RestoreIsRemotePersistTag:
									{
										try
										{
											_restoreIsRemote = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_restoreIsRemote = Properties.Settings.Default.DefaultRestoreIsRemote;
										}
									}
									break;

								case RemoteRestorePartnerIDPersistTag:
									{
										try
										{
											_remoteRestorePartnerID = Convert.ToInt32(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_remoteRestorePartnerID = Properties.Settings.Default.DefaultRemoteRestorePartnerID;
										}
									}
									break;

								case RestoreOverwritesExistingPersistTag:
									{
										try
										{
											_restoreOverwritesExisting = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
										}
										catch
										{
											_restoreOverwritesExisting = Properties.Settings.Default.DefaultRestoreOverwritesExisting;
										}
									}
									break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ElvaTor.DiagHelper.LogException(DiagSeverity.Warning, "LoadState Failed", ex);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void LoadLocations()
		{
			//Load the index locations
			try
			{
				if (File.Exists(_backupIndexManagerLocationsFile))
				{
					List<BackupIndexLocation> locations = new List<BackupIndexLocation>();

					XmlReaderSettings xmlSettings = new XmlReaderSettings();
					xmlSettings.CheckCharacters = true;
					xmlSettings.CloseInput = true;
					xmlSettings.ConformanceLevel = ConformanceLevel.Document;
					xmlSettings.IgnoreComments = true;
					xmlSettings.IgnoreProcessingInstructions = true;
					xmlSettings.IgnoreWhitespace = true;

					// Create the XmlReader object.
					using (XmlReader r = XmlReader.Create(_backupIndexManagerLocationsFile, xmlSettings))
					{
						// Parse the file.
						while (r.Read())
						{
							switch (r.Name)
							{
								case BackupIndexLocationPersistTag:
									{
										if (r.IsStartElement() == true)
										{
											try
											{
												String serial = r.GetAttribute(BackupIndexLocationSerialAttribite);
												String basePath = r.GetAttribute(BackupIndexLocationBasePathAttribute);
												String filesPath = r.GetAttribute(BackupIndexLocationFilesPathAttribute);
												String indexPath = r.GetAttribute(BackupIndexLocationIndexPathAttribute);
												Boolean allowCreate = Convert.ToBoolean(r.GetAttribute(BackupIndexLocationAllowCreateAttribute), CultureInfo.InvariantCulture);
												Int32 backupPartnerId = Convert.ToInt32(r.GetAttribute(BackupIndexLocationBackupPartnerIDAttribute), CultureInfo.InvariantCulture);
												BackupIndexType type = (BackupIndexType)(Convert.ToInt32(r.GetAttribute(BackupIndexLocationTypeAttribute), CultureInfo.InvariantCulture));
												Boolean remoteIsCurrent = Convert.ToBoolean(r.GetAttribute(BackupIndexLocationRemoteIsCurrentAttribute), CultureInfo.InvariantCulture);
												char hintLetter = '\0';
												String strHintLetter = r.GetAttribute(BackupIndexLocationHintLetterAttribute);
												if (strHintLetter != null && strHintLetter.Length > 0)
												{
													hintLetter = strHintLetter[0];
												}
												String volLabel = String.Empty;
												String strVol = r.GetAttribute(BackupIndexLocationVolumeLabelAttribute);
												if (strVol != null)
												{
													volLabel = strVol;
												}

												//Load the InstanceGuid
												Guid instanceGuid = Guid.Empty;
												String strInstanceId = r.GetAttribute(BackupIndexLocationInstanceGuid);
												if (strInstanceId != null)
												{
													instanceGuid = new Guid(strInstanceId);
												}

												//Check if this is a pair-partner or an import filter
												Boolean remoteIsImport = false;
												String strIsRemoteImport = r.GetAttribute(BackupIndexLocationRemoteIsImportAttribute);
												if (strIsRemoteImport != null)
												{
													remoteIsImport = Convert.ToBoolean(strIsRemoteImport, CultureInfo.InvariantCulture);
												}

												//Load the hash
												Int64 zalmeliaSecretsHash = 0;
												String strHash = r.GetAttribute(BackupIndexLocationZalmeliaSecretsHash);
												if (strHash != null)
												{
													zalmeliaSecretsHash = Convert.ToInt64(strHash, CultureInfo.InvariantCulture);
												}

												//if hash was zero or matches current hash, continue processing (active index data set)
												if (zalmeliaSecretsHash == 0 || zalmeliaSecretsHash == ZalmeliaSecretsHash)
												{
													//Handle pre-1.04 upgrade
													if (zalmeliaSecretsHash == 0)
													{
														//Use current value
														zalmeliaSecretsHash = ZalmeliaSecretsHash;
													}

													locations.Add(new BackupIndexLocation(serial, basePath, filesPath, indexPath, allowCreate, backupPartnerId, type, hintLetter, volLabel, remoteIsCurrent, instanceGuid, remoteIsImport, zalmeliaSecretsHash));
												}
											}
											catch
											{ }
										}
									}
									break;
							}
						}
					}

					if (locations.Count > 0)
					{
						if (_backupIndexManager == null)
						{
							//Create the BackupIndexManager
							if (_zalmeliaSecrets != null)
							{
								_backupIndexManager = new BackupIndexManager(_backupIndexFolder, locations, _zalmeliaSecrets, ZalmeliaSecretsHash, _unitTestMode);
							}
						}
						else
						{
							//Set the current hash
							_backupIndexManager.ZalmeliaSecretsHash = ZalmeliaSecretsHash;

							//Set the current CS (so this is picked up inside method)
							_backupIndexManager.ZalmeliaSecrets = _zalmeliaSecrets;
							_backupIndexManager.ClearAndUpdateLocations(locations);
						}
					}
					else if (_backupIndexManager != null)
					{
						//Store the defaults prior to the call
						_backupIndexManager.ZalmeliaSecretsHash = ZalmeliaSecretsHash;//Store secret hash first so we don't build an index targeting the do-not-target hash, only to have the clear wipe it out
						_backupIndexManager.ZalmeliaSecrets = _zalmeliaSecrets;

						//Clear your internal stores, instruct all your components to clear theirs if needed
						_backupIndexManager.ClearAndUpdateLocations(locations);
					}
				}
			}
			catch (Exception ex)
			{
				ElvaTor.DiagHelper.LogException(DiagSeverity.Warning, "LoadLocations Failed", ex);
			}

			//Critically - Create the index manager if load failed...
			if (_backupIndexManager == null && _zalmeliaSecrets != null)
			{
				_backupIndexManager = new BackupIndexManager(_backupIndexFolder, null, _zalmeliaSecrets, ZalmeliaSecretsHash, _unitTestMode);
			}
		}
		#endregion Save/Reload Helpers

		#region Ctor
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "unitTestsRunningMutex")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private UserSettings(string basePath)
		{
			ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Info, String.Format(CultureInfo.InvariantCulture, "UserSettings Created ({0})", basePath == null ? "Default Location" : basePath));

			if (basePath == null)
			{
				_unitTestMode = false;
				//Default to "UserSettings" to identify blank owner (needed in non-test code only)
				_settingsOwner = "UserSettings";

				//Handle per-user paths
				_basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Properties.Settings.Default.BaseSettingsPath);
			}
			else
			{
				_unitTestMode = true;

				_basePath = basePath;
			}

			//Store when we were created
			_settingsCreated = DateTime.Now;

			//Handle Settings
			_settingsPath = Path.Combine(_basePath, Properties.Settings.Default.UserSettingsPath);
			CreatePathIfNeeded(_settingsPath, true);

			//Handle State
			_statePath = Path.Combine(_basePath, Properties.Settings.Default.StateSettingsPath);

			//Handle Other Files
			_allFilesInIndexGroupPath = Path.Combine(_basePath, Properties.Settings.Default.AllFilesInGroupPath);

			//Handle the BackupIndexLocations file
			_backupIndexManagerLocationsFile = Path.Combine(_basePath, Properties.Settings.Default.BackupIndexLocationsFile);

			//Handle the BackupItemManager save
			_backupItemManagerSavePath = Path.Combine(_basePath, Properties.Settings.Default.BackupItemManagerSaveFile);

			//Handle LCFManager Paths
			_tempLCFManagerBasePath = Path.Combine(_basePath, Properties.Settings.Default.TempLCFManagerPath);
			CreatePathIfNeeded(_tempLCFManagerBasePath, false);

			_remotePurgeLCFManagerBasePath = Path.Combine(_basePath, Properties.Settings.Default.RemotePurgeLCFManagerPath);
			CreatePathIfNeeded(_remotePurgeLCFManagerBasePath, false);

			_backupLCFManagerBasePath = Path.Combine(_basePath, Properties.Settings.Default.BackupLCFManagerPath);
			CreatePathIfNeeded(_backupLCFManagerBasePath, false);
			_backupLCFManager = new LCFManager(_backupLCFManagerBasePath);

			_restoreLCFManagerBasePath = Path.Combine(_basePath, Properties.Settings.Default.RestoreLCFManagerPath);
			CreatePathIfNeeded(_restoreLCFManagerBasePath, false);
			_restoreLCFManager = new LCFManager(_restoreLCFManagerBasePath);

			_deletedLCFManagerBasePath = Path.Combine(_basePath, Properties.Settings.Default.DeletedLCFManagerPath);
			CreatePathIfNeeded(_deletedLCFManagerBasePath, false);
			_deletedLCFManager = new LCFManager(_deletedLCFManagerBasePath);

			_shadowLCFManagerBasePath = Path.Combine(_basePath, Properties.Settings.Default.ShadowLCFManagerPath);
			CreatePathIfNeeded(_shadowLCFManagerBasePath, false);
			_shadowLCFManager = new LCFManager(_shadowLCFManagerBasePath);

			_redirectorManagerBasePath = Path.Combine(_basePath, Properties.Settings.Default.RedirectorManagerPath);
			CreatePathIfNeeded(_redirectorManagerBasePath, false);
			_redirectorManager = new RedirectorManager(_redirectorManagerBasePath);

			//Handle UserMessageManager Save
			_userMessageManager = new UserMessageManager(Path.Combine(_basePath, Properties.Settings.Default.UserMessageManagerSaveFile));

			//Handle LogManager Save
			_backupLogManager = new LogManager(Path.Combine(_basePath, Properties.Settings.Default.BackupLogBase));
			_restoreLogManager = new LogManager(Path.Combine(_basePath, Properties.Settings.Default.RestoreLogBase));
			_verifyLogManager = new LogManager(Path.Combine(_basePath, Properties.Settings.Default.VerifyLogBase));
			_purgeLogManager = new LogManager(Path.Combine(_basePath, Properties.Settings.Default.PurgeLogBase));

			//Handle BackupPartnerManager Save
			_backupPartnerManagerSavePath = Path.Combine(_basePath, Properties.Settings.Default.BackupPartnerManagerPersistFile);
			_backupPartnerManager = new BackupPartnerManager(_backupPartnerManagerSavePath);

			//Handle Remote Task Manager Save
			_remoteTaskManager = new RemoteTaskManager(Path.Combine(_basePath, Properties.Settings.Default.RemoteTaskManagerPath));

			//Handle BackupStats
			_backupStats = new BackupStats(Path.Combine(_basePath, Properties.Settings.Default.BackupStatsSaveFile));

			//Handle Remote Backup List
			_remoteBackupSerials = new StringCollection();

			//Handle Remote Check Deleted Backup List
			_remoteCheckDeletedSerials = new StringCollection();

			//Handle Purge dependencies
			_purgePartners = new List<Int32>();

			//Load the placement dictionary
			LoadPlacementDictionary();
			if (_placementDictionary == null)
				_placementDictionary = new Dictionary<string, byte[]>();

			//Handle Settings and State
			Reload(PersistItems.Everything);

			//Load any overrides (if present)
			LoadOverride();

			//Init Fonts
			InitFonts();

			//Store app version info
			FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			_zalmeliaMajorVersion = fileVersion.FileMajorPart;
			_zalmeliaMinorVersion = fileVersion.FileMinorPart;

			//Open trace if requested
			if (_desktopLog == true)
			{
				StartTrace();
			}
		}
		#endregion Ctor

		#region Dtor
		~UserSettings()
		{
			Dispose(false);
		}
		#endregion Dtor

		#region Web Services Handling
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public void UpdateRemoteBackupList()
		{
			//Only hand out serials when the Skype API is attached
			if (IsSkypeAPIAttached() == false)
				return;

			_rwLock.AcquireWriterLock(LockTimeoutMS);

			try
			{
				if (_remoteBackupSerials.Count > 0
					|| _remoteCheckDeletedSerials.Count > 0)
				{
					bool settingsSave = false;
					List<BackupPartner> partners = null;

					foreach (String str in _remoteBackupSerials)
					{
						if (partners == null)
						{
							partners = _backupPartnerManager.GetActivePartners(LocalCommsType.Skype, Skype.CurrentUser.Handle);
						}

						foreach (BackupPartner partner in partners)
						{
							//Only send manual backup request to partners that they are allowed to backup to
							if (partner.BackupTo == true)
							{
								_remoteTaskManager.AddRemoteBackupSerial(partner.Id, str);
							}
						}

						settingsSave = true;
					}

					foreach (String str in _remoteCheckDeletedSerials)
					{
						if (partners == null)
						{
							partners = _backupPartnerManager.GetActivePartners(LocalCommsType.Skype, Skype.CurrentUser.Handle);
						}

						foreach (BackupPartner partner in partners)
						{
							//Only send check deleted request to partners that they are allowed to backup to
							if (partner.BackupTo == true)
							{
								_remoteTaskManager.AddRemoteCheckDeletedSerial(partner.Id, str);
							}
						}

						settingsSave = true;
					}

					if (settingsSave == true)
					{
						//Clear the settings collection
						_remoteBackupSerials.Clear();
						_remoteCheckDeletedSerials.Clear();

						//Save them to disk
						Save(PersistItems.State | PersistItems.RemoteTaskManager);
					}
				}
			}
			catch (Exception ex)
			{
				ElvaTor.DiagHelper.LogException(DiagSeverity.NonCriticalError, "UpdateRemoteBackupList Failed", ex);
			}
			finally
			{
				_rwLock.ReleaseWriterLock();
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public void SetWebServicesProxy()
		{
			_rwLock.AcquireWriterLock(LockTimeoutMS);

			try
			{
				WebProxy webProxy = null;
				if (_useProxy == true)
				{
					webProxy = new WebProxy(_proxyHost, (int)_proxyPort);

					if (_useProxyAuthentication == true)
					{
						webProxy.Credentials = new NetworkCredential(ProxyUser, ProxyPassword);
						webProxy.UseDefaultCredentials = false;
					}
					else
					{
						webProxy.UseDefaultCredentials = true;
					}
				}

				((System.Web.Services.Protocols.HttpWebClientProtocol)(_zalmeliaWebServices)).Proxy = webProxy;
			}
			catch (Exception ex)
			{
				ElvaTor.DiagHelper.LogException(DiagSeverity.Warning, "SetWebServicesProxy Failed", ex);
			}
			finally
			{
				_rwLock.ReleaseWriterLock();
			}
		}
		#endregion Web Services Handling

		#region Save/Load Routines
		public void Reload()
		{
			Reload(PersistItems.Everything);
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void Reload(PersistItems reloadItems)
		{
			_rwLock.AcquireWriterLock(LockTimeoutMS);

			try
			{
				ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Info, String.Format(CultureInfo.InvariantCulture, "UserSettings loading ({0})", reloadItems));

				//TempLCFManager
				if (((reloadItems & PersistItems.TempLCFManager) == PersistItems.TempLCFManager) && _tempLCFManager != null)
				{
					_tempLCFManager.Load();
				}

				//RemotePurgeLCFManager
				if (((reloadItems & PersistItems.RemotePurgeLCFManager) == PersistItems.RemotePurgeLCFManager) && _remotePurgeLCFManager != null)
				{
					_remotePurgeLCFManager.Load();
				}

				//RemoteTaskManager
				if ((reloadItems & PersistItems.RemoteTaskManager) == PersistItems.RemoteTaskManager)
				{
					_remoteTaskManager.Load();
				}

				//LCFManagers
				if ((reloadItems & PersistItems.BackupLCFManager) == PersistItems.BackupLCFManager)
				{
					_backupLCFManager.Load();
				}

				if ((reloadItems & PersistItems.RestoreLCFManager) == PersistItems.RestoreLCFManager)
				{
					_restoreLCFManager.Load();
				}

				if ((reloadItems & PersistItems.DeletedLCFManager) == PersistItems.DeletedLCFManager)
				{
					_deletedLCFManager.Load();
				}

				if ((reloadItems & PersistItems.ShadowLCFManager) == PersistItems.ShadowLCFManager)
				{
					_shadowLCFManager.Load();
				}

				//Redirector Manager
				if ((reloadItems & PersistItems.RedirectorManager) == PersistItems.RedirectorManager)
				{
					_redirectorManager.Load();
				}

				//BackupItemManager
				if (((reloadItems & PersistItems.BackupItemManager) == PersistItems.BackupItemManager) && _backupItemManager != null)
				{
					_backupItemManager.Load();
				}

				//BackupPartner
				if ((reloadItems & PersistItems.BackupPartnerManager) == PersistItems.BackupPartnerManager)
				{
					_backupPartnerManager.Load();
				}

				//Settings
				if ((reloadItems & PersistItems.Settings) == PersistItems.Settings)
				{
					LoadSettings();
				}

				//State
				if ((reloadItems & PersistItems.State) == PersistItems.State)
				{
					LoadState();
				}

				//BackupStats
				if ((reloadItems & PersistItems.BackupStats) == PersistItems.BackupStats)
				{
					_backupStats.Load();
				}

				//UserMessageManager (needs to be loaded after state is loaded)
				if ((reloadItems & PersistItems.UserMessageManager) == PersistItems.UserMessageManager)
				{
					_userMessageManager.ZalmeliaSecretsHash = ZalmeliaSecretsHash;
					_userMessageManager.Load();
				}

				//BackupIndexLocations - Must be last (restore operation requires previously loaded items)
				if ((reloadItems & PersistItems.BackupIndexManager) == PersistItems.BackupIndexManager)
				{
					LoadLocations();
				}
			}
			finally
			{
				_rwLock.ReleaseWriterLock();
			}
		}

		public void Save()
		{
			Save(PersistItems.Everything);
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public void Save(PersistItems saveItems)
		{
			_rwLock.AcquireWriterLock(LockTimeoutMS);

			try
			{
				ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Info, String.Format(CultureInfo.InvariantCulture, "UserSettings Saving ({0})", saveItems));

				if (((saveItems & PersistItems.TempLCFManager) == PersistItems.TempLCFManager) && _tempLCFManager != null)
				{
					_tempLCFManager.Save();
				}

				if (((saveItems & PersistItems.RemotePurgeLCFManager) == PersistItems.RemotePurgeLCFManager) && _remotePurgeLCFManager != null)
				{
					_remotePurgeLCFManager.Save();
				}

				if ((saveItems & PersistItems.RemoteTaskManager) == PersistItems.RemoteTaskManager)
				{
					_remoteTaskManager.Save();
				}

				//LCFManagers
				if ((saveItems & PersistItems.BackupLCFManager) == PersistItems.BackupLCFManager)
				{
					_backupLCFManager.Save();
				}

				if ((saveItems & PersistItems.RestoreLCFManager) == PersistItems.RestoreLCFManager)
				{
					_restoreLCFManager.Save();
				}

				if ((saveItems & PersistItems.DeletedLCFManager) == PersistItems.DeletedLCFManager)
				{
					_deletedLCFManager.Save();
				}

				if ((saveItems & PersistItems.ShadowLCFManager) == PersistItems.ShadowLCFManager)
				{
					_shadowLCFManager.Save();
				}

				//Redirector Manager
				if ((saveItems & PersistItems.RedirectorManager) == PersistItems.RedirectorManager)
				{
					_redirectorManager.Save();
				}

				//UserMessageManager
				if ((saveItems & PersistItems.UserMessageManager) == PersistItems.UserMessageManager)
				{
					_userMessageManager.Save();
				}

				//BackupItemManager
				if (((saveItems & PersistItems.BackupItemManager) == PersistItems.BackupItemManager) && _backupItemManager != null)
				{
					_backupItemManager.Save();
				}

				//BackupPartner
				if ((saveItems & PersistItems.BackupPartnerManager) == PersistItems.BackupPartnerManager)
				{
					_backupPartnerManager.Save();
				}

				//BackupIndexLocations
				if ((saveItems & PersistItems.BackupIndexManager) == PersistItems.BackupIndexManager)
				{
					SaveLocations();
				}

				//Settings
				if ((saveItems & PersistItems.Settings) == PersistItems.Settings)
				{
					SaveSettings();
				}

				//State
				if ((saveItems & PersistItems.State) == PersistItems.State)
				{
					SaveState();
				}

				//BackupStats
				if ((saveItems & PersistItems.BackupStats) == PersistItems.BackupStats)
				{
					_backupStats.Save();
				}
			}
			finally
			{
				_rwLock.ReleaseWriterLock();
			}

			//Notify listeners of event
			if (UserSettingsSaved != null)
			{
				UserSettingsSaved(this, new UserSettingsSavedEventArgs(saveItems));
			}
		}
		#endregion Save/Load Routines

		#region Upgrade Handling
		[SuppressMessage("Wintellect.DesignRules", "Wintellect2005:ExceptionDocumentationMissingRule")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public bool IsPro
		{
			get
			{
				switch (License)
				{
					case ZalmeliaLicense.Free:
						{
							return false;
						}
					case ZalmeliaLicense.Pro:
					case ZalmeliaLicense.NotForRetailPro:
						{
							return true;
						}
					default:
						{
							return false;
						}
				}
			}
		}
		#endregion Upgrade Handling

		#region Helpers
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")]
		public bool IsSkypeAPIAttached()
		{
			bool retVal = false;

			try
			{
				retVal = (Skype.AttachmentStatus == TAttachmentStatus.apiAttachSuccess);
			}
			catch (Exception ex)
			{
				retVal = false;
				ElvaTor.DiagHelper.LogException(DiagSeverity.NonCriticalError, "IsSkypeAPIAttached Failed", ex);
			}

			return retVal;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity,System.String,System.Exception)")]
		[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "0#")]
		[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void GetSkypeVersions(out string clientVersion, out string apiWrapperVersion)
		{
			clientVersion = "Not Attched";
			apiWrapperVersion = "Not Attached";

			if (IsSkypeAPIAttached() == true)
			{
				try
				{
					clientVersion = Skype.Version;
				}
				catch (Exception ex)
				{
					clientVersion = "Failed to read";
					ElvaTor.DiagHelper.LogException(DiagSeverity.NonCriticalError, "Failed to read Skype client version", ex);
				}

				try
				{
					apiWrapperVersion = Skype.ApiWrapperVersion;
				}
				catch (Exception ex)
				{
					apiWrapperVersion = "Failed to read";
					ElvaTor.DiagHelper.LogException(DiagSeverity.NonCriticalError, "Failed to read Skype API wrapper version", ex);
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public bool IsDortaVikAlive()
		{
			bool retVal = false;

			try
			{
				if (CsConn.DortaVikCtrl == null)
				{
					retVal = false;
					ElvaTor.DiagHelper.LogMessage(DiagSeverity.NonCriticalError, "IsDortaVikAlive failed - DortaVikCtrl is null");
				}
				else
				{
					//Will throw exception on call if not running
					CsConn.DortaVikCtrl.IsLocalBkupTaskRunning();
					//If the above line doesn't throw, then we are alive
					retVal = true;
				}
			}
			catch (Exception ex)
			{
				ElvaTor.DiagHelper.LogException(DiagSeverity.NonCriticalError, "IsDortaVikAlive failed", ex);
				retVal = false;
			}

			return retVal;
		}

		public static bool IsDriveBackupTarget(string drive)
		{
			bool retVal = false;

			List<ZalmeliaDriveInfo> drives = Win32Helper.GetDrives(GetDrivesOfType.BackupTarget);

			foreach (ZalmeliaDriveInfo di in drives)
			{
				if (drive.IndexOf(di.DriveInfo.RootDirectory.FullName, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					retVal = true;
					break;
				}
			}

			return retVal;
		}

		public bool IsBackupNeeded()
		{
			bool backupNeeded;

			//A backup is needed when it was requested, when the first backup runs continuously and never completed,
			//when the scheduled time has passed, or when a full period has passed since the last completed backup
			if (BackupRequested == true)
			{
				backupNeeded = true;
			}
			else if ((LastBackupCompleted == DateTime.MinValue) && (ContinuousFirstBackup == true))
			{
				backupNeeded = true;
			}
			else
			{
				DateTime nextScheduledBackupTime = GetNextScheduledBackup();

				if (DateTime.Now >= nextScheduledBackupTime)
				{
					backupNeeded = true;
				}
				else
				{
					DateTime periodBackupTrigger;

					if (BackupFrequency == BackupFrequency.Daily)
					{
						periodBackupTrigger = LastBackupCompleted.AddDays(1);
					}
					else
					{
						periodBackupTrigger = LastBackupCompleted.AddDays(7);
					}

					if (DateTime.Now >= periodBackupTrigger)
					{
						backupNeeded = true;
					}
					else
					{
						backupNeeded = false;
					}
				}
			}

			return backupNeeded;
		}

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public DateTime GetNextScheduledBackup()
		{
			DateTime nextBackup = DateTime.MinValue;

			_rwLock.AcquireReaderLock(LockTimeoutMS);

			try
			{
				//Strip Seconds and MS from Date/Time
				DateTime timeNow = DateTime.Now;
				DateTime timeAtSelected = new DateTime(timeNow.Year, DateTime.Now.Month, DateTime.Now.Day, _backupTime.Hour, _backupTime.Minute, 0);

				if (_backupFrequency == BackupFrequency.Daily)
				{
					//If we have backup up today, we need to move the time forward to tomorrow
					if (_lastBackupCompleted != DateTime.MinValue)
					{
						if (_lastBackupCompleted >= timeAtSelected)
						{
							//We've already backed up today - but we need to check if there's
							//backup roll-over due to @ backup time being in the past

							if (DateTime.Now > timeAtSelected)
							{
								//Backup @ time was in the past, so schedule for tomorrow
								timeAtSelected = timeAtSelected.AddDays(1);
							}
						}
					}

					nextBackup = timeAtSelected;
				}
				else //if (BackupFrequency == BackupFrequency.Weekly)
				{
					//Find the backup day
					while (timeAtSelected.DayOfWeek != _backupDay)
					{
						timeAtSelected = timeAtSelected.AddDays(1);
					}

					if (timeAtSelected.DayOfWeek == _backupDay)
					{
						//If we have already backup up today, then wait until same day
						//next week to start
						if (_lastBackupCompleted != DateTime.MinValue)
						{
							if (_lastBackupCompleted >= timeAtSelected)
							{
								//We've already backed up today - but we need to check if there's
								//backup roll-over due to @ backup time being in the past

								if (DateTime.Now > timeAtSelected)
								{
									//Backup @ time was in the past, so schedule for same day next week
									timeAtSelected = timeAtSelected.AddDays(7);
								}
							}
						}
					}

					nextBackup = timeAtSelected;
				}
			}
			finally
			{
				_rwLock.ReleaseReaderLock();
			}

			return nextBackup;
		}

		public void ResetRestoreDefaults()
		{
			_rwLock.AcquireWriterLock(LockTimeoutMS);

			_restoreRequested = Properties.Settings.Default.DefaultRestoreRequested;
			_useCustomRestorePath = Properties.Settings.Default.DefaultUseCustomRestorePath;
			_useCustomRestoreDate = Properties.Settings.Default.DefaultUseCustomRestoreDate;
			_customRestorePath = Properties.Settings.Default.DefaultCustomRestorePath;
			_customRestoreDate = Properties.Settings.Default.DefaultCustomRestoreDate;
			_restoreOverwritesExisting = Properties.Settings.Default.DefaultRestoreOverwritesExisting;

			_lastRestoreCancelled = Properties.Settings.Default.DefaultLastRestoreCancelled;

			_restoreIsRemote = Properties.Settings.Default.DefaultRestoreIsRemote;
			_remoteRestorePartnerID = Properties.Settings.Default.DefaultRemoteRestorePartnerID;

			_rwLock.ReleaseWriterLock();
		}

		public bool IsConfigurationAssistantNeeded()
		{
			bool retVal = false;

			_rwLock.AcquireReaderLock(LockTimeoutMS);

			try
			{
				//We need to present the configuration assistant when
				//1) this is our first time to run (never have run or cancelled), or
				//2) never complete configuration and ready to run again
				retVal = (!_configurationCompleted);
			}
			finally
			{
				_rwLock.ReleaseReaderLock();
			}

			return retVal;
		}

		//Used by unit tests to test multiple loads
		public void UnloadBackupItemManager()
		{
			_rwLock.AcquireWriterLock(LockTimeoutMS);

			_backupItemManager = null;

			_rwLock.ReleaseWriterLock();
		}
		#endregion Helpers

		#region Defaults Handling
		private static void CreatePathIfNeeded(string path, bool isFilePath)
		{
			string folderPath = path;
			if (isFilePath == true)
			{
				folderPath = Path.GetDirectoryName(path);
			}

			if (Directory.Exists(folderPath) == false)
			{
				Directory.CreateDirectory(folderPath);
			}
		}

		private void LoadDefaultSettings()
		{
			ResetSettingsToDefault();

			//Store the System drive as the default
			DriveInfo systemDrive = new DriveInfo(Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar);

			//Computer defined defaults
			_backupIndexFolder = Path.Combine(systemDrive.RootDirectory.FullName, Properties.Settings.Default.DefaultBackupIndexFolder);

			_email = null;

			_password = null;
		}

		public bool AreSettingsAllDefault()
		{
			if (_backupFrequency != BackupFrequency.Daily)
			{
				return false;
			}

			if (_localBackupEnabled != Properties.Settings.Default.DefaultLocalBackupEnabled)
			{
				return false;
			}

			if (_remoteBackupEnabled != Properties.Settings.Default.DefaultRemoteBackupEnabled)
			{
				return false;
			}

			if (_continuousFirstBackup != Properties.Settings.Default.DefaultContinuousFirstBackup)
			{
				return false;
			}


			if (_backupDay != Properties.Settings.Default.DefaultBackupDay)
			{
				return false;
			}

			if (_backupTime != Properties.Settings.Default.DefaultBackupTime)
			{
				return false;
			}

			if (_backupWaitsForIdle != Properties.Settings.Default.DefaultBackupWaitsForIdle)
			{
				return false;
			}

			if (_idleWaitTime != Properties.Settings.Default.DefaultIdleWaitTime)
			{
				return false;
			}

			if (_balloonOnConsoleClose != Properties.Settings.Default.DefaultBalloonOnConsoleClose)
			{
				return false;
			}

			if (_desktopLog != Properties.Settings.Default.DefaultDesktopLog)
			{
				return false;
			}

			if (_squatterBackupEnabled != Properties.Settings.Default.DefaultSquatterBackupEnabled)
			{
				return false;
			}

			if (_commsWaitsForIdle != Properties.Settings.Default.DefaultCommsWaitsForIdle)
			{
				return false;
			}


			if (_remoteBackupRetryMins != Properties.Settings.Default.DefaultRemoteBackupRetryMins)
			{
				return false;
			}

			if (_promptOnUpdateCheck != Properties.Settings.Default.DefaultPromptOnUpdateCheck)
			{
				return false;
			}

			if (_commsTimeout != Properties.Settings.Default.DefaultCommsTimeout)
			{
				return false;
			}

			if (_txBlockSize != Properties.Settings.Default.DefaultTxBlockSize)
			{
				return false;
			}

			if (_chunksBeforeChunkResponse != Properties.Settings.Default.DefaultChunksBeforeChunkResponse)
			{
				return false;
			}

			if (_pingPongWaitTimer != Properties.Settings.Default.DefaultPingPongWaitTimer)
			{
				return false;
			}

			if (_remoteCheckDeletedMinRecords != Properties.Settings.Default.DefaultRemoteCheckDeletedMinRecords)
			{
				return false;
			}

			if (_peerTeardownSeconds != Properties.Settings.Default.DefaultPeerTeardownSeconds)
			{
				return false;
			}

			if (_localVerifyDays != Properties.Settings.Default.DefaultLocalVerifyDays)
			{
				return false;
			}

			if (_remoteVerifyDays != Properties.Settings.Default.DefaultRemoteVerifyDays)
			{
				return false;
			}

			if (_minFreeDriveSpacePercent != Properties.Settings.Default.DefaultMinFreeDriveSpacePercent)
			{
				return false;
			}

			if (_preventSleep != Properties.Settings.Default.DefaultPreventSleep)
			{
				return false;
			}

			if (_localVerifyRequested != Properties.Settings.Default.DefaultLocalVerifyRequested)
			{
				return false;
			}

			//The default is always kbits
			if (_remoteTaskProgressDisplay != RemoteTaskProgressDisplay.Kbits)
			{
				return false;
			}

			if (_saveLogin != Properties.Settings.Default.DefaultSaveLogin)
			{
				return false;
			}

			if (_useProxy != Properties.Settings.Default.DefaultUseProxy)
			{
				return false;
			}

			if (_useProxyAuthentication != Properties.Settings.Default.DefaultUseProxyAuthentication)
			{
				return false;
			}

			if (_proxyHost != null)
			{
				return false;
			}

			if (_proxyPort != Properties.Settings.Default.DefaultProxyPort)
			{
				return false;
			}

			if (_proxyUser != null)
			{
				return false;
			}

			if (_proxyPassword != null)
			{
				return false;
			}

			if (_remoteDeleteMinRecords != Properties.Settings.Default.DefaultRemoteDeleteMinRecords)
			{
				return false;
			}

			if (_sendIndexMinRecords != Properties.Settings.Default.DefaultSendIndexMinRecords)
			{
				return false;
			}

			if (_concurrentPeerConnections != Properties.Settings.Default.DefaultConcurrentPeerConnections)
			{
				return false;
			}

			if (_exportMaxRecords != Properties.Settings.Default.DefaultExportMaxRecords)
			{
				return false;
			}

			if (_sendStatsToAccount != Properties.Settings.Default.DefaultSendStatsToAccount)
			{
				return false;
			}

			if (_upgrade200Index != Properties.Settings.Default.DefaultUpgrade200Index)
			{
				return false;
			}

			if (_startAtBoot != Properties.Settings.Default.DefaultStartAtBoot)
			{
				return false;
			}

			if (_defaultLocalIndexDrive != NoDefaultDrive)
			{
				return false;
			}

			if (_defaultSquatterIndexDrive != NoDefaultDrive)
			{
				return false;
			}

			if ((_defaultLocalIndexSerial != null) && (_defaultLocalIndexSerial != String.Empty))
			{
				return false;
			}

			if ((_defaultSquatterIndexSerial != null) && (_defaultSquatterIndexSerial != String.Empty))
			{
				return false;
			}

			if (_connectIfOffline != Properties.Settings.Default.DefaultConnectIfOffline)
			{
				return false;
			}

			return true;
		}

		public void ResetSettingsToDefault()
		{
			//Settings
			_backupFrequency = BackupFrequency.Daily;
			_localBackupEnabled = Properties.Settings.Default.DefaultLocalBackupEnabled;
			_remoteBackupEnabled = Properties.Settings.Default.DefaultRemoteBackupEnabled;
			_continuousFirstBackup = Properties.Settings.Default.DefaultContinuousFirstBackup;

			_backupDay = Properties.Settings.Default.DefaultBackupDay;
			_backupTime = Properties.Settings.Default.DefaultBackupTime;

			_backupWaitsForIdle = Properties.Settings.Default.DefaultBackupWaitsForIdle;
			_idleWaitTime = Properties.Settings.Default.DefaultIdleWaitTime;
			_balloonOnConsoleClose = Properties.Settings.Default.DefaultBalloonOnConsoleClose;
			_desktopLog = Properties.Settings.Default.DefaultDesktopLog;
			_squatterBackupEnabled = Properties.Settings.Default.DefaultSquatterBackupEnabled;
			_commsWaitsForIdle = Properties.Settings.Default.DefaultCommsWaitsForIdle;
			_remoteBackupRetryMins = Properties.Settings.Default.DefaultRemoteBackupRetryMins;
			_promptOnUpdateCheck = Properties.Settings.Default.DefaultPromptOnUpdateCheck;
			_commsTimeout = Properties.Settings.Default.DefaultCommsTimeout;

			_txBlockSize = Properties.Settings.Default.DefaultTxBlockSize;
			_chunksBeforeChunkResponse = Properties.Settings.Default.DefaultChunksBeforeChunkResponse;
			_pingPongWaitTimer = Properties.Settings.Default.DefaultPingPongWaitTimer;
			_remoteCheckDeletedMinRecords = Properties.Settings.Default.DefaultRemoteCheckDeletedMinRecords;
			_peerTeardownSeconds = Properties.Settings.Default.DefaultPeerTeardownSeconds;
			_localVerifyDays = Properties.Settings.Default.DefaultLocalVerifyDays;
			_remoteVerifyDays = Properties.Settings.Default.DefaultRemoteVerifyDays;
			_minFreeDriveSpacePercent = Properties.Settings.Default.DefaultMinFreeDriveSpacePercent;
			_preventSleep = Properties.Settings.Default.DefaultPreventSleep;
			_localVerifyRequested = Properties.Settings.Default.DefaultLocalVerifyRequested;
			_remoteTaskProgressDisplay = RemoteTaskProgressDisplay.Kbits;
			_saveLogin = Properties.Settings.Default.DefaultSaveLogin;

			_useProxy = Properties.Settings.Default.DefaultUseProxy;
			_useProxyAuthentication = Properties.Settings.Default.DefaultUseProxyAuthentication;
			_proxyHost = null;
			_proxyPort = Properties.Settings.Default.DefaultProxyPort;
			_proxyUser = null;
			_proxyPassword = null;

			_remoteDeleteMinRecords = Properties.Settings.Default.DefaultRemoteDeleteMinRecords;
			_sendIndexMinRecords = Properties.Settings.Default.DefaultSendIndexMinRecords;

			_concurrentPeerConnections = Properties.Settings.Default.DefaultConcurrentPeerConnections;

			_exportMaxRecords = Properties.Settings.Default.DefaultExportMaxRecords;
			_sendStatsToAccount = Properties.Settings.Default.DefaultSendStatsToAccount;

			_upgrade200Index = Properties.Settings.Default.DefaultUpgrade200Index;

			_startAtBoot = Properties.Settings.Default.DefaultStartAtBoot;

			_defaultLocalIndexDrive = NoDefaultDrive;
			_defaultSquatterIndexDrive = NoDefaultDrive;
			_defaultLocalIndexSerial = String.Empty;
			_defaultSquatterIndexSerial = String.Empty;

			_connectIfOffline = Properties.Settings.Default.DefaultConnectIfOffline;
		}

		private void LoadDefaultState()
		{
			_zalmeliaSecrets = null;

			ResetRestoreDefaults();

			_nextToDoDate = DateTime.Now.AddDays(1);
			_lastToDoDays = 1;
			_anyRemoteBackupCompleted = false;
			_lastBackupCompleted = DateTime.MinValue;
			_installTime = DateTime.Now;
			_lastAdviceCheck = DateTime.MinValue;
			_lastUpdateCheck = DateTime.Now;
			_lastLocalVerify = DateTime.Now;

			_remoteBackupSerials.Clear();
			_remoteCheckDeletedSerials.Clear();

			_purgePartners.Clear();

			_instanceID = Guid.Empty;

			_license = ZalmeliaLicense.Free;

			//(0 indicates that we should use 96 as default)
			_expectedDpi = 0;

			_backupItemPersistNeeded = Properties.Settings.Default.DefaultBackupItemPersistNeeded;
			_backupRequested = Properties.Settings.Default.DefaultBackupRequested;
			_configurationCompleted = Properties.Settings.Default.DefaultConfigrationCompleted;
			_lastBackupCancelled = Properties.Settings.Default.DefaultLastBackupCancelled;
			_nextSessionID = Properties.Settings.Default.DefaultNextSessionID;
			_proWelcomePosted = Properties.Settings.Default.DefaultProWelcomePosted;

			_purgeRequested = Properties.Settings.Default.DefaultPurgeRequested;
			_purgeIsDeleted = Properties.Settings.Default.DefaultPurgeIsDeleted;

			_exportAdviceShown = Properties.Settings.Default.DefaultExportAdviceShown;
		}
		#endregion Defaults Handling

		#region Override.xml Handling
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private void LoadOverride()
		{
			_webServiceHost = Properties.Settings.Default.DefaultWebServiceHost;
			_usingOverrideXml = false;

			try
			{
				// let's see if there is an override file first - only look in the desktop
				String filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Properties.Settings.Default.DesktopOverrideFile);

				if (File.Exists(filePath))
				{
					_usingOverrideXml = true;

					XmlReaderSettings xmlSettings = new XmlReaderSettings();
					xmlSettings.CheckCharacters = true;
					xmlSettings.CloseInput = true;
					xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
					xmlSettings.IgnoreComments = true;
					xmlSettings.IgnoreProcessingInstructions = true;
					xmlSettings.IgnoreWhitespace = true;

					// Create the XmlReader object.
					using (XmlReader r = XmlReader.Create(filePath, xmlSettings))
					{
						// Parse the file.
						while (r.Read())
						{
							switch (r.Name)
							{
								case WebServiceHostTag:
									{
										_webServiceHost = r.ReadString();

										ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Info, "Found override.xml on Desktop - setting WebServiceHost to: " + _webServiceHost);
									}
									break;
								case DesktopLogTag:
									{
										_desktopLog = Convert.ToBoolean(r.ReadString(), CultureInfo.InvariantCulture);
									}
									break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				//Restore defaults on failure and log error
				_webServiceHost = Properties.Settings.Default.DefaultWebServiceHost;
				_usingOverrideXml = false;

				ElvaTor.DiagHelper.LogException(DiagSeverity.NonCriticalError, "LoadWebServiceHost failed", ex);
			}
		}
		#endregion Override.xml Handling

		#region Log Handling
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void StartTrace()
		{
			if (_unitTestMode == true)
			{
				//Don't write log while running Unit Tests
				return;
			}

			try
			{
				//Create the trace output file on the desktop
				if (_listener == null)
				{
					_listener = new TextWriterTraceListener(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Properties.Settings.Default.TraceFile), Properties.Settings.Default.TraceName);
					Trace.Listeners.Add(_listener);

					//Output message to debug file header
					ElvaTor.DiagHelper.LogMessage(DiagSeverity.Info, CyveNix.Properties.Resources.TraceOpenText);

					//Repeat app startup in log
					DiagHelper.LogMessage(DiagSeverity.Info, "Repeating app startup message");
					DiagHelper.LogAppStartup();

					//Log Skype version info
					string clientVersion;
					string apiWrapperVersion;
					GetSkypeVersions(out clientVersion, out apiWrapperVersion);

					DiagHelper.LogMessage(DiagSeverity.Info, String.Format(CultureInfo.InvariantCulture, "Skype version: {0}, API version: {1}", clientVersion, apiWrapperVersion));

					//Dump partner listing to diagnostic log
					BackupPartnerManager.DumpPartnersToDiagnosticLog();
				}
			}
			catch
			{ }
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void EndTrace()
		{
			try
			{
				//Only execute if we're writing trace now
				if (_listener != null)
				{
					//Output info message and close trace output file
					ElvaTor.DiagHelper.LogMessage(DiagSeverity.Info, CyveNix.Properties.Resources.TraceCloseText);
					Trace.Listeners.Remove(_listener);
					_listener.Flush();
					_listener.Close();
					_listener = null;
				}
			}
			catch
			{ }
		}
		#endregion Log Handling

		#region Members

		#region UI Fonts
		private void InitFonts()
		{
			_fontNormal = new System.Drawing.Font(System.Drawing.SystemFonts.MessageBoxFont.Name, FontNormalPoints);
			_fontNormalBold = new System.Drawing.Font(System.Drawing.SystemFonts.MessageBoxFont.Name, FontNormalPoints, FontStyle.Bold);
			_fontNormalItalic = new System.Drawing.Font(System.Drawing.SystemFonts.MessageBoxFont.Name, FontNormalPoints, FontStyle.Italic);

			_fontConsoleHeadline = new System.Drawing.Font(System.Drawing.SystemFonts.MessageBoxFont.Name, FontConsoleHeadlinePoints, FontStyle.Bold);
			_fontWizardHeadline = new System.Drawing.Font(System.Drawing.SystemFonts.MessageBoxFont.Name, FontWizardHeadlinePoints, FontStyle.Bold);
		}

		public Font FontNormal
		{
			get
			{
				return _fontNormal;
			}
		}

		public Font FontNormalBold
		{
			get
			{
				return _fontNormalBold;
			}
		}

		public Font FontNormalItalic
		{
			get
			{
				return _fontNormalItalic;
			}
		}

		public Font FontConsoleHeadline
		{
			get
			{
				return _fontConsoleHeadline;
			}
		}

		public Font FontWizardHeadline
		{
			get
			{
				return _fontWizardHeadline;
			}
		}
		#endregion UI Fonts

		#region Local Accessors
		internal string SettingsOwner
		{
			get
			{
				return _settingsOwner;
			}
			set
			{
				_settingsOwner = value;
			}
		}

		internal bool UnitTestMode
		{
			get
			{
				return _unitTestMode;
			}
		}

		public string BasePath
		{
			get
			{
				return _basePath;
			}
		}

		public bool ToDoOpen
		{
			get
			{
				return _toDoOpen;
			}
			set
			{
				_toDoOpen = value;
			}
		}

		public DateTime SettingsCreated
		{
			get
			{
				return _settingsCreated;
			}
		}
		#endregion Local Accessors

		#endregion Members
	}
}

namespace CyveNix.Properties {
    
    
    /// <summary>
    ///   Strongly-typed application settings class.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AOL")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string AOLDataPath {
            get {
                return ((string)(this["AOLDataPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("aol.exe")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string AOLEXEName {
            get {
                return ((string)(this["AOLEXEName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("organize")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string AOLOrganizeFolder {
            get {
                return ((string)(this["AOLOrganizeFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AOL*")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string AOLProgramDirSearch {
            get {
                return ((string)(this["AOLProgramDirSearch"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AllFilesInGroup.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string AllFilesInGroupPath {
            get {
                return ((string)(this["AllFilesInGroupPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BackupIndexLocations.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupIndexLocationsFile {
            get {
                return ((string)(this["BackupIndexLocationsFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupIndexManager_BackupFileFilter {
            get {
                return ((string)(this["BackupIndexManager_BackupFileFilter"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".bix")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupIndexManager_BackupIndexExtension {
            get {
                return ((string)(this["BackupIndexManager_BackupIndexExtension"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Files")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupIndexManager_FilesPath {
            get {
                return ((string)(this["BackupIndexManager_FilesPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".zbl")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupIndexManager_IndexLocatorExtension {
            get {
                return ((string)(this["BackupIndexManager_IndexLocatorExtension"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("104857600")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public long BackupIndexManager_MinDriveFreeSpace {
            get {
                return ((long)(this["BackupIndexManager_MinDriveFreeSpace"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Remote")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupIndexManager_RemoteFolder {
            get {
                return ((string)(this["BackupIndexManager_RemoteFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Partner")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupIndexManager_SquatterFolder {
            get {
                return ((string)(this["BackupIndexManager_SquatterFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupIndexManager_XMLFilter {
            get {
                return ((string)(this["BackupIndexManager_XMLFilter"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BackupItems.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupItemManagerSaveFile {
            get {
                return ((string)(this["BackupItemManagerSaveFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BackupLCF")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupLCFManagerPath {
            get {
                return ((string)(this["BackupLCFManagerPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BackupLog")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupLogBase {
            get {
                return ((string)(this["BackupLogBase"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BackupPartners.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupPartnerManagerPersistFile {
            get {
                return ((string)(this["BackupPartnerManagerPersistFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10737418240")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public long BackupPartner_DefaultReceiveQuota {
            get {
                return ((long)(this["BackupPartner_DefaultReceiveQuota"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BackupStats.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupStatsSaveFile {
            get {
                return ((string)(this["BackupStatsSaveFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Zalmelia")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BaseSettingsPath {
            get {
                return ((string)(this["BaseSettingsPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int CommsTimeoutMax {
            get {
                return ((int)(this["CommsTimeoutMax"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int CommsTimeoutMin {
            get {
                return ((int)(this["CommsTimeoutMin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8731/ZalmeliaWebServices.asmx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string CyveNix_com_zalmelia_www_ZalmeliaWebServices {
            get {
                return ((string)(this["CyveNix_com_zalmelia_www_ZalmeliaWebServices"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sunday")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.DayOfWeek DefaultBackupDay {
            get {
                return ((global::System.DayOfWeek)(this["DefaultBackupDay"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ZalmeliaBackup")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DefaultBackupIndexFolder {
            get {
                return ((string)(this["DefaultBackupIndexFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultBackupItemPersistNeeded {
            get {
                return ((bool)(this["DefaultBackupItemPersistNeeded"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultBackupRequested {
            get {
                return ((bool)(this["DefaultBackupRequested"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000-01-01 02:00:00")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.DateTime DefaultBackupTime {
            get {
                return ((global::System.DateTime)(this["DefaultBackupTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultBackupWaitsForIdle {
            get {
                return ((bool)(this["DefaultBackupWaitsForIdle"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultBalloonOnConsoleClose {
            get {
                return ((bool)(this["DefaultBalloonOnConsoleClose"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultChunksBeforeChunkResponse {
            get {
                return ((int)(this["DefaultChunksBeforeChunkResponse"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("120")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultCommsTimeout {
            get {
                return ((int)(this["DefaultCommsTimeout"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultCommsWaitsForIdle {
            get {
                return ((bool)(this["DefaultCommsWaitsForIdle"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultConcurrentPeerConnections {
            get {
                return ((int)(this["DefaultConcurrentPeerConnections"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultConfigrationCompleted {
            get {
                return ((bool)(this["DefaultConfigrationCompleted"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultConnectIfOffline {
            get {
                return ((bool)(this["DefaultConnectIfOffline"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultContinuousFirstBackup {
            get {
                return ((bool)(this["DefaultContinuousFirstBackup"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000-01-01 00:00:00")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.DateTime DefaultCustomRestoreDate {
            get {
                return ((global::System.DateTime)(this["DefaultCustomRestoreDate"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DefaultCustomRestorePath {
            get {
                return ((string)(this["DefaultCustomRestorePath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultDesktopLog {
            get {
                return ((bool)(this["DefaultDesktopLog"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultExportAdviceShown {
            get {
                return ((bool)(this["DefaultExportAdviceShown"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultExportMaxRecords {
            get {
                return ((int)(this["DefaultExportMaxRecords"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("900")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultIdleWaitTime {
            get {
                return ((int)(this["DefaultIdleWaitTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultLastBackupCancelled {
            get {
                return ((bool)(this["DefaultLastBackupCancelled"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultLastRestoreCancelled {
            get {
                return ((bool)(this["DefaultLastRestoreCancelled"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultLocalBackupEnabled {
            get {
                return ((bool)(this["DefaultLocalBackupEnabled"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultLocalVerifyDays {
            get {
                return ((int)(this["DefaultLocalVerifyDays"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultLocalVerifyRequested {
            get {
                return ((bool)(this["DefaultLocalVerifyRequested"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultMinFreeDriveSpacePercent {
            get {
                return ((int)(this["DefaultMinFreeDriveSpacePercent"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public ushort DefaultNextSessionID {
            get {
                return ((ushort)(this["DefaultNextSessionID"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultPeerTeardownSeconds {
            get {
                return ((int)(this["DefaultPeerTeardownSeconds"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultPingPongWaitTimer {
            get {
                return ((int)(this["DefaultPingPongWaitTimer"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultPreventSleep {
            get {
                return ((bool)(this["DefaultPreventSleep"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultProWelcomePosted {
            get {
                return ((bool)(this["DefaultProWelcomePosted"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultPromptOnUpdateCheck {
            get {
                return ((bool)(this["DefaultPromptOnUpdateCheck"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8080")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultProxyPort {
            get {
                return ((int)(this["DefaultProxyPort"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultPurgeIsDeleted {
            get {
                return ((bool)(this["DefaultPurgeIsDeleted"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultPurgeRequested {
            get {
                return ((bool)(this["DefaultPurgeRequested"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultRemoteBackupEnabled {
            get {
                return ((bool)(this["DefaultRemoteBackupEnabled"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultRemoteBackupRetryMins {
            get {
                return ((int)(this["DefaultRemoteBackupRetryMins"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultRemoteCheckDeletedMinRecords {
            get {
                return ((int)(this["DefaultRemoteCheckDeletedMinRecords"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultRemoteDeleteMinRecords {
            get {
                return ((int)(this["DefaultRemoteDeleteMinRecords"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultRemoteRestorePartnerID {
            get {
                return ((int)(this["DefaultRemoteRestorePartnerID"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultRemoteVerifyDays {
            get {
                return ((int)(this["DefaultRemoteVerifyDays"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultRestoreIsRemote {
            get {
                return ((bool)(this["DefaultRestoreIsRemote"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultRestoreOverwritesExisting {
            get {
                return ((bool)(this["DefaultRestoreOverwritesExisting"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultRestoreRequested {
            get {
                return ((bool)(this["DefaultRestoreRequested"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultSaveLogin {
            get {
                return ((bool)(this["DefaultSaveLogin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultSendIndexMinRecords {
            get {
                return ((int)(this["DefaultSendIndexMinRecords"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultSendStatsToAccount {
            get {
                return ((bool)(this["DefaultSendStatsToAccount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultSquatterBackupEnabled {
            get {
                return ((bool)(this["DefaultSquatterBackupEnabled"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultStartAtBoot {
            get {
                return ((bool)(this["DefaultStartAtBoot"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("32768")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultTxBlockSize {
            get {
                return ((int)(this["DefaultTxBlockSize"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultUpgrade200Index {
            get {
                return ((bool)(this["DefaultUpgrade200Index"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultUseCustomRestoreDate {
            get {
                return ((bool)(this["DefaultUseCustomRestoreDate"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultUseCustomRestorePath {
            get {
                return ((bool)(this["DefaultUseCustomRestorePath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultUseProxy {
            get {
                return ((bool)(this["DefaultUseProxy"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool DefaultUseProxyAuthentication {
            get {
                return ((bool)(this["DefaultUseProxyAuthentication"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8731/ZalmeliaWebServices.asmx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DefaultWebServiceHost {
            get {
                return ((string)(this["DefaultWebServiceHost"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DeletedLCF")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DeletedLCFManagerPath {
            get {
                return ((string)(this["DeletedLCFManagerPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("override.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DesktopOverrideFile {
            get {
                return ((string)(this["DesktopOverrideFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DortaVik")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DortaVik_Name {
            get {
                return ((string)(this["DortaVik_Name"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.html")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string FirefoxBookmarksExtension {
            get {
                return ((string)(this["FirefoxBookmarksExtension"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Mozilla Firefox/firefox.exe")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string FirefoxExePath {
            get {
                return ((string)(this["FirefoxExePath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Mozilla/Firefox/Profiles")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string FirefoxProfilePath {
            get {
                return ((string)(this["FirefoxProfilePath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/help.aspx?topic=")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string HelpUrlBase {
            get {
                return ((string)(this["HelpUrlBase"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ReadMe.txt")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string IndexReadmeFile {
            get {
                return ((string)(this["IndexReadmeFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int MaxConcurrentPeerConnections {
            get {
                return ((int)(this["MaxConcurrentPeerConnections"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3600")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int MaxIdleWaitTime {
            get {
                return ((int)(this["MaxIdleWaitTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("365")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int MaxVerifyDays {
            get {
                return ((int)(this["MaxVerifyDays"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int MinConcurrentPeerConnections {
            get {
                return ((int)(this["MinConcurrentPeerConnections"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int MinIdleWaitTime {
            get {
                return ((int)(this["MinIdleWaitTime"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int MinVerifyDays {
            get {
                return ((int)(this["MinVerifyDays"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NoCompressGroup.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string NoCompressGroupPath {
            get {
                return ((string)(this["NoCompressGroupPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int PartnerNameMaxChars {
            get {
                return ((int)(this["PartnerNameMaxChars"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int PartnerQuotaMaxGB {
            get {
                return ((int)(this["PartnerQuotaMaxGB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int PartnerQuotaMinGB {
            get {
                return ((int)(this["PartnerQuotaMinGB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int PeerCommManager_RetryIntervalMS {
            get {
                return ((int)(this["PeerCommManager_RetryIntervalMS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int PeriodicTaskGetPartnerCycle {
            get {
                return ((int)(this["PeriodicTaskGetPartnerCycle"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Placement.dat")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string PlacementDictionaryPath {
            get {
                return ((string)(this["PlacementDictionaryPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PurgeLog")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string PurgeLogBase {
            get {
                return ((string)(this["PurgeLogBase"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Redirectors")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RedirectorManagerPath {
            get {
                return ((string)(this["RedirectorManagerPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RemoteBackupLog")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RemoteBackupLogBase {
            get {
                return ((string)(this["RemoteBackupLogBase"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RemotePurgeLCF")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RemotePurgeLCFManagerPath {
            get {
                return ((string)(this["RemotePurgeLCFManagerPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RemoteTasks.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RemoteTaskManagerPath {
            get {
                return ((string)(this["RemoteTaskManagerPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RestoreLCF")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RestoreLCFManagerPath {
            get {
                return ((string)(this["RestoreLCFManagerPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RestoreLog")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RestoreLogBase {
            get {
                return ((string)(this["RestoreLogBase"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ShadowLCF")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ShadowLCFManagerPath {
            get {
                return ((string)(this["ShadowLCFManagerPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("State.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string StateSettingsPath {
            get {
                return ((string)(this["StateSettingsPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TempLCF")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TempLCFManagerPath {
            get {
                return ((string)(this["TempLCFManagerPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Mozilla Thunderbird/thunderbird.exe")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ThunderbirdExePath {
            get {
                return ((string)(this["ThunderbirdExePath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Thunderbird/Profiles")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ThunderbirdProfilePath {
            get {
                return ((string)(this["ThunderbirdProfilePath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ZalmeliaLog.txt")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TraceFile {
            get {
                return ((string)(this["TraceFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ZalmeliaTrace")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TraceName {
            get {
                return ((string)(this["TraceName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.zip;*.rar;*.7z;*.gz;*.cab")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TypeListAllCompressed {
            get {
                return ((string)(this["TypeListAllCompressed"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TypeListAllCustom {
            get {
                return ((string)(this["TypeListAllCustom"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.pst;*.ost;*.dbx;*.eml;*.msg;*.wab;*.mbx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TypeListAllEmail {
            get {
                return ((string)(this["TypeListAllEmail"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.qdf;*.qbw;*.mny;*.tax")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TypeListAllFinance {
            get {
                return ((string)(this["TypeListAllFinance"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.mp3;*.wma;*.m4a;*.aac;*.wav;*.ogg;*.flac;*.mid")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TypeListAllMusic {
            get {
                return ((string)(this["TypeListAllMusic"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.doc;*.docx;*.xls;*.xlsx;*.ppt;*.pptx;*.pdf;*.rtf;*.txt;*.odt;*.ods;*.odp")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TypeListAllOfficeFiles {
            get {
                return ((string)(this["TypeListAllOfficeFiles"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.jpg;*.jpeg;*.png;*.gif;*.bmp;*.tif;*.tiff;*.raw")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TypeListAllPictures {
            get {
                return ((string)(this["TypeListAllPictures"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.avi;*.mpg;*.mpeg;*.wmv;*.mov;*.mp4;*.mkv")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TypeListAllVideos {
            get {
                return ((string)(this["TypeListAllVideos"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0x0024;0x0026")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TypeListCSIDLExcludeList {
            get {
                return ((string)(this["TypeListCSIDLExcludeList"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UserMessages.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string UserMessageManagerSaveFile {
            get {
                return ((string)(this["UserMessageManagerSaveFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Settings.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string UserSettingsPath {
            get {
                return ((string)(this["UserSettingsPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VerifyLog")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string VerifyLogBase {
            get {
                return ((string)(this["VerifyLogBase"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("xdelta3")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string XDeltaFilter {
            get {
                return ((string)(this["XDeltaFilter"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/usr/bin")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string XDeltaPath {
            get {
                return ((string)(this["XDeltaPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ZalmeliaErrorMutex")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ZalmeliaErrorMutex {
            get {
                return ((string)(this["ZalmeliaErrorMutex"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ZalmeliaSetupMutex")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ZalmeliaSetupMutex {
            get {
                return ((string)(this["ZalmeliaSetupMutex"]));
            }
        }
    }
}

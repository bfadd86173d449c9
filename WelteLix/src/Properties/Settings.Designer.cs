namespace WelteLix.Properties {
    
    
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
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Info")]
        public global::System.Drawing.Color DeletedItemHighlightColor {
            get {
                return ((global::System.Drawing.Color)(this["DeletedItemHighlightColor"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TskACLForm.UnicodeClass")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string SkypeAuthWin32Class {
            get {
                return ((string)(this["SkypeAuthWin32Class"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BackupObjects")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupObjectsAssembly {
            get {
                return ((string)(this["BackupObjectsAssembly"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("250")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultThreadExitWaitMS {
            get {
                return ((int)(this["DefaultThreadExitWaitMS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("90000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DefaultThreadExitTimeoutMS {
            get {
                return ((int)(this["DefaultThreadExitTimeoutMS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ZalmeliaRestore")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RestorePathRoot {
            get {
                return ((string)(this["RestorePathRoot"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ebd")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupIndexExtension {
            get {
                return ((string)(this["BackupIndexExtension"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int RestartDortaVik_TimeoutMins {
            get {
                return ((int)(this["RestartDortaVik_TimeoutMins"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RestartDortaVik.exe")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RestartZalmeliaSrc_ExeName {
            get {
                return ((string)(this["RestartZalmeliaSrc_ExeName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int GetBkupIndexTaskProgressContribution {
            get {
                return ((int)(this["GetBkupIndexTaskProgressContribution"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int ConsoleUpdateTimerMS {
            get {
                return ((int)(this["ConsoleUpdateTimerMS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("echo123")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string SkypeEchoHandle {
            get {
                return ((string)(this["SkypeEchoHandle"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/privacy.aspx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_PrivacyPolicy {
            get {
                return ((string)(this["Link_PrivacyPolicy"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.vendor.example/forgotten.aspx?email={0}")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_ForgotPassword {
            get {
                return ((string)(this["Link_ForgotPassword"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255, 192, 192")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Color ErrorHighlightColor {
            get {
                return ((global::System.Drawing.Color)(this["ErrorHighlightColor"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/user/usersummary.aspx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_ManageAccount {
            get {
                return ((string)(this["Link_ManageAccount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ZalmeliaBackup")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string EventLog_Source {
            get {
                return ((string)(this["EventLog_Source"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ZalmeliaBackupLog")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string EventLog_Log {
            get {
                return ((string)(this["EventLog_Log"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Zalmelia.exe")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Zalmelia_ExeName {
            get {
                return ((string)(this["Zalmelia_ExeName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/terms.aspx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_TermsOfUse {
            get {
                return ((string)(this["Link_TermsOfUse"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ZalmeliaBackupKeys")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string SecretsExportExtension {
            get {
                return ((string)(this["SecretsExportExtension"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Zalmelia Encryption Keys (*.ZalmeliaBackupKeys)|*.ZalmeliaBackupKeys")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string SecretsExportFilter {
            get {
                return ((string)(this["SecretsExportFilter"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("mailto:support@vendor.example")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_SupportEmail {
            get {
                return ((string)(this["Link_SupportEmail"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/blog/blog.aspx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_Blog {
            get {
                return ((string)(this["Link_Blog"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.facebook.com/vendor.backup")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_Facebook {
            get {
                return ((string)(this["Link_Facebook"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_ZalmeliaCom {
            get {
                return ((string)(this["Link_ZalmeliaCom"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/eula.htm")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_EULA {
            get {
                return ((string)(this["Link_EULA"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Last104.txt")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Last104File {
            get {
                return ((string)(this["Last104File"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://twitter.com/vendor")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_Twitter {
            get {
                return ((string)(this["Link_Twitter"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("h:mm tt")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupTimeFormatDefault {
            get {
                return ((string)(this["BackupTimeFormatDefault"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("HH:mm")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string BackupTimeFormatFallback {
            get {
                return ((string)(this["BackupTimeFormatFallback"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://developer.skype.com/Certification/Software/CertifiedProducts")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_SkypeCertified {
            get {
                return ((string)(this["Link_SkypeCertified"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/product_comparison.aspx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_ProUpgrade {
            get {
                return ((string)(this["Link_ProUpgrade"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.linkedin.com/groups?gid=0000000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_LinkedIn {
            get {
                return ((string)(this["Link_LinkedIn"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://feedback.vendor.example/")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_Feedback {
            get {
                return ((string)(this["Link_Feedback"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/faq.aspx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_FAQ {
            get {
                return ((string)(this["Link_FAQ"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.vendor.example/submit_ticket.aspx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Link_Support {
            get {
                return ((string)(this["Link_Support"]));
            }
        }
    }
}

namespace RalbeVel.Properties {
    
    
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
        [global::System.Configuration.DefaultSettingValueAttribute("ZalmeliaCL Main")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string MainThreadNameCL {
            get {
                return ((string)(this["MainThreadNameCL"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DortaVikClient")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ServiceConnectionName {
            get {
                return ((string)(this["ServiceConnectionName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int UpdatePartnerStoreSizeDays {
            get {
                return ((int)(this["UpdatePartnerStoreSizeDays"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VSS")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string VSSName1 {
            get {
                return ((string)(this["VSSName1"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("swprv")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string VSSName2 {
            get {
                return ((string)(this["VSSName2"]));
            }
        }
    }
}

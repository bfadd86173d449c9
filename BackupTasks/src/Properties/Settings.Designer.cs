namespace BackupTasks.Properties {
    
    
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
        [global::System.Configuration.DefaultSettingValueAttribute("/usr/bin/xdelta3")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DefaultDiffPathAndExeFilename {
            get {
                return ((string)(this["DefaultDiffPathAndExeFilename"]));
            }
        }
    }
}

namespace RestartDortaVik.Properties {
    
    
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
        [global::System.Configuration.DefaultSettingValueAttribute("/uninstall")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string UninstallCmdLine {
            get {
                return ((string)(this["UninstallCmdLine"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/noservice")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string NoServiceCmdLine {
            get {
                return ((string)(this["NoServiceCmdLine"]));
            }
        }
    }
}

namespace ZenbeLor.Mobius.Application.Properties {
    /// <summary>
    ///   The application settings Main reads; they become the protocol's DoNotVerifyHash and DoNotSaveHash,
    ///   so True skips verifying (VerifyHashFiles) or saving (SaveHashFiles) the hash files of recorded data.
    ///   Both default to False (the values the config file holds): hash files are verified and saved.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool VerifyHashFiles {
            get {
                return ((bool)(this["VerifyHashFiles"]));
            }
            set {
                this["VerifyHashFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveHashFiles {
            get {
                return ((bool)(this["SaveHashFiles"]));
            }
            set {
                this["SaveHashFiles"] = value;
            }
        }
    }
}

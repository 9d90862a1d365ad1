namespace EvriNex.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
            this.SettingsLoaded += new System.Configuration.SettingsLoadedEventHandler(this.Settings_SettingsLoaded);
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppLng {
            get {
                return ((string)(this["AppLng"]));
            }
            set {
                this["AppLng"] = value;
            }
        }
        /// <summary>
        /// システムの初期カルチャー設定
        /// </summary>
        private void Settings_SettingsLoaded(object sender, System.Configuration.SettingsLoadedEventArgs e) {
            if(string.IsNullOrEmpty(this.AppLng))
            {
                this.AppLng = System.Globalization.CultureInfo.CurrentCulture.Name;
            }
        }
    }
}

namespace GaldaRix.FamilyBrowser.Resource {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.8.0.0")]
    internal sealed partial class FamilyBrowserSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static FamilyBrowserSettings defaultInstance = ((FamilyBrowserSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new FamilyBrowserSettings())));
        
        public static FamilyBrowserSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FolderInfomations {
            get {
                return ((string)(this["FolderInfomations"]));
            }
            set {
                this["FolderInfomations"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FavoriteFiles {
            get {
                return ((string)(this["FavoriteFiles"]));
            }
            set {
                this["FavoriteFiles"] = value;
            }
        }
    }
}

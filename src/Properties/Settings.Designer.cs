namespace PatternGenControlPanel.Properties {
    /// <summary>
    /// Represents the settings for this application.
    /// </summary>
    /// <remarks>
    /// This class is the entry point for the settings system; it allows access to
    /// an individual setting and is responsible for loading and storing them.
    /// </remarks>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Returns the settings for this application.
        /// </summary>
        /// <remarks>
        /// This class is the entry point for the settings system; it allows access to
        /// an individual setting and is responsible for loading and storing them.
        /// </remarks>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}

namespace ScreensServer.Localization {
    /// <summary>
    /// Wordt gebruikt voor het opzoeken van vertaalde strings met sterke-typen.
    /// </summary>
    // Deze door StronglyTypedResourceBuilder klasse is automatisch gegenereerd door een 
    // hulpprogramma zoals ResGen of Visual Studio.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        /// Retourneert de in de cache opgeslagen ResourceManager-instantie die door deze klasse wordt gebruikt.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(ResourceHelper.BaseName, typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Overschrijft de CurrentUICulture-eigenschap van de huidige thread voor alle
        /// resourcezoekopdrachten die deze sterk getypte resourceklasse gebruiken.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        internal static string Brightness {
            get {
                return ResourceManager.GetString("Brightness", resourceCulture);
            }
        }
        
        internal static string CheckForUpdates {
            get {
                return ResourceManager.GetString("CheckForUpdates", resourceCulture);
            }
        }
        
        internal static string DesignCurrentLayout {
            get {
                return ResourceManager.GetString("DesignCurrentLayout", resourceCulture);
            }
        }
        
        internal static string Dimensions {
            get {
                return ResourceManager.GetString("Dimensions", resourceCulture);
            }
        }
        
        internal static string LocalizedText26100 {
            get {
                return ResourceManager.GetString("DoYouWantToDownloadTheNewestLicenseFilesNow", resourceCulture);
            }
        }
        
        internal static string LocalizedText26085 {
            get {
                return ResourceManager.GetString("LocalizedText26085", resourceCulture);
            }
        }
        
        internal static string LocalizedText26147 {
            get {
                return ResourceManager.GetString("LocalizedText26147", resourceCulture);
            }
        }
        
        internal static string DownloadNewestLicenses {
            get {
                return ResourceManager.GetString("DownloadNewestLicenses", resourceCulture);
            }
        }
        
        internal static string LocalizedText26167 {
            get {
                return ResourceManager.GetString("LicenseDownloadFailed", resourceCulture);
            }
        }
        
        internal static string Errors {
            get {
                return ResourceManager.GetString("Errors", resourceCulture);
            }
        }
        
        internal static string File {
            get {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }
        
        internal static string LocalizedText26315 {
            get {
                return ResourceManager.GetString("InstallMissingLavCodecsCaption", resourceCulture);
            }
        }
        
        internal static string LocalizedText25625 {
            get {
                return ResourceManager.GetString("InstallMissingLavCodecsMessage", resourceCulture);
            }
        }
        
        internal static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        internal static string LocalizedText25836 {
            get {
                return ResourceManager.GetString("InvalidLicenseServerUrl", resourceCulture);
            }
        }
        
        internal static string License {
            get {
                return ResourceManager.GetString("License", resourceCulture);
            }
        }
        
        internal static string LocalizedText25857 {
            get {
                return ResourceManager.GetString("LogOff", resourceCulture);
            }
        }
        
        internal static string LocalizedText25841 {
            get {
                return ResourceManager.GetString("LocalizedText25841", resourceCulture);
            }
        }
        
        internal static string Log {
            get {
                return ResourceManager.GetString("Log", resourceCulture);
            }
        }
        
        internal static string NewLayout {
            get {
                return ResourceManager.GetString("NewLayout", resourceCulture);
            }
        }
        
        internal static string LocalizedText25876 {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        internal static string LocalizedText26240 {
            get {
                return ResourceManager.GetString("Optimize", resourceCulture);
            }
        }
        
        internal static string LocalizedText26214 {
            get {
                return ResourceManager.GetString("Optimizations", resourceCulture);
            }
        }
        
        internal static string LocalizedText26276 {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        
        internal static string Question {
            get {
                return ResourceManager.GetString("Question", resourceCulture);
            }
        }
        
        internal static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        internal static string SettingsChangedRestart {
            get {
                return ResourceManager.GetString("SettingsChangedRestart", resourceCulture);
            }
        }
        
        internal static string ShowAttachedUsbKeys {
            get {
                return ResourceManager.GetString("ShowAttachedUsbKeys", resourceCulture);
            }
        }
        
        internal static string LocalizedText25731 {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        internal static string LocalizedText26291 {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        internal static string Warnings {
            get {
                return ResourceManager.GetString("Warnings", resourceCulture);
            }
        }
        
        internal static string LocalizedText25744 {
            get {
                return ResourceManager.GetString("Window", resourceCulture);
            }
        }
        
        internal static string WorkingDirectory {
            get {
                return ResourceManager.GetString("WorkingDirectory", resourceCulture);
            }
        }
    }
}

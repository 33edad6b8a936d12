namespace evdaro.AdditionalTimingLibrary.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("evdaro.AdditionalTimingLibrary.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        
        internal static string AtlImpulseMsg => ResourceManager.GetString("AtlImpulseMsg", Culture);
        internal static string AtlImpulseWarning => ResourceManager.GetString("AtlImpulseWarning", Culture);
        internal static string AtlPassingMsg => ResourceManager.GetString("AtlPassingMsg", Culture);
        internal static string AtlPassingWarning => ResourceManager.GetString("AtlPassingWarning", Culture);
        internal static string AvailableKeys => ResourceManager.GetString("AvailableKeys", Culture);
        internal static string DebugTimingData => ResourceManager.GetString("DebugTimingData", Culture);
        internal static string DonglesDetectedText => ResourceManager.GetString("DonglesDetectedText", Culture);
        internal static string DonglesText => ResourceManager.GetString("DonglesText", Culture);
        internal static string LogUsbDongleInformation => ResourceManager.GetString("LogUsbDongleInformation", Culture);
        internal static string MakingDduNew20 => ResourceManager.GetString("MakingDduNew20", Culture);
        internal static string Manual => ResourceManager.GetString("Manual", Culture);
        internal static string MyLapsConnectionstate => ResourceManager.GetString("MyLapsConnectionstate", Culture);
        internal static string OptiCLicenses => ResourceManager.GetString("OptiCLicenses", Culture);
        internal static string StoredPassingsIgnored => ResourceManager.GetString("StoredPassingsIgnored", Culture);
    }
}

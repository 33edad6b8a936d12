namespace evdaro.Wpf.BaseWindow
{
    /// <summary>
    /// Menu texts of the main window.
    /// </summary>
    public static class Strings
    {
        public const string MenuItem_Header_Tools = "_Tools";
        public const string MenuItem_Header_Settings = "_Settings";
        public const string MenuItem_Header_Updates = "_Updates";
        public const string MenuItem_Header_CheckForUpdates = "_Check for updates";
        public const string MenuItem_Header_About = "_About";
    }
}

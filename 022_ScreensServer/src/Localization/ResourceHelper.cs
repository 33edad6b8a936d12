namespace ScreensServer.Localization
{
    internal static class ResourceHelper
    {
        /// <summary>
        /// The name under which the program's Strings.resx is embedded.
        /// </summary>
        internal const string BaseName = "ScreensServer.Localization.Strings";
    }
}

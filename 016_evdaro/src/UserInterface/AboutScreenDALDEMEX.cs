using System.Reflection;
using evdaro.Assorted;

namespace evdaro.UserInterface
{
    /// <summary>
    /// Version line of the about dialogs: the running program's version.
    /// </summary>
    public static class AboutScreenDALDEMEX
    {
        public static string GetDaldemexVersionInfo()
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(AboutScreenDALDEMEX).Assembly;
            return assembly.GetName().Version.GetFormattedVersionString();
        }
    }
}

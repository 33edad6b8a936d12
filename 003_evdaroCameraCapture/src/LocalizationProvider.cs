/*
 * Ties the shared WPF localization base to this assembly's string resources and adds a static
 * lookup that formats a keyed string with arguments.
 */
using System.Resources;
using evdaro.Localization;

namespace evdaro.CameraCapture
{
    internal class LocalizationProvider : WpfLocalization
    {
        public override ResourceManager GetResourceManager()
        {
            return Localization.Strings.ResourceManager;
        }

        public static string GetText(string key, params string[] args)
        {
            var resourceManager = Localization.Strings.ResourceManager;
            // The string arguments are handed over as the base method's object array.
            object[] parameters = args;
            return WpfLocalization.GetText(resourceManager, key, parameters);
        }
    }
}

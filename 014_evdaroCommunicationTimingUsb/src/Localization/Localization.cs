/*
 * Points the shared WPF localization base at this assembly's Strings resources, for instance
 * lookups and for a static helper that passes format arguments through.
 */
using evdaro.Localization;
using System.Resources;

namespace evdaro.Communication.Timing.Usb.Localization
{
    public class Localization : WpfLocalization
    {
        public override ResourceManager GetResourceManager()
        {
            return Strings.ResourceManager;
        }

        public static string GetText(string str, params string[] arr)
        {
            return GetText(Strings.ResourceManager, str, arr);
        }

    }
}

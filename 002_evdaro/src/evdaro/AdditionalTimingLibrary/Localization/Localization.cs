/*
 * Binds the inherited WPF localization lookups to the Strings resource set, both for instances and
 * for static text lookups.
 */
using evdaro.Localization;
using System.Resources;

namespace evdaro.AdditionalTimingLibrary.Localization
{
    public class Localization: WpfLocalization
    {
        public override ResourceManager GetResourceManager()
        {
            return Strings.ResourceManager;
        }

        public static string GetText(string str, params string[] arr)
        {
            // A static method cannot call the instance override GetResourceManager, so the same
            // resource manager is passed explicitly.
            return GetText(Strings.ResourceManager, str, arr);
        }
    }

}

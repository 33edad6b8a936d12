/*
 * Ties WPF localization to this program's Strings resources, so both code lookups and XAML markup
 * keys resolve text from the same resource manager.
 */
using System;
using evdaro.Localization;
using System.Resources;

namespace IDCam.Library.Localization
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
    public class LocalizationExtension : WpfLocalizationExtension
    {
        public LocalizationExtension(string localizationKey)
            : base(localizationKey)
        {
        }
        /// <summary>
        /// Resolves the key from Strings directly, whatever resource manager the base class would
        /// use.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return Localization.GetText(Strings.ResourceManager, LocalizationKey);
        }


    }
}

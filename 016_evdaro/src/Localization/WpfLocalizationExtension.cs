/*
 * Base for XAML markup extensions that carry a localization key, set either as a property or as a
 * constructor argument; derived types implement ProvideValue.
 */
using evdaro.Wpf;
using System.Windows;
using System.Windows.Markup;

namespace evdaro.Localization
{
    public abstract class WpfLocalizationExtension : MarkupExtension
    {
        public string LocalizationKey { get; set; }

        public WpfLocalizationExtension()
        {
        }

        public WpfLocalizationExtension(string localizationkey)
        {
            LocalizationKey = localizationkey;
        }
    }
}

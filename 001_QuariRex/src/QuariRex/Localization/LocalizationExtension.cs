/*
 * Lets XAML supply text by key: ProvideValue looks the key up in the app's Strings resources and
 * ignores the service provider.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace QuariRex.Localization
{
    class LocalizationExtension : evdaro.Localization.WpfLocalizationExtension
    {
        public LocalizationExtension(string key)
            : base(key)
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return evdaro.Localization.WpfLocalization.GetText(Strings.ResourceManagerInstance, this.LocalizationKey);
        }
    }
}

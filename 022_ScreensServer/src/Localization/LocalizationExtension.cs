/*
 * XAML markup extension that resolves its key against this program's Strings resources when the
 * markup is evaluated. It returns the plain localized string.
 */
using evdaro.Localization;
using System;

namespace ScreensServer.Localization
{
    public class LocalizationExtension : evdaro.Localization.WpfLocalizationExtension
    {
        public LocalizationExtension(string localizationKey) : base(localizationKey)
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return evdaro.Localization.WpfLocalization.GetText(Strings.ResourceManager, this.LocalizationKey);
        }
    }
}

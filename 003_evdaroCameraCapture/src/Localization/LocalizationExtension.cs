/*
 * Markup extension that looks up its key in this assembly's string resources, so XAML text comes
 * from the camera-capture resource set.
 */
using System;
using evdaro.Localization;

namespace evdaro.CameraCapture.Localization
{
    internal class LocalizationExtension : WpfLocalizationExtension
    {
        public LocalizationExtension(string key)
            : base(key)
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return WpfLocalization.GetText(Strings.ResourceManager, LocalizationKey);
        }
    }
}

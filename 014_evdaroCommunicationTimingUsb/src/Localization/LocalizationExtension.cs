/*
 * Markup extension that turns a localization key from XAML into text from this assembly's Strings
 * resources.
 */
using evdaro.Localization;
using System;
using System.Windows.Markup;

namespace evdaro.Communication.Timing.Usb.Localization
{
    public class LocalizationExtension : WpfLocalizationExtension
    {
        public LocalizationExtension(string localizationKey) : base(localizationKey)
        { }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Looks the key up straight in Strings.ResourceManager through the base type's static
            // helper, with no format arguments.
            return WpfLocalization.GetText(Strings.ResourceManager, this.LocalizationKey);
        }

    }
}

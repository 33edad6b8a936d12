/*
 * Looks up its localization key in this assembly's Strings resources each time a value is
 * requested; the service provider passed in is not used.
 */
using System;

namespace evdaro.Communication.Timing.Usb.Localization
{
    public class LocalizationExtension : evdaro.Localization.WpfLocalizationExtension
    {
        public LocalizationExtension(string localizationKey)
            : base(localizationKey)
        { }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return evdaro.Localization.WpfLocalization.GetText(Strings.ResourceManager, this.LocalizationKey);
        }
    }
}

using System;

namespace evdaro.AdditionalTimingLibrary.Localization
{
    /// <summary>
    /// Localization extension for WPF
    /// </summary>
    class LocalizationExtension : evdaro.Localization.WpfLocalizationExtension
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="key">The key to localize</param>
        public LocalizationExtension(string key) : base(key)
        {
        }

        /// <summary>
        /// Localizes the key for WPF
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Resolves the key against this library's Strings resources, not the resources of the
            // application that hosts the markup.
            return evdaro.Localization.WpfLocalization.GetText(Strings.ResourceManager, LocalizationKey);
        }
    }
}

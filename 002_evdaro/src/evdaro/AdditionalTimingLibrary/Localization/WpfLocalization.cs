using System.Resources;

namespace evdaro.AdditionalTimingLibrary.Localization
{
    public class WpfLocalization : evdaro.Localization.WpfLocalization
    {

        /// <summary>
        /// Gets the localization resource manager used for localization
        /// This must be implemented in a derived class!
        /// </summary>
        /// <returns>The resource manager</returns>
        public override ResourceManager GetResourceManager()
        {
            // Points the shared base lookup at this assembly's Strings table.
            return Strings.ResourceManager;
        }

        /// <summary>
        /// Gets the localized text for a key in the Strings resource manager
        /// of this class
        /// </summary>
        /// <param name="key">The key of the text (English canonical name)</param>
        /// <param name="args">Additional arguments for string.Format(). Usually for numbers</param>
        /// <returns>The localized string</returns>
        public static new string GetText(string key,params string[] args)
        {
            // The "new" keyword hides the base static GetText; calls made through the base type do
            // not reach this overload.
            return evdaro.Localization.WpfLocalization.GetText(Strings.ResourceManager, key, args);
        }
    }
}

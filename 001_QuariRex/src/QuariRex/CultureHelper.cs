using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace QuariRex
{
    /// <summary>
    /// Culture of the running program: WPF formats bindings in the user's culture, and the
    /// language from the settings chooses the texts.
    /// </summary>
    internal static class CultureHelper
    {
        /// <summary>
        /// The metadata can be overridden once per process; a second call fails and is ignored.
        /// </summary>
        internal static void TrySetCulture()
        {
            try
            {
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An empty language keeps the system's.
        /// </summary>
        internal static void SetLanguage(string language)
        {
            AppLocalization localization = new AppLocalization();
            localization.ChangeLanguage(localization.GetLanguageByName(language));
        }
    }
}

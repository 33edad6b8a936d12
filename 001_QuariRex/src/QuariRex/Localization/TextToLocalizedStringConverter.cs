using System;
using System.Globalization;
using System.Windows.Data;
using QuariRex.Localization;

namespace QuariRex.Localization
{
    /// <summary>
    /// A one-way WPF binding converter that treats the bound value's text as a resource key and
    /// shows the localized string for it.
    /// </summary>
    class TextToLocalizedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives an empty string instead of a lookup.
            if (value != null)
                return AppLocalization.Localize(value.ToString());
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

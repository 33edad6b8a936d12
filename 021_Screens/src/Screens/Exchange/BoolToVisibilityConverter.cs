using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Screens.Exchange
{
    //
    // ConverterParameter can be a combination of 1 or 2 of the following separated by , or space,
    //   first one true of false determines if value must be true to be visible
    //   second one is visibility enum value if condition isn't true
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool fInvert = false;
            Visibility hide = Visibility.Collapsed;

            // Splitting on both comma and space with StringSplitOptions.None can yield empty
            // entries (e.g. "true, Hidden"); those parse as neither bool nor Visibility and are
            // skipped.
            string[] associations = (parameter != null ? parameter.ToString() : "").Split(new string[] { ",", " " }, StringSplitOptions.None);
            foreach (string association in associations)
            {
                Visibility vOther;
                bool b = false;
                // Each token is tried as both a bool and a Visibility, so order in the parameter
                // does not matter and a later token of the same kind overrides an earlier one.
                if (bool.TryParse(association, out b))
                    fInvert = b;
                if (Enum.TryParse<Visibility>(association, out vOther))
                    hide = vOther;
            }
            if (value is bool)
            {
                bool b = (bool)value;
                if (fInvert)
                    return b ? hide : Visibility.Visible;
                else
                    return b ? Visibility.Visible : hide;
            }
            else if (value is Visibility)
            {
                // When the bound value is already a Visibility the result is a bool, which lets
                // the same parameter drive the reverse direction through ConvertBack.
                Visibility vValue = (Visibility)value;
                if (fInvert)
                    return vValue != Visibility.Visible;
                else
                    return vValue == Visibility.Visible;
            }
            // A null or non-bool value falls back to Visible, or to the hidden value when
            // inverted.
            return fInvert ? hide : Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack reuses Convert, relying on the bool/Visibility symmetry above to map a
            // Visibility back to a bool.
            return Convert(value, targetType, parameter, culture);
        }
    }
}

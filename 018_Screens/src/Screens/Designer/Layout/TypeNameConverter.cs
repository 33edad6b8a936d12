/*
 * Binding converter that turns any value into the short name of its runtime type, or "(null)" for
 * null. It works one way only, and converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace Screens.Designer.Layout
{
    public class TypeNameConverter : IValueConverter
    {   

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value != null) ? value.GetType().Name : "(null)";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

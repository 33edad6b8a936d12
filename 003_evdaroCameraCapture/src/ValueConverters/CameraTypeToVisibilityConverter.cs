using System;
using System.Windows;
using System.Windows.Data;

namespace evdaro.CameraCapture.ValueConverters
{
    /// <summary>
    /// Only the reverse conversion is shown; it throws, so bindings using this converter must be
    /// one-way.
    /// </summary>
    public class CameraTypeToVisibilityConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

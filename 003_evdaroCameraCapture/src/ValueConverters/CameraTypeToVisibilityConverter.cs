using System;
using System.Windows;
using System.Windows.Data;

namespace evdaro.CameraCapture.ValueConverters
{
    /// <summary>
    /// Visible when the camera type equals the parameter (by name), else collapsed. The reverse
    /// conversion throws, so bindings using this converter must be one-way.
    /// </summary>
    public class CameraTypeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && parameter != null && value.ToString() == parameter.ToString() ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Returns a negative margin equal to a menu's or status bar's height, on the top for a Menu and on
 * the bottom for a StatusBar: a menu 20 units high gives Thickness(0, -20, 0, 0). Any other value
 * yields null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace evdaro.PortRedirector.ValueConverters
{
    public class ClippingMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {

                FrameworkElement frameworkElement = value as FrameworkElement;
                if (frameworkElement is Menu) return new Thickness(0, frameworkElement.ActualHeight * -1, 0, 0);
                if (frameworkElement is StatusBar) return new Thickness(0, 0, 0, frameworkElement.ActualHeight * -1);
            }
            catch { };

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

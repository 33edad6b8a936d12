/*
 * Turns a Menu or StatusBar into a negative margin as large as its height: at the top for a menu,
 * at the bottom for a status bar. For example, a menu with ActualHeight 20 gives Thickness(0, -20,
 * 0, 0). Any other value, or any exception, returns null. The converter works one way only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace evdaro.DisplayTool.ValueConverters
{

    #region Class ClippingMarginConverter

    public class ClippingMarginConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // get framework element
                FrameworkElement frameworkElement = value as FrameworkElement;

                // return clipping margin according to actual height and control type
                if (frameworkElement is Menu)
                    return new Thickness(0, frameworkElement.ActualHeight * -1, 0, 0);
                else if (frameworkElement is System.Windows.Controls.Primitives.StatusBar)
                    return new Thickness(0, 0, 0, frameworkElement.ActualHeight * -1);
            }
            catch { }

            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    #endregion

}

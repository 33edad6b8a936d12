/*
 * Lets a WPF binding display the runtime type name of any bound value, showing "[n/a]" for null;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Screens.Designer.Layout
{
	public class TypeNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value?.GetType().Name ?? "[n/a]";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}

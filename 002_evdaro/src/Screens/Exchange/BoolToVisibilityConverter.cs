/*
 * Converts a bool to a Visibility and a Visibility back to a bool for WPF bindings. The converter
 * parameter can invert the mapping and choose which Visibility stands for false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Screens.Exchange
{
	public class BoolToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool invert = false;
			Visibility falseVisibility = Visibility.Collapsed;
			// The parameter is split on commas and spaces, and each token is tried as a bool
			// (invert) and as a Visibility (false state). Empty tokens match neither, and later
			// tokens override earlier ones; "true,Hidden" makes true map to Hidden.
			var parameters = (parameter != null ? parameter.ToString() : "").Split(new[] { ",", " " }, StringSplitOptions.None);
			foreach (var p in parameters)
			{
				bool invertParameter;
				if (bool.TryParse(p, out invertParameter))
					invert = invertParameter;

				Visibility visibility;
				if (Enum.TryParse(p, out visibility))
					falseVisibility = visibility;
			}

			if (value is bool)
			{
				var boolValue = (bool)value;
				if (!invert)
					return boolValue ? Visibility.Visible : falseVisibility;
				else
					return boolValue ? falseVisibility : Visibility.Visible;
			}

			// This branch serves ConvertBack: Visible gives true, any other state gives false, and
			// invert flips the result.
			if (value is Visibility)
			{
				var visibility = (Visibility)value;

				if (!invert)
					return visibility == Visibility.Visible;
				else
					return visibility != Visibility.Visible;
			}

			// Null and other types show as Visible, or as the false state when inverted.
			return invert ? falseVisibility : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Convert(value, targetType, parameter, culture);
		}
	}
}

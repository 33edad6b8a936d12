using System;
using System.ComponentModel;
using System.Globalization;

namespace ScreensServer.Presentation
{
    /// <summary>
    /// Turns a value that a client sent (mostly text) into the type of the property or parameter
    /// it is meant for, through the type's own converter: "Red" becomes a Brush or Color,
    /// "Collapsed" a Visibility, "12.5" a double, "00:00:05" a TimeSpan.
    /// </summary>
    public class UniversalValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (value == null)
                return null;
            if (type.IsInstanceOfType(value))
                return value;

            TypeConverter converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(value.GetType()))
                return converter.ConvertFrom(null, culture, value);
            TypeConverter sourceConverter = TypeDescriptor.GetConverter(value);
            if (sourceConverter.CanConvertTo(type))
                return sourceConverter.ConvertTo(null, culture, value, type);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum)
                return System.Convert.ChangeType(value, type, culture);
            return converter.ConvertFrom(null, culture, System.Convert.ToString(value, culture));
        }
    }
}

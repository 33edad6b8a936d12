/*
 * Type converter for T that adds conversion to T on top of the expandable-object behavior and
 * turns a T into text through its ToString. A property grid can then show the object as one
 * summary line that expands into its properties.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace evdaro.Settings
{
    public class ExpandableConverter<T> : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(T))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T)
            {
                return ((T)value).ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

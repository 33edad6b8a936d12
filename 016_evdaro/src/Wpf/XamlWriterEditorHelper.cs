using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace evdaro.Wpf
{
    /// <summary>
    /// XamlWriter writes the current value of a bound property, not the binding. Registering a
    /// converter for the expression type lets it write the markup extension instead.
    /// </summary>
    public static class XamlWriterEditorHelper
    {
        public static void Register<T, TConverter>() where TConverter : TypeConverter
        {
            TypeDescriptor.AddAttributes(typeof(T), new TypeConverterAttribute(typeof(TConverter)));
        }
    }

    /// <summary>
    /// Turns a BindingExpression into its Binding, which XamlWriter writes as {Binding …}.
    /// </summary>
    public class XamlWriterBindingConvertor : ExpressionConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(MarkupExtension) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            BindingExpression expression = value as BindingExpression;
            if (destinationType == typeof(MarkupExtension) && expression != null)
                return expression.ParentBinding;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

/*
 * Turns a live WPF object tree into a XAML string. The static constructor registers
 * BindingConvertor for BindingExpression before any Save runs, so bound properties are written as
 * their Binding markup rather than their current values.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using System.Windows.Markup;


namespace evdaro.ReportsWpf
{
    /// <summary>
    /// Dynamically generating XAML from a live WPF object tree.
    /// </summary>
    static class XamlWriter
    {
        static XamlWriter()
        {
            Register<BindingExpression, BindingConvertor>();
        }
        public static string Save(object obj)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            XmlWriterSettings sett = new XmlWriterSettings();
            sett.OmitXmlDeclaration = true;
            XamlDesignerSerializationManager xmlWriter = new XamlDesignerSerializationManager(XmlWriter.Create(sb, sett));
            // Expression mode makes the serializer pass expressions to their registered
            // converters.
            xmlWriter.XamlWriterMode = XamlWriterMode.Expression;
            System.Windows.Markup.XamlWriter.Save(obj, xmlWriter);
            return sb.ToString();
        }
        public static void Register<T,  TC>()
        {
            // Adds the converter attribute to T's type description for the whole process, not for
            // one Save call.
            TypeDescriptor.AddAttributes(typeof(T), new Attribute[] { new TypeConverterAttribute(typeof(TC)) });
        }
    }

    class BindingConvertor : ExpressionConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(MarkupExtension))
                return true;
            else
                return false;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(MarkupExtension))
            {
                BindingExpression bindEx = value as BindingExpression;
                if (!(value is BindingExpression))
                {
                    throw new Exception();
                }
                // ParentBinding is the Binding the expression was created from, which XamlWriter
                // can write as a markup extension.
                return bindEx.ParentBinding;
            }
            else
                return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

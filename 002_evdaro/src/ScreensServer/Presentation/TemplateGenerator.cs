using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ScreensServer.Presentation
{
    /// <summary>
    /// A DataTemplate whose content is built by code each time it is applied.
    /// </summary>
    public static class TemplateGenerator
    {
        private sealed class TemplateGeneratorControl : ContentControl
        {
            internal static readonly DependencyProperty FactoryProperty = DependencyProperty.Register(
                "Factory", typeof(Func<object>), typeof(TemplateGeneratorControl), new PropertyMetadata(null, (d, e) => ((TemplateGeneratorControl)d).Content = ((Func<object>)e.NewValue)?.Invoke()));
        }

        public static DataTemplate CreateDataTemplate(Func<object> factory)
        {
            FrameworkElementFactory elementFactory = new FrameworkElementFactory(typeof(TemplateGeneratorControl));
            elementFactory.SetValue(TemplateGeneratorControl.FactoryProperty, factory);
            DataTemplate template = new DataTemplate(typeof(DependencyObject)) { VisualTree = elementFactory };
            template.Seal();
            return template;
        }
    }

    public static class ListExtensions
    {
        /// <summary>
        /// The item after the given one; after the last comes the first when wrapping, else the
        /// default. An item not in the list gives the first one when firstIfMissing is set.
        /// </summary>
        public static T Next<T>(this List<T> list, T item, bool wrap, bool firstIfMissing)
        {
            int index = list.IndexOf(item);
            if (index < 0)
                return firstIfMissing && list.Count > 0 ? list[0] : default(T);
            if (index + 1 < list.Count)
                return list[index + 1];
            return wrap ? list[0] : default(T);
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace evdaro.Wpf
{
    /// <summary>
    /// Attached HorizontalContentAlignment for lists: the items of the list are aligned this way
    /// (a list's item containers take the list's own HorizontalContentAlignment).
    /// </summary>
    public static class ListView
    {
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.RegisterAttached(
            "HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(ListView),
            new PropertyMetadata(HorizontalAlignment.Left, (d, e) => ((Control)d).HorizontalContentAlignment = (HorizontalAlignment)e.NewValue));

        public static HorizontalAlignment GetHorizontalContentAlignment(DependencyObject element)
        {
            return (HorizontalAlignment)element.GetValue(HorizontalContentAlignmentProperty);
        }

        public static void SetHorizontalContentAlignment(DependencyObject element, HorizontalAlignment value)
        {
            element.SetValue(HorizontalContentAlignmentProperty, value);
        }
    }
}

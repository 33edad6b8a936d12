// Stand-in for Syncfusion's WPF ColorPicker (Syncfusion.Windows.Shared, assembly Syncfusion.Shared.Wpf):
// a drop-down of the named WPF colours; choosing one sets Color and raises ColorChanged.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Shared
{
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(ColorPicker), new PropertyMetadata(Colors.Transparent, OnColorChanged));

        public ColorPicker()
        {
            ItemsSource = typeof(Colors).GetProperties().Select(p => p.Name).ToList();
            SelectionChanged += (s, e) => Color = (Color)ColorConverter.ConvertFromString((string)SelectedItem);
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public event PropertyChangedCallback ColorChanged;

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).ColorChanged?.Invoke(d, e);
        }
    }
}

// Stand-in for the WpfColorFontDialog library: a plain dialog to choose a font family, size and
// colour; style, stretch and weight are kept as they were given.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfColorFontDialog
{
    public class FontInfo
    {
        public FontInfo(FontFamily family, double size, FontStyle style, FontStretch stretch, FontWeight weight, SolidColorBrush brushColor)
        {
            Family = family;
            Size = size;
            Style = style;
            Stretch = stretch;
            Weight = weight;
            BrushColor = brushColor ?? new SolidColorBrush(Colors.Black);
        }

        public FontFamily Family { get; set; }
        public double Size { get; set; }
        public FontStyle Style { get; set; }
        public FontStretch Stretch { get; set; }
        public FontWeight Weight { get; set; }
        public SolidColorBrush BrushColor { get; set; }
    }

    public class ColorFontDialog : Window
    {
        private readonly ComboBox families = new ComboBox { ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList() };
        private readonly TextBox size = new TextBox();
        private readonly ComboBox colors = new ComboBox { ItemsSource = typeof(Colors).GetProperties().Select(p => p.Name).ToList() };

        /// <param name="previewFontInFontList">Kept for the callers; every font is listed by name</param>
        public ColorFontDialog(bool previewFontInFontList = true, bool allowArbitraryFontSizes = true, bool showColorPicker = true)
        {
            Title = "Font";
            Width = 320;
            SizeToContent = SizeToContent.Height;
            colors.Visibility = showColorPicker ? Visibility.Visible : Visibility.Collapsed;
            Button ok = new Button { Content = "OK", IsDefault = true };
            ok.Click += (s, e) => DialogResult = true;
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            foreach (UIElement element in new UIElement[] { families, size, colors, ok })
                panel.Children.Add(element);
            Content = panel;
        }

        public FontInfo Font
        {
            get
            {
                double chosen;
                return new FontInfo(families.SelectedItem as FontFamily ?? font.Family, double.TryParse(size.Text, out chosen) ? chosen : font.Size,
                    font.Style, font.Stretch, font.Weight,
                    colors.SelectedItem == null ? font.BrushColor : new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)colors.SelectedItem)));
            }
            set
            {
                font = value;
                families.SelectedItem = families.Items.Cast<FontFamily>().FirstOrDefault(f => f.Source == value.Family.Source);
                size.Text = value.Size.ToString();
            }
        }

        private FontInfo font = new FontInfo(new FontFamily("Segoe UI"), 12, FontStyles.Normal, FontStretches.Normal, FontWeights.Normal, null);
    }
}

/*
 * Edits the properties of whichever FrameworkElement is bound as DataContext, showing only the
 * sub-grids whose type list exactly matches that element's runtime type. Color-picker events write
 * new SolidColorBrushes into named properties through reflection. The font, image and list
 * handlers open modal dialogs and write the results back to the element. The cached element field
 * is refreshed from DataContext on a context change or on the Return key, and the brush, font and
 * image handlers act on that cached value.
 */
using Screens.Exchange.UserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.IO;

namespace Screens.Designer.Layout
{
    /// <summary>
    /// Interaction logic for EditPropertiesUserControl.xaml
    /// </summary>
    public partial class EditPropertiesUserControl : UserControl
    {
        /// <summary>
        /// Cached edit target. It is null when DataContext is not a FrameworkElement, and
        /// set_brush_value then does nothing.
        /// </summary>
        FrameworkElement element;
        public EditPropertiesUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Finds the public property by name on the runtime type, so any element exposing, for
        /// example, Background works. A null color writes a null brush, which clears the property.
        /// Any exception from the setter is discarded, so the property keeps its old value.
        /// </summary>
        private void set_brush_value(string propertyName, System.Windows.Media.Color? color)
        {
            System.Windows.Media.SolidColorBrush value = color == null ? null : new SolidColorBrush(color.Value);
            PropertyInfo prop = element?.GetType().GetProperty(propertyName);
            if (prop != null)
            {
                try
                {
                    prop.SetValue(element, value);
                }
                catch (Exception ex)
                {

                }
            }
        }

        private void FontElement_Click(object sender, MouseButtonEventArgs e)
        {
            WpfColorFontDialog.FontInfo fi = null;
            // TextBlock does not derive from Control, so the two branches read the same font
            // properties separately. Foreground becomes null here unless it is a SolidColorBrush.
            if (element is System.Windows.Controls.Control)
            {
                var c = (System.Windows.Controls.Control)element;
                fi = new WpfColorFontDialog.FontInfo(c.FontFamily, c.FontSize, c.FontStyle, c.FontStretch, c.FontWeight, c.Foreground as SolidColorBrush);
            }
            else if (element is System.Windows.Controls.TextBlock)
            {
                var c = (System.Windows.Controls.TextBlock)element;
                fi = new WpfColorFontDialog.FontInfo(c.FontFamily, c.FontSize, c.FontStyle, c.FontStretch, c.FontWeight, c.Foreground as SolidColorBrush);
            }

            if (fi == null)
            {
                return;
            }

            WpfColorFontDialog.ColorFontDialog d = new WpfColorFontDialog.ColorFontDialog(true, true, true);
            d.Font = fi;

            // ShowDialog returns bool?, so cancelling or closing the dialog (false or null) leaves
            // the element unchanged.
            if (d.ShowDialog() == true)
            {
                AdjustFont(d.Font);
            }
        }

        /// <summary>
        /// Copies every font setting back to the element. The foreground is rebuilt from the ARGB
        /// channels, so the element gets its own new brush rather than the dialog's instance.
        /// </summary>
        private void AdjustFont(WpfColorFontDialog.FontInfo fi)
        {
            if (element is System.Windows.Controls.Control)
            {
                var c = (System.Windows.Controls.Control)element;
                c.FontFamily = fi.Family;
                c.FontSize = fi.Size;
                c.FontStyle = fi.Style;
                c.FontStretch = fi.Stretch;
                c.FontWeight = fi.Weight;
                c.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(fi.BrushColor.Color.A, fi.BrushColor.Color.R, fi.BrushColor.Color.G, fi.BrushColor.Color.B));
            }
            if (element is System.Windows.Controls.TextBlock)
            {
                var c = (System.Windows.Controls.TextBlock)element;
                c.FontFamily = fi.Family;
                c.FontSize = fi.Size;
                c.FontStyle = fi.Style;
                c.FontStretch = fi.Stretch;
                c.FontWeight = fi.Weight;
                c.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(fi.BrushColor.Color.A, fi.BrushColor.Color.R, fi.BrushColor.Color.G, fi.BrushColor.Color.B));
            }
        }

        /// <summary>
        /// Each grid is shown only when the DataContext type equals one listed type exactly. For
        /// example, a TextElement shows TextBlockGrid and collapses CanvasGrid, ImageGrid and the
        /// rest.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            element = DataContext as FrameworkElement;
            SetVisibility(SlideshowGrid, typeof(SlideshowElement));
            SetVisibility(TextBlockGrid, typeof(TextBlock), typeof(TextElement), typeof(TextElement2));
            SetVisibility(CanvasGrid, typeof(Canvas));
            SetVisibility(ImageGrid, new Type[] { typeof(Image) }, new Type[] { typeof(ImageElement) });
            SetVisibility(ImageElementGrid, typeof(ImageElement));
            SetVisibility(ListGrid, typeof(List));
        }

        /// <summary>
        /// The parameter hides the element field. Matching uses GetType equality, so subclasses of
        /// a listed type do not match. When DataContext is null, every grid keeps its previous
        /// visibility.
        /// </summary>
        private void SetVisibility(FrameworkElement element, params Type[] types)
        {
            if (DataContext != null)
            {
                foreach (var t in types)
                {
                    if (DataContext.GetType() == t)
                    {
                        element.Visibility = Visibility.Visible;
                        return;
                    }
                }
                element.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible only when the runtime type is in types and is also absent from exceptTypes.
        /// Otherwise the grid is collapsed.
        /// </summary>
        private void SetVisibility(FrameworkElement element, Type[] types, Type[] exceptTypes)
        {
            if (DataContext != null)
            {
                foreach (var t in types)
                {
                    if (DataContext.GetType() == t)
                    {
                        if (!exceptTypes.Contains(DataContext.GetType()))
                        {
                            element.Visibility = Visibility.Visible;
                            return;
                        }

                    }
                }
                element.Visibility = Visibility.Collapsed;
            }
        }

        private void ListEdit_Click(object sender, RoutedEventArgs e)
        {
            List list = DataContext as List;
           
            // LoadContent builds a new instance of the template's visual tree, so the designer
            // edits a copy and not items already shown in the list.
            var content = list.ItemTemplate.LoadContent();
            if (content is Canvas) {
                var design = new DesignWindow((Canvas)content);
                design.ShowDialog();

                using (var xaml = new MemoryStream())
                {
                    // Serializes the edited canvas so that it can be wrapped and re-parsed as a
                    // DataTemplate.
                    DesignLayout.Save(xaml, content, false);
                    byte[] ar = xaml.ToArray();
                    // Skips the first three bytes, the length of a UTF-8 byte order mark, before
                    // decoding the text.
                    string xml = Encoding.UTF8.GetString(ar, 3, ar.Length - 3);
                    xml = xml.Replace("<Window>", "");
                    // Wraps the markup in a DataTemplate root that declares the WPF, XAML and
                    // designer namespaces, so that XamlReader can resolve the element names.
                    xml = "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:designer=\"clr-namespace:Screens.Designer.UserControls;assembly=Screens.Designer\">" + xml + "</DataTemplate>";

                    DataTemplate tem = (DataTemplate)System.Windows.Markup.XamlReader.Parse(xml);
                    // Replacing ItemTemplate makes the list regenerate its items from the edited
                    // layout. Nothing changes when the template root is not a Canvas.
                    list.ItemTemplate = tem;
                }
            }
        }

        private void ListCanvasEdit_Click(object sender, RoutedEventArgs e)
        {
            var c = DataContext as System.Windows.Controls.Canvas;
            // A WPF element can have only one parent. The canvas is therefore detached before
            // DesignWindow hosts it and re-added afterwards, at the end of Children, which can
            // change its stacking order.
            var parent = c.Parent as Panel;            
            parent.Children.Remove(c);
            var design = new DesignWindow(c);
            design.ShowDialog();            
            parent.Children.Add(c);           
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Pressing Return re-reads the edit target from DataContext.
                element = DataContext as FrameworkElement;
            }
        }

        private void ImageLoad_Click(object sender, RoutedEventArgs e)
        {
            var image = (System.Windows.Controls.Image)element;
            string currentDirectory = System.IO.Directory.GetCurrentDirectory();
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Image Files (*.png,*.bmp,*.jpg,*.jpeg,*.gif;*.tif)|*.png;*.bmp;*.jpg;*.jpeg;*.gif;*.tif";
            dialog.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
            if (dialog.ShowDialog() == true)
            {
                string fullPath = dialog.FileName;
                string filename = fullPath;
                // Converts the chosen path to one relative to the current directory when it lies
                // beneath it. For example, with C:\app, the path C:\app\img\a.png has a separator
                // at index 6 and a case-insensitive matching prefix, so it becomes img\a.png. The
                // path C:\apple\a.png has 'e' at index 6, so it stays full.
                if (fullPath.Length > currentDirectory.Length && (fullPath[currentDirectory.Length] == System.IO.Path.DirectorySeparatorChar || fullPath[currentDirectory.Length] == System.IO.Path.AltDirectorySeparatorChar))
                {
                    if (currentDirectory.Equals(fullPath.Substring(0, currentDirectory.Length), StringComparison.CurrentCultureIgnoreCase))
                    {
                        filename = fullPath.Substring(currentDirectory.Length + 1);
                    }
                }
                // The bitmap loads from the full path, while Tag keeps the possibly relative name.
                image.SetValue(Image.SourceProperty, new BitmapImage(new Uri(fullPath)));
                image.SetValue(FrameworkElement.TagProperty, filename);
            }

        }

        private void ImageElementLoad_Click(object sender, RoutedEventArgs e)
        {
            var imageElement = (ImageElement)element;
            string currentDirectory = System.IO.Directory.GetCurrentDirectory();
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Image Files (*.png,*.bmp,*.jpg,*.jpeg,*.gif;*.tif)|*.png;*.bmp;*.jpg;*.jpeg;*.gif;*.tif";
            dialog.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
            try
            {
                // Preselects the element's current file. Path.Combine throws on a null Filename or
                // on invalid path characters, and the catch then opens the dialog without a
                // preselected file.
                dialog.FileName = System.IO.Path.Combine(currentDirectory, imageElement.Filename);
            }
            catch (Exception ex)
            {

            }
            if (dialog.ShowDialog() == true)
            {
                string fullPath = dialog.FileName;
                string filename = fullPath;
                if (fullPath.Length > currentDirectory.Length && (fullPath[currentDirectory.Length] == System.IO.Path.DirectorySeparatorChar || fullPath[currentDirectory.Length] == System.IO.Path.AltDirectorySeparatorChar))
                {
                    if (currentDirectory.Equals(fullPath.Substring(0, currentDirectory.Length), StringComparison.CurrentCultureIgnoreCase))
                    {
                        filename = fullPath.Substring(currentDirectory.Length + 1);
                    }
                }
                // Only the name is stored, relative when the file is under the current directory,
                // through the FilenameProperty dependency property.
                imageElement.SetValue(ImageElement.FilenameProperty, filename);
            }
        }

        private void Border_SourceRGBChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast makes the color non-null, so these handlers always set a brush and never
            // clear the property.
            set_brush_value("Background", (System.Windows.Media.Color)e.NewValue);
        }
        private void Border_BorderRGBChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            set_brush_value("BorderBrush", (System.Windows.Media.Color)e.NewValue);
        }
        private void TextBlockBorder_TextRGBChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            set_brush_value("Foreground", (System.Windows.Media.Color)e.NewValue);
        }
    }
}

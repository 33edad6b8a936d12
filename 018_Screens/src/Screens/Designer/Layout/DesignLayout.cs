/*
 * Holds an editable screen layout: a canvas of elements that comes either from a live Canvas or
 * from a XAML file it can save back to. Whether a file path was given decides which object Width
 * and Height read and write. Loading parses the file text into an element tree and wraps each
 * direct child of the root canvas for the Elements list. Setting SelectedElement moves a hover
 * adorner to the chosen element. Saving first walks the tree to clear certain bindings and set a
 * list's item template, then writes the tree to the file as indented XAML.
 */
using evdaro.Application;
using evdaro.Logging;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using Transitionals.Controls;

namespace Screens.Designer.Layout
{
    public class DesignLayout : BindableBase
    {
        private ObservableCollection<ElementWrapper> _elements = new ObservableCollection<ElementWrapper>();
        private readonly int _defaultWidth;
        private readonly int _defaultHeight;
        private Canvas _canvas;

        public int Width
        {
            // Reads the loaded root in file mode and the wrapped canvas otherwise; only one of the
            // two is set, depending on the constructor used. The double is truncated, so 240.7
            // yields 240.
            get { return (int)(IsFileLayout ? _xamlContent.Width : _canvas.Width); }
            set
            {
                if (IsFileLayout)
                {
                    _xamlContent.Width = value;
                }
                else
                {
                    _canvas.Width = value;
                }
                Update("Width");
            }
        }

        public int Height
        {
            get { return (int)(IsFileLayout ? _xamlContent.Height : _canvas.Height); }
            set
            {
                if (IsFileLayout)
                {
                    _xamlContent.Height = value;
                }
                else
                {
                    _canvas.Height = value;
                }
                Update("Height");
            }
        }

        private string _filename;
        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        private FrameworkElement _xamlContent;
        public FrameworkElement XamlContent
        {
            get { return _xamlContent; }
            set { _xamlContent = value; }
        }

        private bool _hasChanges;
        /// <summary>
        /// A plain flag with no change notification; Save clears it, and nothing here sets it to
        /// true.
        /// </summary>
        public bool HasChanges
        {
            get { return _hasChanges; }
            set { _hasChanges = value; }
        }

        public ObservableCollection<ElementWrapper> Elements
        {
            get { return _elements; }
            set
            {
                _elements = value;
                Update("Elements");
            }
        }

        private ElementWrapper _selectedElement;
        public ElementWrapper SelectedElement
        {
            get { return _selectedElement; }
            set
            {
                // The hover adorner is removed from the previous selection first; the element, its
                // adorner layer and the adorner list may each be null, so every step is guarded.
                if (_selectedElement != null)
                {
                    var hover = _selectedElement.Element;
                    if (hover != null)
                    {
                        var layer = AdornerLayer.GetAdornerLayer(hover);
                        var adorner = layer != null ? layer.GetAdorners(hover) : null;
                        if (adorner != null)
                            foreach (var item in adorner)
                            {
                                if (item is HoveredElementAdorner) layer.Remove(item);
                            }
                    }
                }

                if (value != null)
                {
                    // The new selection gets its own HoveredElementAdorner, so through this setter
                    // at most one element carries it.
                    AdornerLayer.GetAdornerLayer(value.Element).Add(new HoveredElementAdorner(value.Element, true));
                }

                _selectedElement = value;
                Update("SelectedElement");
            }
        }

        public bool IsFileLayout { get { return (Filename != null); } }

        public DesignLayout(Canvas canvas)
        {
            _canvas = canvas;
            foreach (FrameworkElement item in canvas.Children)
            {
                _elements.Add(new ElementWrapper(item));
            }
        }

        public DesignLayout(string filename, int defaultWidth = 240, int defaultHeight = 80)
        {
            // Filename must be set before Load, because Load checks existence through the property
            // and the Width and Height setters it calls depend on IsFileLayout.
            Filename = filename;
            Load(filename, defaultWidth, defaultHeight);
        }

        private void Load(string filename, int defaultWidth = 240, int defaultHeight = 80)
        {
            if (File.Exists(Filename))
            {
                var xaml = File.ReadAllText(filename);
                // The first occurrence of the type name starts the cut: text from there through
                // the next '>' is taken, and every identical copy of that text is removed before
                // parsing.
                int index = xaml.IndexOf("System.String");
                if (index >= 0)
                {
                    var start = index;
                    var end = xaml.IndexOf(">", start + 9);
                    var replace = xaml.Substring(start, end - start + 1);
                    xaml = xaml.Replace(replace, "");
                }
                XamlContent = XamlReader.Parse(xaml) as FrameworkElement;
                // A root that is not a Canvas is still kept as XamlContent, but an error is logged
                // and Elements stays empty.
                if (XamlContent is Canvas)
                {
                    foreach (FrameworkElement item in (XamlContent as Canvas).Children)
                    {
                        _elements.Add(new ElementWrapper(item));
                    }
                }
                else
                {
                    var log = Logging.Instance;
                    if (log != null) log.Log(LogTypes.Error, "Unable to Load Layout, the root element should be a canvas");
                }
            }
            else
            {
                // A missing file starts a blank white canvas. It must be assigned before Width and
                // Height, whose setters write to XamlContent in file mode.
                var canvas = new Canvas { Background = new SolidColorBrush(Colors.White) };
                XamlContent = canvas;

                Width = defaultWidth;
                Height = defaultHeight;
            }
        }

        public void Save()
        {
            // Parse runs first so the written XAML lacks the cleared bindings; the live tree is
            // changed as well and keeps no binding on those properties afterwards.
            Parse(XamlContent);
            using (var stream = new FileStream(Filename, FileMode.Create))
            {
                WriteXaml(stream, XamlContent, true);
            }
            HasChanges = false;
        }

        /// <summary>
        /// Recursive walk over the element tree. It descends only into Panel children and a List's
        /// first visual child, so children of other container types are not visited.
        /// </summary>
        private void Parse(DependencyObject dependencyObject)
        {
            var item = dependencyObject as Screens.Exchange.UserControls.SlideshowElement;
            if (item != null)
            {
                BindingOperations.ClearBinding(item, TransitionElement.ContentProperty);
            }
            var image = dependencyObject as Image;
            if (image != null)
            {
                BindingOperations.ClearBinding(image, Image.SourceProperty);
            }
            var imageElement = dependencyObject as Screens.Exchange.UserControls.ImageElement;
            if (imageElement != null)
            {
                BindingOperations.ClearBinding(imageElement, Image.SourceProperty);
            }

            var list = dependencyObject as Screens.Exchange.UserControls.List;
            if (list != null)
            {
                // The List's first visual child is parsed and then serves as the starting point
                // for the DefaultItemTemplate lookup; the template becomes null when no
                // DataTemplate is found under that key.
                var root = VisualTreeHelper.GetChild(list, 0);
                Parse(root);
                var template = (FrameworkElement)root;
                list.ItemTemplate = template.TryFindResource("DefaultItemTemplate") as DataTemplate;
            }
            if (dependencyObject is Panel)
            {
                foreach (FrameworkElement item2 in (dependencyObject as Panel).Children)
                {
                    Parse(item2);
                }
            }
        }

        internal static void WriteXaml(System.IO.Stream filename, DependencyObject xamlContent, bool indented = true)
        {
            var settings = new System.Xml.XmlWriterSettings
            {
            Indent = indented, OmitXmlDeclaration = true };

            var writer = XmlWriter.Create(filename, settings);
            // Expression mode writes expressions such as bindings as markup instead of their
            // evaluated values.
            var manager = new XamlDesignerSerializationManager(writer) { XamlWriterMode = XamlWriterMode.Expression };
            XamlWriter.Save(xamlContent, manager);
        }
    }
}

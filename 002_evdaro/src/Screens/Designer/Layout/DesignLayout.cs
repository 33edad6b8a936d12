/*
 * Holds one editable screen layout, either a live Canvas handed in by the caller or a XAML file
 * parsed into a FrameworkElement, and exposes its top-level children as ElementWrapper items for
 * the designer. IsFileLayout, true once Filename is set, decides whether Width and Height read and
 * write the parsed XAML root or the canvas. Saving strips image, video and slideshow content from
 * the live tree, makes leaf names unique across panels and list templates, then serializes the
 * root to the file. Loading reloads images that have an empty Source from the location kept in
 * their Tag. DataTemplates are rebuilt by writing their content to XAML text and parsing it back.
 */
using Screens.Exchange.Annotations;
using Screens.Exchange.UserControls;
using ScreensInternals.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Transitionals.Controls;

namespace Screens.Designer.Layout;

/// <summary>
/// Raises PropertyChanged for Width, Height, Elements, SelectedElement and, from Reload,
/// XamlContent; Filename and HasChanges change without notification.
/// </summary>
public class DesignLayout : INotifyPropertyChanged
{
    /// <summary>
    /// Holds top-level children only: nested panel content and list template content are not
    /// wrapped here. Both loaders add to it without clearing, so Reload clears it first.
    /// </summary>
    private ObservableCollection<ElementWrapper> elements = new();
    /// <summary>
    /// Scratch list for one Save pass; Save clears it before renaming so names from an earlier save
    /// don't count as taken.
    /// </summary>
    private List<string> elementNamesInUse = new();

    private string filename;

    private FrameworkElement xaml;
    /// <summary>
    /// Only Save resets it to false; nothing in this class sets it to true.
    /// </summary>
    private bool hasChanges;
    private ElementWrapper selectedElement;
    private Canvas canvas;

    protected GridLengthConverter lengthConverter = new();

    public int Width
    {
        // A canvas layout has no xaml root and a file layout has no canvas, so the branch must
        // match how the object was built; the cast truncates toward zero, e.g. 240.7 becomes 240.
        get => IsFileLayout ? (int) (xaml.Width) : (int) canvas.Width;
        set
        {
            if (IsFileLayout)
                xaml.Width = value;
            else
                canvas.Width = value;
            OnPropertyChanged();
        }
    }

    public int Height
    {
        get => IsFileLayout ? (int) (xaml.Height) : (int) canvas.Height;
        set
        {
            if (IsFileLayout)
                xaml.Height = value;
            else
                canvas.Height = value;
            OnPropertyChanged();
        }
    }

    public string Filename
    {
        get => filename;
        set => filename = value;
    }

    public FrameworkElement XamlContent
    {
        get => xaml;
        set => xaml = value;
    }

    public bool HasChanges
    {
        get => hasChanges;
        set => hasChanges = value;
    }

    public ObservableCollection<ElementWrapper> Elements
    {
        get => elements;
        set
        {
            elements = value;
            OnPropertyChanged();
        }
    }

    public ElementWrapper SelectedElement
    {
        get => selectedElement;
        set
        {
            // Remove the hover adorner from the previous selected item
            if (selectedElement is not null)
            {
                var previous = selectedElement.Element;
                var adornerType = typeof(HoveredElementAdorner);
                Adorners.RemoveAdorner(previous, adornerType);
            }
            
            // Add the hover adorner to the currently selected item
            if (value is not null)
            {
                Adorners.AddAdorner(value.Element, typeof(HoveredElementAdorner));
            }

            selectedElement = value;
            OnPropertyChanged();
        }
    }

    public bool IsFileLayout => Filename != null;

    public DesignLayout(Canvas canvas)
    {
        // This is the edited canvas we want to control with our design elements
        this.canvas = canvas;

        // The foreach casts each child to FrameworkElement, so the canvas must hold only such
        // children.
        foreach (FrameworkElement element in canvas.Children)
            elements.Add(new(element));
    }

    public DesignLayout(string filename, int defaultWidth = 240, int defaultHeight = 80)
    {
        // Filename must be set before LoadXaml runs, because that is what makes the blank-canvas
        // Width and Height writes go to the new root instead of the null canvas.
        Filename = filename;

        LoadXaml(filename, defaultWidth, defaultHeight);
    }

    private void LoadXaml(string filename, int defaultWidth = 240, int defaultHeight = 80)
    {
        // A missing file is not an error: it yields a blank black canvas of the default size, and
        // Save later creates the file.
        if (File.Exists(Filename))
        {
            var fileContent = File.ReadAllLines(filename);
            int lineIndex = 0;
            foreach (string line in fileContent)
            {
                // Each line mentioning dummySource loses the text from that word up to the first
                // double quote found from nine characters after its start; the lines are then
                // joined and parsed as one XAML document.
                int index = line.IndexOf("dummySource");
                if (index >= 0)
                {
                    int first = index;
                    int second = line.IndexOf("\"", first + 9);
                    string modifiedSegment = line.Substring(first, second - first + 1);
                    fileContent[lineIndex] = line.Replace(modifiedSegment, "");
                }
                lineIndex++;
            }
            var saveString = string.Join(Environment.NewLine, fileContent);
            // If the root does not cast to FrameworkElement, XamlContent becomes null; only a
            // Canvas root gets its children wrapped.
            XamlContent = XamlReader.Parse(saveString) as FrameworkElement;

            if (XamlContent is Canvas c)
            {
                foreach (FrameworkElement element in c.Children)
                {
                    Elements.Add(new ElementWrapper(element));

                    // Let the GIF reload
                    if (element is Image { Source: null, Tag: not null } image)
                    {
                        try
                        {
                            // Tag holds the location RemoveFrozenness stored on save, resolved
                            // against the working directory; the trailing separator keeps that
                            // directory as the base instead of its parent. Any failure leaves the
                            // image without a source.
                            image.Source = new BitmapImage(new Uri(new Uri(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar), image.Tag.ToString()));
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }
            }
        }
        else
        {
            // Filename is already set, so IsFileLayout is true and the Width and Height writes
            // below land on this new root.
            XamlContent = new Canvas()
            {
                Background = new SolidColorBrush(Colors.Black)
            };

            Width = defaultWidth;
            Height = defaultHeight;
        }
    }

    /// <summary>
    /// Reads the layout again from its file, dropping unsaved edits; a new layout whose file does
    /// not exist yet becomes a blank canvas of its current size.
    /// </summary>
    public void Reload()
    {
        Elements.Clear();
        LoadXaml(Filename, Width, Height);
        // LoadXaml assigns through a setter that does not notify, so XamlContent is announced
        // here.
        OnPropertyChanged(nameof(XamlContent));
    }

    public void Save()
    {
        // This changes the elements themselves, not a copy: image, video and slideshow content is
        // cleared so it is not written into the file.
        RemoveFrozenness(XamlContent);

        // Make sure all names are unique
        elementNamesInUse.Clear();
        RenameElementsAndChildren(XamlContent);

        // FileMode.Create truncates an existing file or creates a new one.
        using (var writer = new FileStream(Filename, FileMode.Create))
            Save(writer, XamlContent);
        HasChanges = false;
    }

    /// <summary>
    /// Only leaf elements are checked and renamed. A Panel or List passes its children or template
    /// content on but keeps its own name. A repeated name gets "_DUP" appended until it is unique,
    /// so three elements named "Clock" become "Clock", "Clock_DUP" and "Clock_DUP_DUP".
    /// </summary>
    private void RenameElementsAndChildren(FrameworkElement element)
    {
        if (element == null) return;

        if (element is List list)
        {
            // Because the list doesn't have a child, but contains an ItemTemplate
            // we need to include these values in the check as well in a recursive
            // way.
            var d = list.ItemTemplate.LoadContent();
            RemoveFrozenness(d);
            RenameElementsAndChildren(d as FrameworkElement);
            // LoadContent returns a fresh copy of the template content, so the renames only take
            // effect once that copy is written back as a new template.
            var dataTemplate = ConstructDataTemplateFromContent((FrameworkElement)d);
            list.ItemTemplate = dataTemplate;
            return;
        }
        else if (element is Panel panel)
        {
            foreach (FrameworkElement child in panel.Children)
            {
                RemoveFrozenness(child);
                RenameElementsAndChildren(child);
            }
            return;
        }

        // Names inside list templates and inside panels share this one list, so a name used in a
        // template also counts against names on the canvas.
        while (elementNamesInUse.Contains(element.Name))
            element.Name += "_DUP";
        elementNamesInUse.Add(element.Name);
    }

    private void RemoveFrozenness(DependencyObject element)
    {
        // Each check is independent, so an element matching several types gets every matching
        // clear; a List is also handled recursively through its template and a Panel through its
        // children.
        if (element is SlideshowElement slideshow)
            slideshow.ClearValue(TransitionElement.ContentProperty);

        if (element is Image image)
        {
            // Only a BitmapFrame source leaves its decoder's string form in Tag for LoadXaml to
            // reload from; any other source is cleared with nothing kept.
            if (image.Source is BitmapFrame frame)
                image.Tag = frame.Decoder.ToString();
            image.ClearValue(Image.SourceProperty);
        }

        if (element is ImageElement imageElement)
            imageElement.ClearValue(Image.SourceProperty);

        if (element is VideoElement2 videoElement)
            videoElement.ClearValue(ContentControl.ContentProperty);

        if (element is List list)
        {
            var content = list.ItemTemplate.LoadContent();
            RemoveFrozenness(content);
            var dataTemplate = ConstructDataTemplateFromContent((FrameworkElement)content);
            list.ItemTemplate = dataTemplate;
        }

        if (element is Panel panel)
        {
            foreach (FrameworkElement child in panel.Children)
                RemoveFrozenness(child);
        }
    }

    internal static void Save(Stream destinationStream, DependencyObject dependencyObject, bool indent = true)
    {
        // Output has no XML declaration and is indented unless the caller passes false.
        var settings = new XmlWriterSettings()
        {
            Indent = indent,
            OmitXmlDeclaration = true,
        };

        XmlWriter xmlWriter = XmlWriter.Create(destinationStream, settings);
        XamlDesignerSerializationManager xamlDesignerSerializationManager = new XamlDesignerSerializationManager(xmlWriter);
        xamlDesignerSerializationManager.XamlWriterMode = XamlWriterMode.Expression;
        XamlWriter.Save(dependencyObject, xmlWriter);
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public static DataTemplate ConstructDataTemplateFromContent(FrameworkElement content)
    {
        // The content's XAML becomes the single child of a DataTemplate with the WPF presentation
        // and XAML namespaces declared, so parsing yields a new template holding an independent
        // copy; markup that does not parse as a DataTemplate gives null.
        var saveString = "<DataTemplate " + @"xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""" + " " + @"xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""" + ">" + XamlWriter.Save(content) + "</DataTemplate>";
        return XamlReader.Parse(saveString) as DataTemplate;
    }

    public static DataTemplate ConstructDataTemplateFromContent(FrameworkElement content, string stringToReplace, string stringForReplace)
    {
        var saveString = "<DataTemplate " + @"xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""" + " " + @"xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""" + ">" + XamlWriter.Save(content) + "</DataTemplate>";
        // A plain text replace over the whole markup, wrapper included, so a match in an element
        // name, attribute or namespace is replaced as well.
        saveString = saveString.Replace(stringToReplace, stringForReplace);
        return XamlReader.Parse(saveString) as DataTemplate;
    }
}

/// <summary>
/// Wraps one designer element for display in lists; Name, TypeName and ToString read the element on
/// every call, so a rename shows on the next read without rewrapping.
/// </summary>
public class ElementWrapper
{
    private FrameworkElement element;

    public FrameworkElement Element
    {
        get => element;
        set => element = value;
    }

    public ElementWrapper(FrameworkElement element)
    {
        Element = element;
    }

    /// <summary>
    /// The fallback Some is used only when Name is null.
    /// </summary>
    public override string ToString() => (Element.Name ?? "Some") + " (" + Element.GetType().Name + ")";

    public string Name => Element.Name;

    public string TypeName
    {
        get
        {
            // The first matching test wins, so a type that passes several tests gets the earlier
            // label, e.g. ImageElement is tested before Image; any other type falls back to its
            // CLR type name.
            if (Element is AnimatedGifElement)
                return ScreensInternals.Localization.Strings.AnimatedGif;
            if (Element is ClockElement)
                return ScreensInternals.Localization.Strings.Clock;
            if (Element is StopwatchElement)
                return ScreensInternals.Localization.Strings.Stopwatch;
            if (Element is List)
                return ScreensInternals.Localization.Strings.List;
            if (Element is SlideshowElement)
                return ScreensInternals.Localization.Strings.Slideshow;
            if (Element is ScrollingTextElement)
                return ScreensInternals.Localization.Strings.Ticker;
            if (Element is TargetTimeElement)
                return ScreensInternals.Localization.Strings.Countdown;
            if (Element is WebBrowser)
                return ScreensInternals.Localization.Strings.Web;
            if (Element is TextBlock)
                return ScreensInternals.Localization.Strings.StandardText;
            if (Element is TextElement || Element is TextElement2)
                return ScreensInternals.Localization.Strings.AdvancedText;
            if (Element is ImageElement)
                return ScreensInternals.Localization.Strings.AdvancedImage;
            if (Element is Image)
                return ScreensInternals.Localization.Strings.Image;
            if (Element is VideoElement)
                return ScreensInternals.Localization.Strings.Video;
            if (Element is VideoElement2)
                return ScreensInternals.Localization.Strings.AdvancedVideo;
            return Element.GetType().Name;
        }
    }
}

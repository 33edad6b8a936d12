/*
 * Hosts one XAML layout file: the file is read from disk with UID attributes and template-marker
 * lines removed, its list templates and media controls are wired up, it is wrapped in a Viewbox
 * when it must be scaled to the configured size, and the result is added to the render manager's
 * foreground or background grid. Incoming property-set and method-call packets are applied by
 * reflection to named elements in the content. Applied property packets are kept in a capped
 * history that DispatchPackets can replay. ShowLayout makes the layout visible, moving it into the
 * transition control when transitions are on, and UnloadLayout removes it from its grid.
 */
using evdaro;
using evdaro.Logging;
using evdaro.Wpf;
using Screens.Exchange;
using Screens.Exchange.Packets;
using Screens.Exchange.UserControls;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace ScreensServer.Presentation
{
    public class RenderLayout : ContentControl
    {

        /// <summary>
        /// Supplies the target grids, the command-line settings, logging and the tracking of which
        /// element is currently transitioning.
        /// </summary>
        RenderManager renderManager;

        public String XamlFilename;

        public Panel Panel { get; set; }

        public Transitionals.Controls.TransitionElement TransitionPanel { get; set; }

        /// <summary>
        /// Picks the background grid in the constructor, and makes a scaling Viewbox use
        /// UniformToFill instead of the default Uniform.
        /// </summary>
        private readonly bool isBackgroundLayout;

        /// <summary>
        /// Set to the current time on every ShowLayout call.
        /// </summary>
        internal DateTime shownAt;
        internal int visibilityAttempts;

        /// <summary>
        /// Holds property packets oldest first, trimmed to 50 entries. Only SetProperty adds to it,
        /// and DispatchPackets replays it in order.
        /// </summary>
        public List<object> ReceivedPackets { get; set; } = new List<object>();

        public Dictionary<string, object> DataContextObject { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Converts packet values and method arguments to the property or parameter type they
        /// target.
        /// </summary>
        private UniversalValueConverter converter = new UniversalValueConverter();

        public RenderLayout(RenderManager renderManager, string xamlFilename, string uniqueName, bool isBackgroundLayout)
        {
            this.renderManager = renderManager;
            this.XamlFilename = xamlFilename;
            this.isBackgroundLayout = isBackgroundLayout;

            if (isBackgroundLayout) {
                Panel = renderManager.HtmlRender.BackgroundLayoutsGrid;
            }
            else {
                Panel = renderManager.HtmlRender.LayoutsGrid;
            }
            // Stays null when transitions are off, which makes ShowLayout just toggle visibility
            // in place.
            if (renderManager.CommandLineArgs.UseTransitions)
            {
                TransitionPanel = renderManager.HtmlRender.TransitionGrid;
            }

            Name = uniqueName;
            Loaded += RenderLayout_Loaded;
            Initialized += RenderLayout_Initialized;
            Unloaded += RenderLayout_Unloaded;
            // Starts hidden, so the layout is still measured and arranged, but it is not drawn
            // until ShowLayout runs.
            Visibility = Visibility.Hidden;
        }

        public override string ToString()
        {
            return $"{base.ToString()}: {XamlFilename}";
        }

        void RenderLayout_Initialized(object sender, EventArgs e)
        {

        }

        void RenderLayout_Loaded(object sender, RoutedEventArgs e)
        {

        }

        void RenderLayout_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Runs an init cycle on the control, then replays the stored property packets. Because
        /// each packet is already in the history, SetProperty does not add it again, so a replay
        /// does not grow the list.
        /// </summary>
        internal void DispatchPackets()
        {
            BeginInit();
            EndInit();

            foreach (var receivedPacket in ReceivedPackets)
            {
                if (receivedPacket is SetPropertyPacket setPropertyPacket)
                {
                    SetProperty(setPropertyPacket);
                }
                else if (receivedPacket is CallMethodPacket callMethodPacket)
                {
                    CallMethod(callMethodPacket);
                }
            }
        }

        public void SetProperty(SetPropertyPacket packet)
        {
            // Packets that arrive before LoadLayout has set Content are dropped, not stored, so
            // they cannot be replayed later.
            if (Content == null) return;

            if (!ReceivedPackets.Contains(packet))
            {
                ReceivedPackets.Add(packet);
            }

            // Drops the oldest entries, so adding a 51st packet removes the one at index 0.
            while (ReceivedPackets.Count > 50)
            {
                ReceivedPackets.RemoveAt(0);
            }

            FrameworkElement contentElement = null;

            if (!String.IsNullOrWhiteSpace(packet.Element))
            {
                // Element names are looked up in the loaded content's logical tree. An empty name
                // targets this RenderLayout itself.
                contentElement = (FrameworkElement)LogicalTreeHelper.FindLogicalNode(Content as DependencyObject, packet.Element);
            }
            else
            {
                contentElement = this;
            }

            if (contentElement == null)
            {
                renderManager.Logging.LogMessage(LogTypes.Warning, $"Change skipped, element not found {packet.LayoutName} {packet.Element} {packet.PropertyPath}: {packet.Value}");
                return;
            }

            if (String.IsNullOrWhiteSpace(packet.PropertyPath))
            {
                renderManager.Logging.LogMessage(LogTypes.Warning, $"Change skipped, no property {packet.LayoutName} {packet.Element} {packet.PropertyPath}: {packet.Value}");
                return;
            }

            Type type = contentElement.GetType();
            // PropertyPath is used as a single public property name on the element's runtime type,
            // so a dotted path will not resolve.
            PropertyInfo propertyInfo = type.GetProperty(packet.PropertyPath);

            //Change IsVisible to Visible
            if (packet.PropertyPath == "IsVisible" && packet.Value == null)
            {
                // This changes the packet object stored in the history, so a later replay sees the
                // empty string instead of null.
                packet.Value = "";
            }
            if (propertyInfo == null && packet.PropertyPath == "IsVisible")
            {
                // Falls back to Visibility only when the type has no IsVisible property. A bool is
                // mapped (true to Visible, false to Collapsed), and any other value goes to the
                // converter as is.
                propertyInfo = type.GetProperty("Visibility");
                if (packet.Value is bool b)
                {
                    packet.Value = b ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            if (propertyInfo == null)
            {
                renderManager.Logging.LogMessage(LogTypes.Warning, $"Change skipped, property not found {packet.LayoutName} {packet.Element} {packet.PropertyPath}: {packet.Value}");
                return;
            }

            var value = packet.Value;

            try
            {
                // A conversion or setter failure is caught and logged, so one bad packet does not
                // stop the other packets in a DispatchPackets replay.
                var convertedValue = converter.Convert(value, propertyInfo.PropertyType, null, CultureInfo.CurrentCulture);

                propertyInfo.SetValue(contentElement, convertedValue, BindingFlags.SetProperty, null, null, null);
            }
            catch (Exception ex) {
                renderManager.Logging.LogMessage(LogTypes.Warning, $"Change skipped {packet.LayoutName} {packet.Element} {packet.PropertyPath}: {packet.Value} {ex.ToString()}");
            }
        }

        /// <summary>
        /// Unlike SetProperty, this neither needs Content nor records the packet, so calls are not
        /// replayed. The element lookup starts at this control, not at Content.
        /// </summary>
        public void CallMethod(CallMethodPacket packet)
        {
            FrameworkElement contentElement = null;

            if (String.IsNullOrWhiteSpace(packet.Element))
            {
                contentElement = this;
            }
            else
            {
                contentElement = (FrameworkElement)LogicalTreeHelper.FindLogicalNode(this, packet.Element);
            }

            // Used only in log messages. Null arguments count as an empty list.
            var arguments = String.Join(", ", packet.Arguments ?? new object[0]);

            if (contentElement == null)
            {
                renderManager.Logging.LogMessage(LogTypes.Warning, $"Call skipped, element not found {packet.LayoutName} {packet.Element} {packet.MethodName}({arguments})");
                return;
            }

            if (String.IsNullOrWhiteSpace(packet.MethodName))
            {
                renderManager.Logging.LogMessage(LogTypes.Warning, $"Call skipped, no method {packet.LayoutName} {packet.Element} {packet.MethodName}({arguments})");
                return;
            }

            MethodInfo[] candidateMethods = contentElement.GetType().GetMethods();
            // Prefers an overload with the same name and parameter count, and otherwise takes the
            // first method with that name. For example, sending "Play" with one argument when only
            // Play() exists picks Play(), which the count check below then rejects and logs.
            MethodInfo methodInfo = Array.Find(candidateMethods, m => m.Name == packet.MethodName && m.GetParameters().Length == (packet.Arguments?.Length ?? 0))
                ?? Array.Find(candidateMethods, m => m.Name == packet.MethodName);

            if (methodInfo == null)
            {
                renderManager.Logging.LogMessage(LogTypes.Warning, $"Call skipped, method not found {packet.LayoutName} {packet.Element} {packet.MethodName}({arguments})");
                return;
            }

            ParameterInfo[] parameters = methodInfo.GetParameters();
            int argumentCount = packet.Arguments?.Length ?? 0;

            if (parameters.Length != argumentCount)
            {
                renderManager.Logging.LogMessage(LogTypes.Warning, $"Call skipped, parameter count mismatch {packet.LayoutName} {packet.Element} {packet.MethodName}({arguments}) expected {parameters.Length} got {argumentCount}");
                return;
            }

            try
            {
                var values = new object[parameters.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    // Each argument is converted to its parameter's type. Exceptions thrown inside
                    // the invoked method arrive as TargetInvocationException and are logged below.
                    values[i] = converter.Convert(packet.Arguments[i], parameters[i].ParameterType, null, CultureInfo.CurrentCulture);
                }

                methodInfo.Invoke(contentElement, values);
            }
            catch (Exception ex)
            {
                renderManager.Logging.LogMessage(LogTypes.Warning, $"Call failed {packet.LayoutName} {packet.Element} {packet.MethodName}({arguments}) {ex.ToString()}");
            }
        }

        /// <summary>
        /// A missing file returns before the control is added to its grid. A parse failure is
        /// logged, but the control is still added, with no content.
        /// </summary>
        public void LoadLayout()
        {
            renderManager.Logging.LogMessage(LogTypes.Debug, $"Load Layout {base.ToString()} filename {XamlFilename}");

            if (String.IsNullOrWhiteSpace(XamlFilename) || !File.Exists(XamlFilename))
            {
                renderManager.Logging.LogMessage(LogTypes.Error, $"Load Layout failed, Xaml file not found {XamlFilename}");
                return;
            }

            try
            {
                var element = LoadXamlElement(XamlFilename);

                // Runs over the parsed tree before it becomes Content, so list templates and media
                // controls are ready before the first render.
                setDataContext(element);

                // Explicit sizes are truncated to whole numbers. NaN (auto size) stays auto.
                Width = !double.IsNaN(element.Width) ? (int)element.Width : double.NaN;
                Height = !double.IsNaN(element.Height) ? (int)element.Height : double.NaN;

                Viewbox viewbox = null;
                // Scaling happens only when an explicit dimension differs from the configured one
                // and ScaleContent is set. For example, a 1920x1080 layout on a 1280x720 setting
                // makes this control 1280x720, and the Viewbox shrinks the content uniformly to
                // fit.
                if ((!double.IsNaN(element.Width) && (int)Width != renderManager.CommandLineArgs.Width) || (!double.IsNaN(element.Height) && (int)Height != renderManager.CommandLineArgs.Height))
                {
                    renderManager.Logging.LogMessage(LogTypes.Warning, renderManager.CommandLineArgs.ScaleContent ? "Layout Resized to fit size" : "No Layout Resized to fit size");
                    if (renderManager.CommandLineArgs.ScaleContent)
                    {
                        Width = renderManager.CommandLineArgs.Width;
                        Height = renderManager.CommandLineArgs.Height;

                        var newViewbox = new Viewbox();
                        newViewbox.Child = element;
                        viewbox = newViewbox;

                        if (isBackgroundLayout)
                        {
                            viewbox.Stretch = Stretch.UniformToFill;
                        }
                    }
                }

                Content = (object)viewbox ?? element;

                renderManager.Logging.LogMessage(LogTypes.Debug, $"Loaded Layout {base.ToString()} filename {XamlFilename}");
            }
            catch (Exception ex)
            {
                renderManager.Logging.LogMessage(LogTypes.Error, $"Load Layout failed to open Xaml file {base.ToString()} filename {XamlFilename} {ex.ToString()}");
            }


            // The check keeps repeated LoadLayout calls from adding the control to its grid twice.
            if (!Panel.Children.Contains(this)) {
                Panel.Children.Add(this);
            }
        }

        /// <summary>
        /// Builds the XAML text line by line. It removes each case-sensitive x:UID="..." attribute
        /// from its start through the next quote, drops every line containing "{{", and parses the
        /// rest. If the root is not a FrameworkElement, the cast throws, and LoadLayout catches and
        /// logs that.
        /// </summary>
        internal static FrameworkElement LoadXamlElement(String filename)
        {
            var xaml = "";
            foreach (var line in File.ReadAllLines(filename))
            {
                var line2 = line;
                int found = line.IndexOf("x:UID=\"");
                if (found >= 0)
                {
                    int found2 = line.IndexOf("\"", found + 9);
                    var uid = line.Substring(found, found2 - found + 1);

                    line2 = line.Replace(uid, "");
                }

                // Tests the original line, so a line with "{{" is dropped even when a UID was
                // removed from it.
                if (line.IndexOf("{{") >= 0)
                {
                    line2 = null; //Remove lines that still contain templating strings
                }

                if (line2 != null)
                {
                    xaml += line2 + Environment.NewLine;
                }
            }

            return (FrameworkElement)XamlReader.Parse(xaml);
        }

        /// <summary>
        /// Walks the whole logical tree recursively. Lists get their item template wrapped, and
        /// image, animated GIF and slideshow controls load their media using the layout's file
        /// path.
        /// </summary>
        void setDataContext(DependencyObject d)
        {
            //Bind UserControls
            if (d is List list)
            {
                var oldTemplate = list.ItemTemplate;

                if (oldTemplate != null)
                {
                    // The new template's content factory loads a fresh copy of the original
                    // template's content. It binds the copy's named elements to the item's
                    // properties and runs this same walk over it before returning it.
                    var newTemplate = list.ItemTemplate = TemplateGenerator.CreateDataTemplate(() =>
                    {
                        var dependencyObject = oldTemplate.LoadContent();

                        setXamlBindings(dependencyObject);
                        setDataContext(dependencyObject);

                        return dependencyObject;
                    });
                }
            }
            else if (d is ImageElement imageElement)
            {
                imageElement.loadImageXAML(XamlFilename);
            }
            else if (d is AnimatedGifElement animatedGifElement)
            {
                animatedGifElement.AnimatedGif_Load(XamlFilename);
            }
            else if (d is SlideshowElement slideshowElement)
            {
                slideshowElement.loadSlideshowXAML(XamlFilename);
            }

            // Skips logical children that are not DependencyObjects, such as plain strings.
            foreach (var child in LogicalTreeHelper.GetChildren(d))
            {
                if (child is DependencyObject dependencyChild)
                {
                    setDataContext(dependencyChild);
                }
            }
        }

        /// <summary>
        /// Binds a named element's main property to the data-context property that has the
        /// element's own name. For example, a TextBlock named Title gets Text bound to the item's
        /// Title. Unnamed elements are left alone, and the whole subtree is walked.
        /// </summary>
        void setXamlBindings(DependencyObject d)
        {
            //Bind Textblocks
            if (d is TextBlock textBlock)
            {
                if (!String.IsNullOrWhiteSpace(textBlock.Name))
                    textBlock.SetBinding(TextBlock.TextProperty, textBlock.Name);
            }
            else if (d is TextElement textElement)
            {
                if (!String.IsNullOrWhiteSpace(textElement.Name))
                    textElement.SetBinding(TextElement.TextProperty, textElement.Name);
            }
            //Bind ImageElements
            else if (d is ImageElement imageElement)
            {
                if (!String.IsNullOrWhiteSpace(imageElement.Name))
                    imageElement.SetBinding(ImageElement.FilenameProperty, imageElement.Name);
            }
            else if (d is AnimatedGifElement animatedGifElement)
            {
                if (!String.IsNullOrWhiteSpace(animatedGifElement.Name))
                    animatedGifElement.SetBinding(AnimatedGifElement.FilenameProperty, animatedGifElement.Name);
            }

            foreach (var child in LogicalTreeHelper.GetChildren(d))
            {
                if (child is DependencyObject dependencyChild)
                {
                    setXamlBindings(dependencyChild);
                }
            }
        }

        public void ShowLayout()
        {
            // Sleeps on the calling thread only for delays from 1 to 1000 ms. Values outside that
            // range mean no delay.
            if (renderManager.CommandLineArgs.ShowLayoutDelay > 0 && renderManager.CommandLineArgs.ShowLayoutDelay <= 1000)
            {
                Thread.Sleep(renderManager.CommandLineArgs.ShowLayoutDelay);
            }

            renderManager.ElementCurrentlyTransitioning = this;
            shownAt = DateTime.Now;

            if (TransitionPanel != null)
            {
                // A WPF element can have only one logical parent, so it must leave the grid before
                // it becomes the transition element's content.
                Panel.Children.Remove(this);
                Visibility = Visibility.Visible;
                TransitionPanel.Content = this;
            }
            else
            {
                Visibility = Visibility.Visible;
            }

            renderManager.Logging.LogMessage(LogTypes.Debug, $"Show Layout {base.ToString()}");
        }

        public void UnloadLayout()
        {
            //Remove FrameworkElement
            Panel.Children.Remove(this);

            // Only removes the control from its grid. Its content and packet history stay in
            // place.
            renderManager.Logging.LogMessage(LogTypes.Debug, $"Unload Layout {base.ToString()} from {Panel.Name}");
        }

        /// <summary>
        /// Copies each key/value pair into an ExpandoObject, so bindings by name resolve against
        /// its dynamic members. The previous DataContext is replaced as a whole.
        /// </summary>
        internal void ApplyDataContextPacket(SetDataContextPropertyPacket packet)
        {
            var exandoObject = new ExpandoObject();

            var diction = (ICollection<KeyValuePair<string, object>>)exandoObject;

            foreach (var kvp in packet.DataContext)
            {
                diction.Add(kvp);
            }

            DataContext = exandoObject;
        }
    }
}

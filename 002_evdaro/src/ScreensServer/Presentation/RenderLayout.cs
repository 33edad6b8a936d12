/*
 * Loads a XAML layout file into a WPF content control that sits in one of the render window's
 * grids, shows and hides it with optional In and Out storyboards, and applies property and method
 * packets to its named elements by reflection. LoadLayout reads the file through parseXamlFile,
 * which edits namespace lines before XamlReader parses them. attachTemplates then walks the tree
 * and wraps list item templates so that named elements bind by their own names, and the
 * storyboards are looked up last. ShowLayout and UnloadLayout move State towards Shown and
 * Unloaded, and when animations exist the storyboard Completed handlers finish each step.
 * SetProperty records up to 50 packets, so that a reload queued by QueueLayoutUpdate, which waits
 * 200 ms on a task and then runs on the dispatcher, can load, show and replay them onto the fresh
 * element tree.
 */
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.Logging;
using evdaro.Wpf;
using Screens.Exchange;
using Screens.Exchange.Packets;
using Screens.Exchange.UserControls;
using ScreensInternals.Localization;
using ScreensServer.Options;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Transitionals.Controls;
using Strings = ScreensInternals.Localization.Strings;

namespace ScreensServer.Presentation
{
    public partial class RenderLayout : ContentControl
    {
        /// <summary>
        /// Supplies the render window grids, settings and log used by every step; it is set once in
        /// the constructor.
        /// </summary>
        private RenderManager _manager;
        /// <summary>
        /// Path of the XAML file read by LoadLayout; it is also handed to image elements found in
        /// the tree and shown by ToString.
        /// </summary>
        public string XamlFilename;
        /// <summary>
        /// Grid the layout is placed in while loaded; a layout with a transition element leaves it
        /// when doOpShowLayout moves the layout into TransitionPanel.
        /// </summary>
        Panel _panel;
        public Panel Panel { get { return this._panel; } set { this._panel = value; } }
        /// <summary>
        /// Stays null for background layouts and when transitions are off; when set, LoadLayout,
        /// doOpShowLayout and finishUnloadingLayout go through its Content instead of only Panel.
        /// </summary>
        TransitionElement _transitionPanel;
        public TransitionElement TransitionPanel { get { return this._transitionPanel; } set { this._transitionPanel = value; } }
        /// <summary>
        /// Selects BackgroundLayoutsGrid in the constructor and UniformToFill stretching when a
        /// mismatched layout is scaled.
        /// </summary>
        readonly bool _isBackgroundLayout;
        LayoutStates _state;
        public LayoutStates State { get { return this._state; } set { this._state = value; } }
        /// <summary>
        /// Set to the current time each time ShowLayout runs.
        /// </summary>
        internal DateTime _scheduleTime;
        internal int _scheduleIndex;
        Dictionary<string, object> _dataContextObject = new Dictionary<string, object>();
        /// <summary>
        /// Converts packet values to target property and parameter types, always with the invariant
        /// culture.
        /// </summary>
        UniversalValueConverter _uvc = new UniversalValueConverter();
        /// <summary>
        /// Create a new instance of this object
        /// </summary>
        /// <param name="renderManager">The RenderManager instance on which this layout resides.</param>
        /// <param name="xamlFilename">The filename.xaml that defines the layout.</param>
        /// <param name="uniqueName">The Timing Element Name associated with this layout. This will be assigned to the Name property of the Render Layout and is what is referenced by Scene Groups and "Previous Layout" options.</param>
        /// <param name="isBackgroundLayout">True if this is a background layout. Background layouts will load first.</param>
        public RenderLayout(RenderManager renderManager, string xamlFilename, string uniqueName, bool isBackgroundLayout)
        {
            // Only non-background layouts can get a transition element; with UseTransition on,
            // Panel stays LayoutsGrid and TransitionGrid is added as TransitionPanel.
            this._manager = renderManager;
            this.XamlFilename = xamlFilename;
            this._isBackgroundLayout = isBackgroundLayout;
            if (isBackgroundLayout)
            {
                this.Panel = renderManager.RenderWindow.BackgroundLayoutsGrid;
            }
            else
            {
                this.Panel = renderManager.RenderWindow.LayoutsGrid;
                if (renderManager.Settings.UseTransition)
                    this.TransitionPanel = renderManager.RenderWindow.TransitionGrid;
                else
                    this.Panel = renderManager.RenderWindow.LayoutsGrid;
            }
            this.Name = uniqueName;
            this.Loaded += RenderLayout_Loaded;
            this.Initialized += RenderLayout_Initialized;
            this.Unloaded += RenderLayout_Unloaded;
            // Starts hidden, and doOpShowLayout makes it visible, so a loaded layout can be
            // attached to its grid without appearing yet.
            this.Visibility = Visibility.Hidden;
        }

        public override string ToString()
        {
            // For a layout named Results loaded from results.xaml this gives the text "Results
            // (results.xaml)".
            return this.Name + " (" + this.XamlFilename + ")";
        }

        void RenderLayout_Initialized(object sender, EventArgs e)
        {
        }

        void RenderLayout_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void RenderLayout_Unloaded(object sender, RoutedEventArgs e)
        {
            // Nothing to do here.
        }

        /// <summary>
        /// Holds the most recent SetPropertyPacket objects, at most 50, in arrival order;
        /// reloadLayout replays them after a reload and also replays any CallMethodPacket found in
        /// the list.
        /// </summary>
        List<Object> _receivedPackets = new List<Object>();
        public List<Object> ReceivedPackets { get { return this._receivedPackets; } set { this._receivedPackets = value; } }
        /// <summary>
        /// Non-null while a queued reload is pending or running; _loadLayoutTaskMethod clears it
        /// after the reload.
        /// </summary>
        Task _loadLayoutTask;
        /// <summary>
        /// Queue a layout update. Bunches a number of LoadLayout requests that happen close together.
        /// </summary>
        internal void QueueLayoutUpdate()
        {
            // A reload that is already waiting absorbs this request: three calls within the 200 ms
            // wait give a single reload, while a call made after the task clears the field starts
            // a new one.
            if (this._loadLayoutTask != null)
                return;
            
            this._loadLayoutTask = new Task(_loadLayoutTaskMethod);
            this._loadLayoutTask.Start();
        }

        /// <summary>
        /// Actually loads the layout. If QueueLayoutUpdate is called, this will only be called a little while later.
        /// </summary>
        public void LoadLayout()
        {
            this._manager.Log.Log(LogTypes.Information, Strings.LoadingLayout.Format(this.Name, XamlFilename));

            // Try to find the xaml file from the filename given.
            if (!string.IsNullOrEmpty(this.XamlFilename) && File.Exists(this.XamlFilename))
            {
                // A parse failure is logged, and the layout is still attached and marked Loaded
                // below; Content then keeps whatever it held before.
                try
                {
                    FrameworkElement elem = parseXamlFile(this.XamlFilename);
                    attachTemplates(elem);

                    // Casting to int drops fractions, so a root 1280.5 wide gives a Width of 1280;
                    // NaN (no size in the XAML) keeps the layout auto-sized.
                    this.Width = double.IsNaN(elem.Width) ? double.NaN : (int)elem.Width;
                    this.Height = double.IsNaN(elem.Height) ? double.NaN : (int)elem.Height;

                    Viewbox viewBox = null;
                    // Only a size given in the XAML is compared with the render grid: for a
                    // 1280x720 layout on a 1920x1080 grid the sizes differ and the warning is
                    // logged, while a root with no Width or Height never triggers it.
                    if ((!double.IsNaN(elem.Width) && (int)this.Width != _manager.RenderWindow.RenderGrid.Width) ||
                        (!double.IsNaN(elem.Height) && (int)this.Height != _manager.RenderWindow.RenderGrid.Height))
                    {
                        _manager.Log.Log(LogTypes.Warning, _manager.Settings.ScaleLayouts ? Strings.RenderScreenDimensionsDoNotMatchScaling : Strings.RenderScreenDimensionsDoNotMatchNoScaling);

                        if (_manager.Settings.ScaleLayouts)
                        {
                            // The originally-specified width and height of the layout do not match the RenderWindow width/height,
                            // so apply a zoom effect. We're rendering the layout on a scaled rendering screen and want to have it appear the same size.
                            this.Width = _manager.Settings.RenderScreenWidth;
                            this.Height = _manager.Settings.RenderScreenHeight;

                            // The control takes the render screen size and the Viewbox stretches
                            // the element to it, uniformly by default, or with UniformToFill for
                            // background layouts, which fills the whole area and crops any
                            // overflow.
                            viewBox = new Viewbox() { Child = elem };
                            if (_isBackgroundLayout)
                                viewBox.Stretch = Stretch.UniformToFill;
                        }
                    }
                    // Without scaling, a mismatched layout keeps its own size and the element is
                    // shown unwrapped.
                    this.Content = viewBox != null ? viewBox : elem;
                    _manager.Log.Log(LogTypes.Information, Strings.LayoutLoaded.Format(this.Name, XamlFilename));
                }
                catch (Exception ex)
                {
                    _manager.Log.Log(Strings.LayoutNotLoadedError.Format(this.Name, XamlFilename, ex.Message), ex);
                }

                // An element can have only one logical parent, so with transitions the layout goes
                // into the transition element's Content and is not added to Panel; the checks keep
                // a reload from attaching it twice.
                if (this.TransitionPanel != null)
                {
                    if (this.TransitionPanel.Content as RenderLayout != this)
                        this.TransitionPanel.Content = this;
                }
                else if (!Panel.Children.Contains(this))
                    Panel.Children.Add(this);

                // Runs after Content is set, because the storyboards are looked up as resources of
                // the new root element.
                fetchStoryboards();
                State = LayoutStates.Loaded;
            }
            else
                _manager.Log.Log(LogTypes.Error, Strings.LayoutDoesNotExist.Format(XamlFilename));
        }

        private void fetchStoryboards()
        {
            // Each load parses a fresh tree, so these are new storyboard objects with their own
            // Completed subscriptions; a missing resource leaves the property null and sends
            // ShowLayout and UnloadLayout down their immediate paths.
            StoryboardIn = (Content as FrameworkElement)?.TryFindResource(ANIMATION_STORYBOARD_IN_NAME) as Storyboard;
            if (StoryboardIn != null)
                StoryboardIn.Completed += StoryboardIn_Completed;
            StoryboardOut = (Content as FrameworkElement)?.TryFindResource(ANIMATION_STORYBOARD_OUT_NAME) as Storyboard;
            if (StoryboardOut != null)
                StoryboardOut.Completed += StoryboardOut_Completed;
        }

        void StoryboardIn_Completed(object sender, EventArgs e)
        {
            StoryboardIn.Completed -= StoryboardOut_Completed;
            // The layout counts as Shown only once the In animation has ended.
            State = LayoutStates.Shown;
        }

        void StoryboardOut_Completed(object sender, EventArgs e)
        {
            StoryboardOut.Completed -= StoryboardOut_Completed;
            // The layout leaves the panel only after the Out animation has played to its end.
            finishUnloadingLayout();
        }

        /// <summary>
        /// Reads the xaml file, adjusts its namespace references and parses it.
        /// </summary>
        static internal FrameworkElement parseXamlFile(string xamlFilename)
        {
            // Each line goes through the three edits below and is joined back using the platform
            // newline.
            string xamlString = "";

            foreach (string line in System.IO.File.ReadAllLines(xamlFilename))
            {
                string line2 = line;

                // Remove lines that contains the "sdGeneric" xaml namespace reference.
                int i = line.IndexOf("xmlns:sdGeneric");
                if (i >= 0)
                {
                    int start = i;
                    // end is the quote that closes the attribute value: in xmlns:sdGeneric="abc"
                    // the first search finds the opening quote and the second finds the closing
                    // one, so the whole attribute, from its name to that quote, is removed from
                    // the line.
                    int end = line.IndexOf("\"", line.IndexOf("\"", start) + 1);
                    string replace = line.Substring(start, end - start + 1);
                    line2 = line.Replace(replace, "");
                }

                // Skip settings that set the AvalonDock.Layout.LayoutAnchorable.AutoHideWidth.
                if (line.IndexOf("AvalonDock.Layout.LayoutAnchorable.AutoHideWidth") >= 0)
                {
                    // A null line is left out entirely when the string is built.
                    line2 = null;
                }

                // Replace the ScreensClient xaml namespace reference with the local one
                var componentDllName = typeof(Screens.Exchange.UserControls.ClockElement).Assembly.GetName().Name;
                // The pattern captures as ID the dotted name after clr-namespace:. When that name
                // differs from the name of the assembly holding ClockElement, the matched text is
                // replaced so the XAML refers to Screens.Exchange.UserControls in that local
                // assembly. The replacement works on the unedited line.
                Match m = _regex.Match(line);
                if (m != null && m.Success && m.Groups["ID"].Value != componentDllName)
                {
                    line2 = System.Text.RegularExpressions.Regex.Replace(line, REGEX_COMPONENTS, "clr-namespace:Screens.Exchange.UserControls;assembly=" + componentDllName + "\"");
                }

                if (line2 != null)
                    xamlString += line2 + System.Environment.NewLine;
            }

            // XamlReader.Parse throws on invalid XAML, and the cast throws if the root is not a
            // FrameworkElement; LoadLayout catches both and logs them.
            return (FrameworkElement)XamlReader.Parse(xamlString);
        }

        /// <summary>
        /// Loops through all objects and attaches data templates for those that have bindings set.
        /// </summary>
        void attachTemplates(DependencyObject dependencyObject)
        {
            RenderLayout fieldThis = this;

            // For list elements with item templates, attach templates.
            if (dependencyObject is Screens.Exchange.UserControls.List)
            {
                Screens.Exchange.UserControls.List l = dependencyObject as Screens.Exchange.UserControls.List;
                if (l != null && l.ItemTemplate != null)
                {
                    // The original template is kept only as the source of content; the list gets a
                    // generated template whose factory runs once for each created item.
                    var xamlTemplate = l.ItemTemplate;

                    DataTemplate template = TemplateGenerator.CreateDataTemplate(() =>
                    {
                        try
                        {
                            // Each item gets its own copy of the template content; named text and
                            // image elements inside it are bound by name to the item, and nested
                            // lists get the same treatment.
                            DependencyObject newContent = xamlTemplate.LoadContent();
                            attachBindingsAndRecurse(newContent);
                            attachTemplates(newContent);
                            return newContent;
                        }
                        catch (XamlParseException ex)
                        {
                            fieldThis._manager.Log.Log("Error parsing List Template XAML: " + ex.Message, ex);
                        }
                        catch (Exception ex)
                        {
                            fieldThis._manager.Log.Log("Error parsing List Template XAML: " + ex.Message, ex);
                        }
                        // A template that cannot be loaded is logged, and null is returned as the
                        // item's content.
                        return null;
                    });
                    l.ItemTemplate = template;
                }
            }
            else if (dependencyObject is ImageElement)
            {
                ImageElement i = dependencyObject as ImageElement;
                // These image-type elements receive the path of this layout's XAML file.
                i.XamlFilename = fieldThis.XamlFilename;
            }
            else if (dependencyObject is AnimatedGifElement)
            {
                AnimatedGifElement i = dependencyObject as AnimatedGifElement;
                i.XamlFilename = fieldThis.XamlFilename;
            }
            else if (dependencyObject is SlideshowElement)
            {
                SlideshowElement i = dependencyObject as SlideshowElement;
                i.XamlFilename = fieldThis.XamlFilename;
            }
            else if (dependencyObject is Image)
            {
                Image img = dependencyObject as Image;
                if (img != null)
                {
                    // Only a plain Image that has no Source but does have a Tag is given a
                    // picture, with the Tag read as a path relative to the working directory.
                    if (img.Source == null && img.Tag != null)
                    {
                        try
                        {
                            // The trailing separator makes the directory the base folder: with a
                            // working directory ending in app, a Tag of images/logo.png resolves
                            // to app/images/logo.png, whereas without it the last folder would be
                            // replaced. Any failure leaves the image empty.
                            img.Source = new BitmapImage(new Uri(new Uri(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar), img.Tag.ToString()));
                        }
                        catch (Exception) { }
                    }
                }
            }

            // Recurses through the whole logical tree; children that are not DependencyObjects,
            // such as plain strings, are skipped.
            foreach (object obj in LogicalTreeHelper.GetChildren(dependencyObject))
            {
                if (!(obj is DependencyObject))
                    continue;

                attachTemplates((obj as DependencyObject));
            }
        }

        /// <summary>
        /// Loops through all framework elements and sets their binding paths if in the form of {Binding X} where X is the name of the element.
        /// </summary>
        void attachBindingsAndRecurse(DependencyObject dependencyObject)
        {
            // A named element's own name becomes its binding path: a TextBlock named Rider shows
            // the Rider value of its data context, which inside a list template is the item.
            if (dependencyObject is TextBlock)
            {
                TextBlock t = dependencyObject as TextBlock;
                if (!string.IsNullOrEmpty(t.Name))
                    t.SetBinding(TextBlock.TextProperty, t.Name);
            }
            else if (dependencyObject is Screens.Exchange.UserControls.TextElement)
            {
                Screens.Exchange.UserControls.TextElement t = dependencyObject as Screens.Exchange.UserControls.TextElement;
                if (!string.IsNullOrEmpty(t.Name))
                    t.SetBinding(Screens.Exchange.UserControls.TextElement.TextProperty, t.Name);
            }
            else if (dependencyObject is ImageElement)
            {
                ImageElement t = dependencyObject as ImageElement;
                if (!string.IsNullOrEmpty(t.Name))
                    t.SetBinding(ImageElement.FilenameProperty, t.Name);
            }
            else if (dependencyObject is AnimatedGifElement)
            {
                AnimatedGifElement t = dependencyObject as AnimatedGifElement;
                if (!string.IsNullOrEmpty(t.Name))
                    t.SetBinding(AnimatedGifElement.FilenameProperty, t.Name);
            }

            // Every named element is bound however deep it sits, and an element with no name is
            // left as it is.
            foreach (object obj in LogicalTreeHelper.GetChildren(dependencyObject))
            {
                if (!(obj is DependencyObject))
                    continue;

                var d = (obj as DependencyObject);
                attachBindingsAndRecurse(d);
            }
        }

        public void ShowLayout()
        {
            // Delays outside 1 to 1000 ms are ignored; the wait blocks the calling thread, which
            // after a queued reload is the dispatcher thread.
            if (_manager.Settings.ShowDelay > 0 && _manager.Settings.ShowDelay <= 1000)
                Thread.Sleep(_manager.Settings.ShowDelay);

            // Marks this as the manager's current layout before any animation starts.
            _manager.CurrentLayout = this;
            _scheduleTime = DateTime.Now;
            CountFinished = 0;

            // Apply the storyboard.
            if (StoryboardIn != null)
            {
                // A layout that is already Shown does not replay its In animation; otherwise State
                // becomes Shown when the animation completes.
                if (State != LayoutStates.Shown)
                {
                    _manager.Log.Log(LogTypes.Information, Strings.LayoutShowingWithAnimation.Format(this.Name));
                    StoryboardIn.Begin();
                }
            }
            else
                State = LayoutStates.Shown;

            // Remove it from the old panel, add to the new.
            doOpShowLayout();
        }

        void doOpShowLayout()
        {
            if (this.TransitionPanel != null)
            {
                // The element must leave Panel before it can become the transition element's
                // Content, since WPF allows only one logical parent.
                this.Panel.Children.Remove(this);
                this.Visibility = Visibility.Visible;
                TransitionPanel.Content = this;
            }
            else
                this.Visibility = Visibility.Visible;

            this._manager.Log.Log(LogTypes.Information, Strings.LayoutShown.Format(this.Name));
        }

        public void UnloadLayout()
        {
            if (StoryboardOut != null)
            {
                // Relies on the declaration order of LayoutStates: any state ordered after Hiding
                // returns without change, and all others set Hiding and begin the Out animation.
                if (State > LayoutStates.Hiding)
                    return;
                State = LayoutStates.Hiding;
                _manager.Log.Log(LogTypes.Information, Strings.LayoutUnloadingWithAnimation.Format(this.Name, Panel.Name));
                StoryboardOut.Begin();
            }
            else
                finishUnloadingLayout();
        }

        void finishUnloadingLayout()
        {
            // Remove layout from panel
            this.Panel.Children.Remove(this);
            // The transition element is cleared only if it still shows this layout, so a layout
            // that has since replaced it stays on screen.
            TransitionElement t = TransitionPanel;
            if (t != null && t.Content == this)
                TransitionPanel.Content = null;

            State = LayoutStates.Unloaded;
            _manager.Log.Log(LogTypes.Information, Strings.LayoutUnloaded.Format(this.Name, Panel.Name));
        }

        public Dictionary<string, object> DataContextObject { get { return this._dataContextObject; } set { this._dataContextObject = value; } }

        public Storyboard StoryboardIn { get; private set; }
        public Storyboard StoryboardOut { get; private set; }
        internal void OnSetDataContextPropertySocketPacketReceived(SetDataContextPropertyPacket packet)
        {
            // Keys from the packet become dynamic members of an ExpandoObject, which WPF bindings
            // resolve by name; each packet replaces the whole DataContext, so keys missing from
            // the latest packet are no longer available.
            var dict = new ExpandoObject();
            ICollection<KeyValuePair<string, object>> collection = dict;
            foreach (var item in packet.Dictionary)
            {
                collection.Add(item);
            }
            DataContext = dict;
        }

        /// <summary>
        /// Calls one or more methods or properties as specified in the Packet object.
        /// </summary>
        public void SetProperty(SetPropertyPacket packet)
        {
            // Packets that arrive before any content has loaded are dropped and are not recorded
            // for replay.
            if (this.Content == null)
                return;

            // Replays from reloadLayout pass packets that are already in the list, so nothing is
            // added while that loop enumerates it; each new packet pushes out the oldest once
            // there are more than 50.
            if (!ReceivedPackets.Contains(packet))
            {
                ReceivedPackets.Add(packet);
                while (ReceivedPackets.Count > 50)
                    ReceivedPackets.RemoveAt(0);
            }

            FrameworkElement element = null;
            // An empty element name addresses the layout control itself.
            if (!string.IsNullOrEmpty(packet.ElementName))
            {
                // A name with a dot targets a group: all dots are removed and every element whose
                // name starts with the rest is set, so Lap. reaches Lap1, Lap2 and LapTime.
                if (packet.ElementName.Contains("."))
                {
                    var name = packet.ElementName.Replace(".", "");
                    foreach (var e in _findElementsStartingWith(Content as DependencyObject, name))
                        setPropertyOnElement(packet, e);
                    return;
                }
                try
                {
                    // A lookup that throws, including a found node that is not a FrameworkElement,
                    // leaves element null, which setPropertyOnElement logs as a missing element.
                    element = (FrameworkElement)LogicalTreeHelper.FindLogicalNode(Content as DependencyObject, packet.ElementName);
                }
                catch (Exception)
                {
                }
            }
            else
                element = this;
            setPropertyOnElement(packet, element);
        }

        /// <summary>
        /// Searches depth-first through the logical tree, parents before their children; the
        /// starting object itself is not tested, and the search does not go below children that are
        /// not FrameworkElements.
        /// </summary>
        List<FrameworkElement> _findElementsStartingWith(DependencyObject dependencyObject, string name)
        {
            List<FrameworkElement> returnList = new List<FrameworkElement>();
            foreach (object obj in LogicalTreeHelper.GetChildren(dependencyObject))
            {
                FrameworkElement elem = obj as FrameworkElement;
                if (elem == null)
                    continue;

                if (elem.Name != null)
                    if (elem.Name.StartsWith(name))
                        returnList.Add(elem);

                returnList.AddRange(_findElementsStartingWith(elem, name));
            }
            return returnList;
        }

        /// <summary>
        /// Finds the specified element in the layout and sets its properties as specified.
        /// </summary>
        void setPropertyOnElement(SetPropertyPacket packet, FrameworkElement element)
        {
            if (element != null)
            {
                if (string.IsNullOrEmpty(packet.PropertyName))
                {
                    this._manager.Log.Log(LogTypes.Warning, Strings.UnableToSetPropertyPropertyNameNull.Format(packet.LayoutName, packet.ElementName, packet.PropertyName, packet.Value));
                    return;
                }

                System.Type type = element.GetType();
                PropertyInfo prop = type.GetProperty(packet.PropertyName);
                // A null Visibility value is passed to the converter as an empty string.
                if (packet.PropertyName == "Visibility" && packet.Value == null)
                    packet.Value = "";
                // An IsVisible value is applied to the Visibility property.
                if (prop == null && packet.PropertyName == "IsVisible")
                {
                    // When the element type has no IsVisible property, the value goes to
                    // Visibility instead, with true mapped to Visible and false to Collapsed; any
                    // other value is left for the converter.
                    prop = type.GetProperty("Visibility");
                    if (packet.Value is bool)
                    {
                        var v = (bool)packet.Value;
                        packet.Value = v ? Visibility.Visible : Visibility.Collapsed;
                    }
                }

                if (prop != null)
                {
                    object rtnValue = packet.Value;
                    try
                    {
                        // Conversion and assignment share one try, so an unconvertible value and a
                        // setter that throws both log the incompatible-types warning.
                        object converted = _uvc.Convert(rtnValue, prop.PropertyType, null, CultureInfo.InvariantCulture);
                        if (converted is evdaro.Competition.Precision)
                        {
                            evdaro.Competition.Precision prec = (evdaro.Competition.Precision)converted;
                            // A converted Precision is cast to TimePrecision only when the
                            // property has that type.
                            if (prop.PropertyType == typeof(TimePrecision))
                                converted = (TimePrecision)prec;
                        }
                        prop.SetValue(element, converted, BindingFlags.SetProperty, null, null, null);
                    }
                    catch (Exception ex)
                    {
                        this._manager.Log.Log(LogTypes.Warning, Strings.UnableToSetPropertyTypesIncompatible.Format(packet.LayoutName, packet.ElementName, packet.PropertyName, packet.Value, ex.Message));
                    }
                    return;
                }

                this._manager.Log.Log(LogTypes.Warning, Strings.UnableToSetPropertyPropertyDoesNotExist.Format(packet.LayoutName, packet.ElementName, packet.PropertyName, packet.Value));

                return;
            }

            this._manager.Log.Log(LogTypes.Warning, Strings.UnableToSetPropertyElementDoesNotExist.Format(packet.LayoutName, packet.ElementName, packet.PropertyName, packet.Value));
        }

        public void CallMethod(CallMethodPacket packet)
        {
            // Try to find the FrameworkElement for the given ElementName.
            FrameworkElement element = string.IsNullOrEmpty(packet.ElementName) ? this : (FrameworkElement)LogicalTreeHelper.FindLogicalNode(this, packet.ElementName);

            if (element == null)
            {
                this._manager.Log.Log(LogTypes.Warning, Strings.UnableToCallMethodElementDoesNotExist.Format(packet.LayoutName, packet.ElementName, packet.MethodName, string.Join(", ", packet.Values ?? new object[] { })));
                return;
            }

            if (string.IsNullOrEmpty(packet.MethodName))
            {
                this._manager.Log.Log(LogTypes.Warning, Strings.UnableToCallMethodMethodNull.Format(packet.LayoutName, packet.ElementName, packet.MethodName, string.Join(", ", packet.Values ?? new object[] { })));
                return;
            }

            // Several public methods may share the name (SetValue of every element): the one that
            // takes as many values as the packet carries is called.
            int valueCount = packet.Values?.Length ?? 0;
            // OrderBy is stable, so among equal matches the first in GetMethods order wins; when
            // no overload has the right size, the first one found is taken and then rejected by
            // the count check below.
            MethodInfo method = element.GetType().GetMethods().Where(m => m.Name == packet.MethodName).OrderBy(m => m.GetParameters().Length == valueCount ? 0 : 1).FirstOrDefault();
            if (method == null)
            {
                this._manager.Log.Log(LogTypes.Warning, Strings.UnableToCallMethodMethodDoesNotExist.Format(packet.LayoutName, packet.ElementName, packet.MethodName, string.Join(", ", packet.Values ?? new object[] { })));
                return;
            }

            // Check if the number of parameters is the same for the method and the packet.
            ParameterInfo[] pars = method.GetParameters();
            // Null Values counts as zero, so a parameterless method is called with an empty array
            // and Values is never read.
            if (pars.Length == (packet.Values?.Length ?? 0))
            {
                try
                {
                    object[] convertedObjects = new object[pars.Length];
                    for (int i = 0; i < convertedObjects.Length; i++)
                    {
                        var par = pars[i];
                        var obj = packet.Values[i];
                        // Each value is converted to its parameter's type in order; a conversion
                        // failure or an exception from the method itself is logged, and the call
                        // is abandoned.
                        object converted = _uvc.Convert(obj, par.ParameterType, null, CultureInfo.InvariantCulture);
                        convertedObjects[i] = converted;
                    }
                    method.Invoke(element, convertedObjects);
                }
                catch (Exception ex)
                {
                    this._manager.Log.Log(LogTypes.Warning, Strings.UnableToCallMethodTypesIncompatible.Format(packet.LayoutName, packet.ElementName, packet.MethodName, string.Join(", ", packet.Values ?? new object[] { }), ex.Message));
                }
                return;
            }

            this._manager.Log.Log(LogTypes.Warning, Strings.UnableToCallMethodParameterCountInvalid.Format(packet.LayoutName, packet.ElementName, packet.MethodName, string.Join(", ", packet.Values ?? new object[] { }), pars.Length, packet.Values?.Length ?? 0));
        }

        /// <summary>
        /// Declared before _regex because static fields initialize in textual order; otherwise
        /// _regex would be built from a null pattern.
        /// </summary>
        static string REGEX_COMPONENTS = @"[\w\.]+;\s*clr-namespace:(?<ID>[\w\.]+)";
        static Regex _regex = new Regex(REGEX_COMPONENTS);

        /// <summary>
        /// The method that will be called in a separate thread. Calls the LoadLayout method.
        /// </summary>
        void _loadLayoutTaskMethod()
        {
            // This wait is what gathers requests, since QueueLayoutUpdate ignores calls while the
            // task exists. Invoke runs the reload on the UI thread and waits for it, so the field
            // is cleared only after the reload ends.
            Thread.Sleep(200);
            this.Dispatcher.Invoke(new Action(reloadLayout));
            this._loadLayoutTask = null;
        }

        /// <summary>
        /// Loads and shows the layout, then applies all received packets again.
        /// </summary>
        void reloadLayout()
        {
            // The new tree replaces the old one, so packets received earlier are applied again,
            // and any CallMethod packets in the list run again as well.
            LoadLayout();
            ShowLayout();

            foreach (object packet in ReceivedPackets)
            {
                SetPropertyPacket setPropertyPacket = packet as SetPropertyPacket;
                if (setPropertyPacket != null)
                {
                    SetProperty(setPropertyPacket);
                    continue;
                }

                CallMethodPacket callMethodPacket = packet as CallMethodPacket;
                if (callMethodPacket != null)
                    CallMethod(callMethodPacket);
            }
        }
    }
}

/*
 * Hosts the WPF render window that shows XAML layouts and routes client commands to those layouts.
 * The constructor only builds the client channels and the sequence runner. Start then prepares the
 * working directory, window, styles, file watcher, background and startup layouts, and optional
 * NDI or Decklink outputs, and only after that opens the client connections. Every lookup by name
 * reads the window's grids afresh, so the grids themselves are the only record of which layouts
 * are loaded. Packets that name a layout go to that layout; packets with no layout name are sent
 * to many layouts. Stop expects Start to have run, because Start creates the window and the
 * watcher that Stop tears down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Markup;
using Unosquare.FFME;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using evdaro.Logging;
using evdaro.Assorted;
using Screens.Exchange.Packets;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Linq;
using Screens.Exchange.UserControls;
using ScreensServer.Communication;
using ScreensInternals.Localization;
using Screens.Exchange;

namespace ScreensServer.Presentation
{
    public class RenderManager : IRenderManager
    {
        /// <summary>
        /// Start changes this object in place: it applies size defaults and replaces a missing or
        /// nonexistent working directory, so later readers see the corrected values.
        /// </summary>
        private RenderManagerSettings settings;
        private Logging log;
        private RenderLayout currentLayout;
        private SequenceDispatcher sequenceDispatcher;
        private FileSystemWatcher watcher;
        internal Dispatcher dispatcher;

        private ClientsCommunication clientsCommunication;
        private TextClientsCommunication textClientsCommunication;

        /// <summary>
        /// True when either base directory path contains "alge", ignoring case; Start uses it to
        /// pick a different default layout and screen size.
        /// </summary>
        private bool isAlgeVersion;

        private RenderWindow renderWindow;

        public RenderManagerSettings Settings { get => settings; set => settings = value; }
        public Logging Log { get => log; set => log = value; }
        public RenderLayout CurrentLayout { get => currentLayout; set => currentLayout = value; }
        public SequenceDispatcher SequenceDispatcher { get => sequenceDispatcher; set => sequenceDispatcher = value; }
        public ClientsCommunication ClientsCommunication { get => clientsCommunication; set => clientsCommunication = value; }
        public TextClientsCommunication TextClientsCommunication { get => textClientsCommunication; set => textClientsCommunication = value; }
        public bool IsAlgeVersion { get => isAlgeVersion; set => isAlgeVersion = value; }
        /// <summary>
        /// Static, so once any RenderManager is constructed it reads false for the whole process.
        /// </summary>
        public static bool IsDesignMode { get; set; } = true;
        public Dispatcher Dispatcher => dispatcher;
        public void Invoke(Action action) => dispatcher.Invoke(action);

        /// <summary>
        /// Resolved full paths of the style files from the last ReloadStyles, which OnChanged
        /// compares against changed file paths.
        /// </summary>
        private List<string> loadedStyles = new List<string>();

        public RenderManager(Dispatcher dispatcher, RenderManagerSettings settings, Logging log = null)
        {
            // The network channels are only constructed here; they don't connect until Start calls
            // Connect.
            IsDesignMode = false;

            this.dispatcher = dispatcher;
            Settings = settings;
            Log = log ?? Logging.DefaultLogging;
            ClientsCommunication = new ClientsCommunication(this, dispatcher, settings.ScreensClientPort);
            TextClientsCommunication = new TextClientsCommunication(this, dispatcher, settings.TextClientPort);

            IsAlgeVersion = AppDomain.CurrentDomain.BaseDirectory.ToLower().Contains("alge") || AppContext.BaseDirectory.ToLower().Contains("alge");

            SequenceDispatcher = new SequenceDispatcher(this);

            // Points the FFME media library at the configured FFmpeg binaries before any layout
            // can create media elements.
            Library.FFmpegDirectory = Settings.FfmpegPath;
        }

        private void InitializeWatcher()
        {
            watcher = new FileSystemWatcher();
            // Watches the parent of the working directory, with subdirectories: "C:\Shows\Main"
            // gives "C:\Shows", but "C:\Shows\Main\" gives "C:\Shows\Main" because of the trailing
            // separator.
            watcher.Path = Path.GetDirectoryName(Settings.WorkingDirectory);
            watcher.Filter = "*layout.xaml";
            watcher.IncludeSubdirectories = true;
            // Raises the events on the WPF dispatcher thread, so OnChanged can touch layouts and
            // window resources directly.
            watcher.SynchronizingObject = new evdaro.Wpf.SynchronizeInvokeWrapper(dispatcher);
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite;
            watcher.Changed += OnChanged;
            watcher.Renamed += OnChanged;
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// For a rename, FullPath is the new name, so a layout is only matched if its file now has
        /// the name it was loaded with.
        /// </summary>
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            Log.Log(Strings.ProjectFileChanged.Format(e.Name), false);

            bool affected = false;
            // Paths are compared without case; each matching layout queues its own update, which
            // can be more than one layout when several were loaded from the same file.
            foreach (RenderLayout layout in Layouts.Where(x => string.Equals(x.XamlFilename, e.FullPath, StringComparison.InvariantCultureIgnoreCase)))
            {
                affected = true;
                Log.Log(Strings.LayoutAffected.Format(e.Name), false);
                layout.QueueLayoutUpdate();
            }

            // Clients get one notice per file event, however many layouts matched.
            if (affected)
                ClientsCommunication.Send(new RenderLayoutsOnDiskChangedPacket());

            bool styleChanged = false;
            foreach (var style in loadedStyles.Where(x => string.Equals(x, e.FullPath, StringComparison.InvariantCultureIgnoreCase)))
            {
                styleChanged = true;
                Log.Log(Strings.StyleAffected.Format(e.Name), false);
            }

            // A change to any single loaded style reloads every style file.
            if (styleChanged)
                ReloadStyles();
        }

        public RenderWindow RenderWindow { get => renderWindow; set => renderWindow = value; }
        internal bool Started = false;
        public void Start(string defaultWorkingDirectory, Window mainWindow)
        {
            // A non-positive size falls back to 320 by 240 before any later override.
            if (Settings.RenderScreenWidth <= 0)
                Settings.RenderScreenWidth = 320;

            if (Settings.RenderScreenHeight <= 0)
                Settings.RenderScreenHeight = 240;

            // Only null triggers this branch, not an empty string; it replaces the startup layout
            // file and the screen size, even a size set above.
            if (Settings.WorkingDirectory == null)
            {
                Settings.StartupLayoutFileName = IsAlgeVersion ? "DefaultLayoutAlge.xaml" : "DefaultLayoutScreenshot.xaml";
                Settings.RenderScreenHeight = IsAlgeVersion ? 72 : 80;
                Settings.RenderScreenWidth = IsAlgeVersion ? 216 : 240;
            }

            // Null and empty both fall back here; the next check then also checks that the
            // fallback exists.
            if (string.IsNullOrEmpty(Settings.WorkingDirectory))
            {
                Settings.WorkingDirectory = defaultWorkingDirectory;
                Log.Log(LogTypes.Warning, Strings.NoWorkingDirectory);
            }

            if (Directory.Exists(Settings.WorkingDirectory))
            {
                Log.Log(LogTypes.Information, Strings.WorkingDirectorySet.Format(Settings.WorkingDirectory));
            }
            else
            {
                Settings.WorkingDirectory = defaultWorkingDirectory;
                Log.Log(LogTypes.Warning, Strings.WorkingDirectoryDoesNotExist);
            }
            // Makes relative paths used later, for example in XAML parsing, resolve against the
            // working directory.
            Directory.SetCurrentDirectory(Settings.WorkingDirectory);

            RenderWindow = new RenderWindow(this)
            {
                Topmost = Settings.RenderScreenIsTopMost
            };

            RenderWindow.SetPositionAndSize();

            if (Settings.DisableHighDpiScaling)
                ApplyHighDpiFix(mainWindow);
            // A null or unparsable color string is swallowed and the window keeps its default
            // background.
            try
            {
                SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Settings.BackgroundColor));
                RenderWindow.Background = brush;
            }
            catch (Exception)
            {
            }

            Log.Log(LogTypes.Information, Strings.RenderScreenSet.Format(Settings.RenderScreensLeft, Settings.RenderScreensTop, Settings.RenderScreenWidth, Settings.RenderScreenHeight));

            // Styles must be merged into the window resources before any layout is loaded, so
            // layouts can resolve them.
            ReloadStyles();

            RenderWindow.Finished += RenderWindow_Finished;
            RenderWindow.LogOccured += RenderWindow_LogOccured;
            RenderWindow.Show();

            InitializeWatcher();

            // Each entry is either a bare filename, named "BackgroundLayout" plus its index (the
            // third entry gives "BackgroundLayout2"), or a filename followed by "%%%", in which
            // case the filename ends at the first marker and the name comes from the text after
            // that point.
            int i = 0;
            foreach (string layout in Settings.BackgroundLayoutFilenames)
            {
                string filename = layout;
                string uniqueName = "BackgroundLayout" + i.ToString();
                if (layout.Contains("%%%"))
                {
                    filename = filename.Substring(0, layout.IndexOf("%%%"));
                    uniqueName = layout.Substring(layout.IndexOf("%%%") + 1);
                }

                LoadLayout(filename, uniqueName, true);
                // False here so that showing one background layout does not unload the others.
                ShowLayout(uniqueName, false);

                i++;
            }

            if (!string.IsNullOrEmpty(Settings.StartupLayoutFileName))
            {
                // Loaded as a foreground layout and shown as the only one, which unloads other
                // layouts in the foreground grid.
                LoadLayout(Settings.StartupLayoutFileName, "StartupLayout", false);
                ShowLayout("StartupLayout");
            }

            // Connections open only after layouts exist, so the first client commands can find
            // them.
            ClientsCommunication.Connect();
            TextClientsCommunication.Connect();

            //NDI ausgeben
            if (Settings.IsNdi)
            {
                // A null NDI size falls back to the render screen size.
                int width = Settings.NdiWidth ?? Settings.RenderScreenWidth;
                int height = Settings.NdiHeight ?? Settings.RenderScreenHeight;

                try
                {
                    // The output is built on the render grid, and the window is repositioned
                    // afterward; any failure, including in Start, is written to the default log
                    // instead of this manager's log.
                    NdiOutput = new evdaro.Ndi.NdiOutput(Settings.NdiFramerate, Settings.NdiName, width, height, RenderWindow.RenderGrid);
                    RenderWindow.SetPositionAndSize();
                    NdiOutput.Start();
                }
                catch (Exception e)
                {
                    Logging.DefaultLogging.Log("Loading NDI failed", e);
                }
            }

            //DECKLINK ausgeben
            if (Settings.IsDecklink)
            {
                try
                {
                    // Reading Value on a null card index throws, and the catch below logs that the
                    // same way as a failed start.
                    DecklinkOutput = new evdaro.BlackmagicDesign.DecklinkOutput(Settings.DecklinkCardIndex.Value, Settings.DecklinkFormat, RenderWindow.RenderGrid);
                    DecklinkOutput.Start();
                    RenderWindow.SetPositionAndSize();
                }
                catch (Exception e)
                {
                    Logging.DefaultLogging.Log("Loading Decklink failed", e);
                }
            }

            // Set last, so it stays false if any earlier step throws.
            Started = true;
        }

        /// <summary>
        /// Frame sizes that override the output grid's size; no code of this source sets them.
        /// </summary>
        internal PreviewPacket PreviewPacket { get; set; }
        internal PreviewPacket CutPacket { get; set; }

        internal evdaro.Ndi.NdiOutput NdiOutput { get; set; }
        internal evdaro.BlackmagicDesign.DecklinkOutput DecklinkOutput { get; set; }

        /// <summary>
        /// Rebuilds all merged dictionaries from the settings list; a file that is missing or fails
        /// to parse is logged and skipped, but its path is still recorded so that fixing the file
        /// later triggers a reload.
        /// </summary>
        private void ReloadStyles()
        {
            loadedStyles.Clear();

            RenderWindow.Resources.MergedDictionaries.Clear();
            foreach (string style in Settings.StyleFilenames)
            {
                string filename = GetFilename(style);
                loadedStyles.Add(filename);
                try
                {
                    // The root of each style file must be a ResourceDictionary, or the cast throws
                    // into the catch below.
                    ResourceDictionary resource = (System.Windows.ResourceDictionary)XamlReader.Parse(File.ReadAllText(filename));
                    RenderWindow.Resources.MergedDictionaries.Add(resource);
                    Log.Log("The style was loaded: " + style, false);
                }
                catch (Exception e)
                {
                    Log.Log("The style could not be loaded: " + style, e);
                }
            }
        }

        /// <summary>
        /// Left and Top are reset from settings, but Width and Height are left as they are before
        /// the DPI correction runs.
        /// </summary>
        public void RepositionWindow(Window mainWindow)
        {
            RenderWindow.Left = Settings.RenderScreensLeft;
            RenderWindow.Top = Settings.RenderScreensTop;

            if (Settings.DisableHighDpiScaling)
                ApplyHighDpiFix(mainWindow);
        }

        /// <summary>
        /// Converts device-pixel settings into WPF units: at 150% scaling M11 is 1.5, so Left 1920
        /// becomes 1280. It needs mainWindow to already have a presentation source, and it skips
        /// the correction only when the horizontal scale is exactly 1.
        /// </summary>
        public void ApplyHighDpiFix(Window mainWindow)
        {
            Matrix m = PresentationSource.FromVisual(mainWindow).CompositionTarget.TransformToDevice;
            if (m.M11 != 1)
            {
                RenderWindow.Left /= m.M11;
                RenderWindow.Top /= m.M22;

                RenderWindow.Width /= m.M11;
                RenderWindow.Height /= m.M22;
            }
        }

        private void RenderWindow_LogOccured(object sender, LogOccuredRoutedEventArgs e)
        {
            Log.Log(LogTypes.Information, e.Log ?? "");
        }

        /// <summary>
        /// Each element completion reported by the window is logged and forwarded to clients with
        /// its layout, element and count.
        /// </summary>
        private void RenderWindow_Finished(object sender, FinishedRoutedEventArgs e)
        {
            Log.Log(LogTypes.Information, Strings.ElementFinished.Format(e.ElementName, e.FinishCount));
            ClientsCommunication.Send(new ElementFinishedPacket() { LayoutName = e.LayoutName, ElementName = e.ElementName, Count = e.FinishCount });
        }

        /// <summary>
        /// Clients are disconnected before the window closes, so no command arrives for a closed
        /// window; the watcher is stopped and unhooked before it is disposed.
        /// </summary>
        public void Stop()
        {
            ClientsCommunication.Disconnect();
            TextClientsCommunication.Disconnect();

            Started = false;

            RenderWindow.CloseFromApplication();

            watcher.EnableRaisingEvents = false;
            watcher.Changed -= OnChanged;
            watcher.Renamed -= OnChanged;
            watcher.Dispose();
        }

        /// <summary>
        /// A layout with the same normalized name, compared without case, is returned as it is and
        /// is not reloaded, even if a different file is given.
        /// </summary>
        public RenderLayout LoadLayout(string xamlFilename, string uniqueName, bool isBackgroundLayout)
        {
            if (xamlFilename == null)
                xamlFilename = "";

            // Names are normalized with ToAsciiString the same way in ShowLayout, UnloadLayout and
            // the packet handlers, so every lookup matches what is stored.
            uniqueName = uniqueName.ToAsciiString("_");

            RenderLayout check = Layouts.FirstOrDefault(x => x.Name.Equals(uniqueName, StringComparison.CurrentCultureIgnoreCase));
            if (check != null)
                return check;

            xamlFilename = GetFilename(xamlFilename);
            RenderLayout layout = new RenderLayout(this, xamlFilename, uniqueName, isBackgroundLayout);
            layout.LoadLayout();
            return layout;
        }

        private string GetFilename(string xamlFilename)
        {
            string filename = xamlFilename.Replace("relative://", "");

            if (!Path.IsPathRooted(filename))
            {
                filename = Path.Combine(Settings.WorkingDirectory, filename);
            }

            if (string.IsNullOrEmpty(Path.GetExtension(filename)))
            {
                filename += ".xaml";
            }

            return filename;
        }

        /// <summary>
        /// With shouldBeOnlyLayout true, every other layout in the foreground grid is unloaded
        /// after this one is shown; background layouts and the transition layout are left alone.
        /// </summary>
        public void ShowLayout(string uniqueName, bool shouldBeOnlyLayout = true)
        {
            uniqueName = uniqueName.ToAsciiString("_");
            RenderLayout layout = Layouts.FirstOrDefault(x => x.Name.Equals(uniqueName, StringComparison.CurrentCultureIgnoreCase));
            if (layout != null)
            {
                layout.ShowLayout();

                if (shouldBeOnlyLayout)
                {
                    UnloadAllLayouts(layout);
                }
            }
            else
            {
                Log.Log(LogTypes.Warning, Strings.UnableToShowLayoutAsNotLoaded.Format(uniqueName));
            }
        }

        void IRenderManager.LoadLayout(string xamlFilename, string uniqueName)
        {
            LoadLayout(xamlFilename, uniqueName, false);
        }

        /// <summary>
        /// Returns false when no layout has that normalized name; nothing else happens in that
        /// case.
        /// </summary>
        public bool UnloadLayout(string uniqueName)
        {
            RenderLayout layout = GetLayout(uniqueName.ToAsciiString("_"));
            layout?.UnloadLayout();
            return layout != null;
        }

        void IRenderManager.UnloadAllLayouts()
        {
            UnloadAllLayouts();
        }

        public void RunSequence(string sequenceName, List<SequenceLayout> layouts)
        {
            SequenceDispatcher.RunSequence(sequenceName, layouts);
        }

        public void StopSequence()
        {
            SequenceDispatcher.Stop();
        }

        #region layout

        /// <summary>
        /// Built fresh on each read, in the order transition content, foreground grid, background
        /// grid; FirstOrDefault lookups therefore prefer a layout in transition when names collide.
        /// </summary>
        internal List<RenderLayout> Layouts
        {
            get
            {
                List<RenderLayout> collection = new List<RenderLayout>();

                if (RenderWindow.TransitionGrid.Content is RenderLayout layout)
                    collection.Add(layout);
                collection.AddRange(GetRenderLayouts(RenderWindow.LayoutsGrid));
                collection.AddRange(GetRenderLayouts(RenderWindow.BackgroundLayoutsGrid));

                return collection;
            }
        }

        internal List<RenderLayout> GetRenderLayouts(Panel panel)
        {
            List<RenderLayout> collection = new List<RenderLayout>();
            foreach (object child in panel.Children)
            {
                if (!(child is RenderLayout layout))
                    continue;

                collection.Add(layout);
            }
            return collection;
        }

        internal RenderLayout GetLayout(string name)
        {
            return Layouts.FirstOrDefault(x => x.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
        }


        /// <summary>
        /// Brightness is stored as the opacity of an overlay element, so opacity 0.7 reads as 30,
        /// truncated by the int cast.
        /// </summary>
        public int Brightness => (int)((1 - renderWindow.BrightnessElement.Opacity) * 100);

        public event EventHandler BrightnessChanged;

        /// <summary>
        /// Values are clamped to 0..100, so 150 becomes 100 and sets overlay opacity 0; the clamped
        /// value is also written back to Settings.
        /// </summary>
        public void ChangeBrightness(int brightness)
        {
            if (brightness < 0)
                brightness = 0;

            if (brightness > 100)
                brightness = 100;

            renderWindow.BrightnessElement.Opacity = 1f - (brightness / 100f);
            Settings.Brightness = brightness;
            Log.Log(LogTypes.Information, Strings.ChangedBrightness.Format(brightness));

            // Subscribers get null event args.
            BrightnessChanged?.Invoke(this, null);
        }

        public void UnloadAllLayouts(RenderLayout layoutToRemain = null)
        {
            // Only the foreground grid is touched, and the list is fixed with ToList before any
            // unload runs; the logged count excludes the layout that remains.
            List<RenderLayout> layoutList = GetRenderLayouts(RenderWindow.LayoutsGrid).Where(x => x != layoutToRemain).ToList();
            layoutList.ForEach(x => x.UnloadLayout());

            Log.Log(LogTypes.Warning, Strings.LayoutsUnloaded.Format(layoutList.Count));
        }

        #endregion

        /// <summary>
        /// Captures the screen rectangle given by the settings position and size; any failure
        /// returns a packet with no screenshot and zero-valued frame size fields.
        /// </summary>
        public PreviewPacket GetScreenshotPacket()
        {
            PreviewPacket result = new PreviewPacket();
            try
            {
                System.Drawing.Bitmap bmp = Screenshot.GetScreenshot(new System.Drawing.Rectangle(settings.RenderScreensLeft, settings.RenderScreensTop, settings.RenderScreenWidth, settings.RenderScreenHeight));
                result.Screenshot = bmp;
                result.FrameWidth = bmp.Width;
                result.FrameHeight = bmp.Height;
            }
            catch (Exception)
            {
            }

            return result;
        }

        public RenderLayoutsOnDiskPacket GetAvailableRenderLayoutsOnDisk()
        {
            RenderLayoutsOnDiskPacket panels = new RenderLayoutsOnDiskPacket()
            {
                WorkingDirectory = Settings.WorkingDirectory
            };
            // The scan parses XAML into WPF elements, so it runs on the UI thread; Invoke is
            // synchronous, so the packet is complete when returned.
            dispatcher.Invoke(new Action(() =>
            {
                LoadPanelsFromDisk(panels, Settings.WorkingDirectory);
            }));
            return panels;
        }

        /// <summary>
        /// Files in a directory are added before its subdirectories are scanned, depth first,
        /// through the whole tree.
        /// </summary>
        private void LoadPanelsFromDisk(RenderLayoutsOnDiskPacket panels, string directory)
        {
            foreach (string filename in Directory.GetFiles(directory, "*.xaml"))
            {
                // Trimming trailing separators gives the working directory's length, and +1 skips
                // the separator: "C:\Shows\" and "C:\Shows\Sub\a.xaml" give "Sub\a.xaml".
                string relativeFilename = filename.Substring(panels.WorkingDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1);
                LoadOnePanelFromDisk(panels, relativeFilename, filename);
            }
            foreach (string filename in Directory.GetDirectories(directory))
            {
                LoadPanelsFromDisk(panels, filename);
            }
        }

        private void LoadOnePanelFromDisk(RenderLayoutsOnDiskPacket panels, string relativeFilename, string filename)
        {
            RenderLayoutOnDisk panel = new RenderLayoutOnDisk()
            {
                Filename = relativeFilename
            };
            // A file that fails to parse is still listed, only with no elements.
            try
            {
                FrameworkElement root = RenderLayout.parseXamlFile(filename);
                LoadElementsRecursively(panel, root);
            }
            catch (Exception) { }
            panels.Layouts.Add(panel);
        }

        /// <summary>
        /// Lists every named element with the properties a SetPropertyPacket can target. Only Panel
        /// children are descended into, so named elements inside other containers such as content
        /// controls are not reached; unnamed panels are still searched.
        /// </summary>
        private void LoadElementsRecursively(RenderLayoutOnDisk panel, FrameworkElement element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is FrameworkElement frameworkElement)
                {
                    if (!string.IsNullOrEmpty(frameworkElement.Name))
                    {
                        RenderLayoutOnDiskElement newElement = new RenderLayoutOnDiskElement()
                        {
                            ElementName = frameworkElement.Name,
                            ElementType = child.GetType().Name
                        };
                        foreach (PropertyInfo pi in frameworkElement.GetType().GetProperties())
                        {
                            // Only properties whose names appear in
                            // SetPropertyPacket.PropertyNames are listed, so clients only see
                            // settable ones.
                            if (SetPropertyPacket.PropertyNames.Contains(pi.Name))
                            {
                                RenderLayoutOnDiskProperty newProperty = new RenderLayoutOnDiskProperty
                                {
                                    PropertyName = pi.Name,
                                    PropertyType = pi.PropertyType.Name
                                };
                                newElement.Properties.Add(newProperty);
                            }
                        }

                        panel.Elements.Add(newElement);
                    }

                    if (child is Panel containerPanel)
                        LoadElementsRecursively(panel, containerPanel);
                }
            }
        }

        public void OnSetDataContextProperty(SetDataContextPropertyPacket packet)
        {
            // A named layout gets the packet alone, with a warning if it is not loaded; an empty
            // name sends it to every layout, including background and transition ones.
            if (!string.IsNullOrEmpty(packet.LayoutName))
            {
                string panelName = packet.LayoutName.ToAsciiString("_");
                RenderLayout panel = GetLayout(panelName);

                if (panel != null)
                    panel.OnSetDataContextPropertySocketPacketReceived(packet);
                else
                    Log.Log(LogTypes.Warning, Strings.UnableToSetDataContextProperty.Format(packet.LayoutName, packet.Dictionary));
            }
            else
            {
                foreach (RenderLayout panel in Layouts)
                    (panel as RenderLayout)?.OnSetDataContextPropertySocketPacketReceived(packet);
            }
        }

        /// <summary>
        /// Wraps the separate arguments into a packet so they follow the same routing as network
        /// packets.
        /// </summary>
        public void OnSetProperty(string layoutName, string elementName, string propertyName, object value)
        {
            SetProperty(new SetPropertyPacket() { LayoutName = layoutName, ElementName = elementName, PropertyName = propertyName, Value = value });
        }

        public void SetProperty(SetPropertyPacket packet)
        {
            // With no layout name the packet goes to every layout in Layouts, foreground,
            // background and transition alike.
            if (!string.IsNullOrEmpty(packet.LayoutName))
            {
                string panelName = packet.LayoutName.ToAsciiString("_");
                RenderLayout panel = GetLayout(panelName);

                if (panel != null)
                    panel.SetProperty(packet);
                else
                    Log.Log(LogTypes.Warning, Strings.UnableToSetPropertyLayoutNotLoaded.Format(packet.LayoutName, packet.ElementName, packet.PropertyName, packet.Value));
            }
            else
            {
                foreach (RenderLayout panel in Layouts)
                {
                    panel?.SetProperty(packet);
                }
            }
        }

        public void OnCallMethod(string layoutName, string elementName, string methodName, string[] values)
        {
            CallMethodPacket packet = new CallMethodPacket()
            {
                LayoutName = layoutName,
                ElementName = elementName,
                MethodName = methodName,
                Values = values
            };
            CallMethod(packet);
        }

        /// <summary>
        /// Unlike SetProperty, the broadcast case reaches only foreground grid children, not
        /// background layouts or the transition layout.
        /// </summary>
        public void CallMethod(CallMethodPacket packet)
        {
            if (!string.IsNullOrEmpty(packet.LayoutName))
            {
                string panelName = packet.LayoutName.ToAsciiString("_");
                RenderLayout panel = GetLayout(panelName);

                if (panel != null)
                    panel.CallMethod(packet);
                else
                    Log.Log(LogTypes.Warning, Strings.UnableToCallMethod.Format(packet.LayoutName, packet.ElementName, packet.MethodName, string.Join(", ", packet.Values)));
            }
            else
            {
                foreach (object o in RenderWindow.LayoutsGrid.Children)
                {
                    (o as RenderLayout)?.CallMethod(packet);
                }
            }
        }
    }
}

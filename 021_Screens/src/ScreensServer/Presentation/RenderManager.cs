/*
 * Hosts the render window that displays XAML layouts and routes commands to them. Start fills in
 * missing settings, builds the RenderWindow, loads resource dictionaries, background layouts and
 * the start layout, then starts both communication objects; Stop reverses this and relies on Start
 * having created the file watcher. Layouts are RenderLayout children of the window's LayoutsGrid
 * and BackgroundLayoutsGrid, and lookups go through GetAllLayouts and FindLayout by
 * case-insensitive name. A watcher on the working directory reloads changed layout and resource
 * files on the dispatcher thread. Property, data-context and method requests go either to one
 * named layout or, when no layout name is given, to many layouts at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using evdaro.Logging;
using ScreensServer.Communication;
using Screens.Exchange.Packets;
using Screens.Exchange.UserControls;

namespace ScreensServer.Presentation
{
    /// <summary>
    /// An RenderManager instance contains the RenderWindow and provides methods for
    /// loading layouts and managing communication with the server.
    /// </summary>
    public class RenderManager
    {
        /// <summary>
        /// Static and shared by the whole process: it starts true and the first RenderManager
        /// constructed sets it false, so it reads true only while no manager has been created.
        /// </summary>
        public static bool IsDesignMode { get; set; } = true;

        //-----------------------
        // Properties
        //-----------------------
        public RenderManagerSettings Settings { get; set; }
        /// <summary>
        /// Never null after construction, because the constructor falls back to a new Logging when
        /// none is passed.
        /// </summary>
        public Logging Log { get; set; }
        public RenderLayout CurrentLayout { get; set; }

        public SequenceDispatcher SequenceDispatcher { get; set; }

        public ClientsCommunication ClientsCommunication { get; set; }
        public TextClientsCommunication TextClientsCommunication { get; set; }


        /// <summary>
        /// Set once in the constructor from the entry assembly name; Start uses it to choose the
        /// default working directory and launch size.
        /// </summary>
        public bool IsDaldemexVersion { get; set; }

        /// <summary>
        /// Created in Start through WatchWorkingDirectory and disposed in Stop, so it is null until
        /// Start has run.
        /// </summary>
        private FileSystemWatcher fileSystemWatcher;
        /// <summary>
        /// UI dispatcher supplied by the caller; watcher events and the on-disk layout scan are
        /// marshalled onto its thread.
        /// </summary>
        internal Dispatcher dispatcher;
        /// <summary>
        /// Set last in Start, after layouts and both communication objects are running, and cleared
        /// in Stop.
        /// </summary>
        internal bool isStarted;

        //-----------------------
        // Events
        //-----------------------
        /// <summary>
        /// This is an event that is raised when the brightness of the rendering window changes.
        /// </summary>
        public event EventHandler BrightnessChanged;

        //-----------------------
        // Methods
        //-----------------------
        // Full paths of the additional resource files that are loaded into the render window.
        private List<string> resourceFiles = new List<string>();

        /// <summary>
        /// Each helper receives this instance; SequenceDispatcher and ClientsCommunication also get
        /// the dispatcher and settings objects built from the same RenderManagerSettings. Nothing
        /// is started here, since communication only begins in Start.
        /// </summary>
        public RenderManager(Dispatcher dispatcher, RenderManagerSettings settings, Logging log = null)
        {
            IsDesignMode = false;
            this.dispatcher = dispatcher;
            Settings = settings;
            Log = log ?? new Logging();

            SequenceDispatcher = new SequenceDispatcher(this, dispatcher, new SequenceDispatcherSettings(settings));
            ClientsCommunication = new ClientsCommunication(this, dispatcher, new CommunicationSettings(settings));
            // A plain case-sensitive substring test on the entry assembly name, matching the
            // marker text anywhere in it.
            IsDaldemexVersion = Assembly.GetEntryAssembly().GetName().Name.Contains("VariantMarker");
            TextClientsCommunication = new TextClientsCommunication(this);
        }

        /// <summary>
        /// This method configures the watching of the working directory for changes.
        /// </summary>
        private void WatchWorkingDirectory()
        {
            // Watches the whole working-directory tree, but only for .xaml files, so resource
            // files with another extension are never reported and not reloaded on change.
            this.fileSystemWatcher = new FileSystemWatcher();
            this.fileSystemWatcher.Path = Path.GetFullPath(Settings.WorkingDirectory);
            this.fileSystemWatcher.IncludeSubdirectories = true;
            this.fileSystemWatcher.Filter = "*.xaml";
            // With SynchronizingObject set, Changed and Renamed are raised through the UI
            // dispatcher, so the handler can touch layouts and window resources directly.
            this.fileSystemWatcher.SynchronizingObject = new DispatcherSynchronizeInvoke(this.dispatcher);
            // FileName covers renames and Size and LastWrite cover edits; a single save can raise
            // several events, and each matching event triggers its own reload.
            this.fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite;
            this.fileSystemWatcher.Changed += this.OnWorkingDirectoryChanged;
            this.fileSystemWatcher.Renamed += this.OnWorkingDirectoryChanged;
            this.fileSystemWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Serves both edits and renames; for a rename, e.FullPath is the new name, so only a file
        /// renamed onto a watched path causes a reload.
        /// </summary>
        private void OnWorkingDirectoryChanged(object sender, FileSystemEventArgs e)
        {
            this.Log.log("The file " + e.Name + " has changed.");

            // Automatically reload layouts if their xaml file changes on disk.
            bool layoutChanged = false;
            // The whole path is compared ignoring case, so a layout reloads only when its stored
            // XamlFilename equals the watcher's absolute path.
            foreach (var layout in this.GetAllLayouts().Where(l => string.Equals(l.XamlFilename, e.FullPath, StringComparison.InvariantCultureIgnoreCase)))
            {
                layoutChanged = true;
                this.Log.log("The layout file " + e.Name + " has changed. It will be reloaded.");
                layout.Reload();
            }
            // Clients are notified once after all matching layouts have reloaded, not once per
            // layout.
            if (layoutChanged)
            {
                this.ClientsCommunication.Send(new RenderLayoutsChangedPacket());
            }

            bool shouldReload = false;
            // The loop only detects a match; all dictionaries are reloaded together afterwards
            // because LoadResourceFiles rebuilds the whole merged list.
            foreach (var fileName in this.resourceFiles.Where(f => string.Equals(f, e.FullPath, StringComparison.InvariantCultureIgnoreCase)))
            {
                shouldReload = true;
                this.Log.log("The xaml file " + e.Name + " has changed. It will be reloaded.");
            }
            if (shouldReload)
            {
                this.LoadResourceFiles();
            }
        }

        /// <summary>
        /// Assigned in Start; ChangeBrightness, GetAllLayouts and the other window-based methods
        /// need Start to have run first.
        /// </summary>
        public RenderWindow RenderWindow { get; set; }
        /// <summary>
        /// Method to initialize all layouts and to start rendering.
        /// </summary>
        /// <param name="defaultWorkingDirectory"></param>
        /// <param name="mainWindow"></param>
        public void Start(string defaultWorkingDirectory, Window mainWindow)
        {
            // Non-positive launch sizes fall back to 320 wide by 240 high.
            if (this.Settings.InitialLaunchWidth <= 0)
            {
                this.Settings.InitialLaunchWidth = 320;
            }
            if (this.Settings.InitialLaunchHeight <= 0)
            {
                this.Settings.InitialLaunchHeight = 240;
            }
            // A null working directory, unlike an empty one, also overrides the launch size,
            // replacing any value set above: 72 high by 216 wide when IsDaldemexVersion is true,
            // otherwise 80 high by 240 wide.
            if (this.Settings.WorkingDirectory == null)
            {
                this.Settings.WorkingDirectory = this.IsDaldemexVersion ? @"..\Interface" : @"Reg";
                this.Settings.InitialLaunchHeight = this.IsDaldemexVersion ? 9 * 8 : 10 * 8;
                this.Settings.InitialLaunchWidth = this.IsDaldemexVersion ? 27 * 8 : 30 * 8;
            }
            // Only an empty string can reach this branch, since null was replaced just above.
            if (string.IsNullOrEmpty(this.Settings.WorkingDirectory))
            {
                this.Settings.WorkingDirectory = defaultWorkingDirectory;
                Log.log(LogTypes.Warning, "No working directory was provided. Using the default working directory.");
            }
            // A relative directory such as Reg resolves against the process's current directory;
            // if it is missing, the default is used without checking that it exists.
            if (Directory.Exists(this.Settings.WorkingDirectory))
            {
                Log.log(LogTypes.Info, "Working directory " + this.Settings.WorkingDirectory + " found.");
            }
            else
            {
                this.Settings.WorkingDirectory = defaultWorkingDirectory;
                Log.log(LogTypes.Warning, "The working directory could not be located. Using the default working directory.");
            }

            // Set up the screenshot after working directory is set
            TakeScreenshot.TakeScreenShot(this.Settings.WorkingDirectory);

            // Create render window.
            RenderManager renderManager = this;
            // The window must exist before LoadResourceFiles, SetupDrawer and LoadLayout, which
            // all use RenderWindow.
            RenderWindow renderWindow = new RenderWindow(this);
            renderWindow.Width = this.Settings.InitialLaunchWidth;
            renderWindow.Height = this.Settings.InitialLaunchHeight;
            renderWindow.Left = this.Settings.InitialLaunchLeft;
            renderWindow.Top = this.Settings.InitialLaunchTop;
            renderWindow.WindowState = this.Settings.InitialLaunchState;
            renderManager.RenderWindow = renderWindow;
            if (this.Settings.RepositionMainWindow)
            {
                this.HandleWindowPosition(mainWindow);
            }

            SolidColorBrush backgroundBrush = new SolidColorBrush(Colors.White); // default background
            // If the background color is set to a valid value, use for background brush:
            try
            {
                // Any value that fails to convert, including a missing one, ends in the catch and
                // keeps the white default.
                backgroundBrush = new SolidColorBrush((Color)(System.Windows.Media.ColorConverter.ConvertFromString(this.Settings.BackgroundColor)));
            }
            catch (Exception)
            {
                // Do not change color. Color is already default value
            }
            // Change background color
            this.RenderWindow.Background = backgroundBrush;

            this.Log.log(LogTypes.Info, "Initial window size: width=" + this.Settings.InitialLaunchWidth +
                ", height=" + this.Settings.InitialLaunchHeight +
                ", x=" + this.Settings.InitialLaunchLeft +
                ", y=" + this.Settings.InitialLaunchTop);

            // Load the additional resources
            this.LoadResourceFiles();
            // Handlers are attached before SetupDrawer, so anything the window raises from then on
            // reaches the log.
            this.RenderWindow.FinishedRendered += this.OnRenderFinished;
            this.RenderWindow.LogOccured += this.OnRenderLogOccured;
            this.RenderWindow.SetupDrawer();
            // The watcher starts after resources are loaded, so resourceFiles already holds the
            // paths it compares against.
            this.WatchWorkingDirectory();

            // Load and show the background layouts
            int index = 0;
            // Each entry is a file name or file|name; for example Clock|TopBar loads Clock under
            // the name TopBar, while a plain Clock as the second entry is named Background1.
            foreach (string backgroundLayout in this.Settings.BackgroundLayouts)
            {
                string xamlFilename = backgroundLayout;
                string uniqueName = string.Format("Background{0}", index);
                if (backgroundLayout.Contains("|"))
                {
                    // Only the first pipe splits; everything after it, including further pipes,
                    // becomes the unique name.
                    xamlFilename = xamlFilename.Substring(0, backgroundLayout.IndexOf("|"));
                    uniqueName = backgroundLayout.Substring(backgroundLayout.IndexOf("|") + 1);
                }

                // Background layouts are shown without unloading others, so they accumulate side
                // by side.
                this.LoadLayout(xamlFilename, uniqueName, true);
                this.ShowLayout(uniqueName, false);
                index++;
            }

            // Switch to initial layout
            if (!string.IsNullOrEmpty(Settings.StartLayout))
            {
                // The start layout always gets the fixed name Start, and showing it unloads every
                // other foreground layout.
                this.LoadLayout(Settings.StartLayout, "Start", false);
                this.ShowLayout("Start", true);
            }

            // Communication starts only after all layouts exist, so the first requests can find
            // them.
            this.ClientsCommunication.Start();
            this.TextClientsCommunication.Start();

            this.isStarted = true;
        }

        private void LoadResourceFiles()
        {
            // Both lists are cleared so a reload replaces instead of duplicating; a file that
            // fails to parse still keeps its path here, so fixing it on disk triggers a reload.
            this.resourceFiles.Clear();
            // Remove the resource dictionaries that were loaded before.
            this.RenderWindow.Resources.MergedDictionaries.Clear();
            foreach (string xamlFilename in this.Settings.AdditionalResourceFiles)
            {
                string fullPath = this.GetFullXamlPath(xamlFilename);
                this.resourceFiles.Add(fullPath);
                try
                {
                    using (var stream = File.OpenRead(fullPath))
                    {
                        // The cast throws when the root is not a ResourceDictionary, and that case
                        // is logged and skipped like a missing file.
                        var resDict = (ResourceDictionary)XamlReader.Load(stream);
                        this.RenderWindow.Resources.MergedDictionaries.Add(resDict);
                    }
                    this.Log.log("Loaded additional resource dictionary " + xamlFilename);
                }
                catch (Exception exception)
                {
                    this.Log.logException("Loading of the additional resource dictionary failed: " + xamlFilename, exception);
                }
            }
        }

        /// <summary>
        /// Reposition the window. Maybe relative to another window.
        /// </summary>
        /// <param name="mainWindow"></param>
        public void RepositionWindow(Window mainWindow)
        {
            // Restores only the configured position; width and height stay as they are.
            var window = this.RenderWindow;
            window.Left = this.Settings.InitialLaunchLeft;
            this.RenderWindow.Top = this.Settings.InitialLaunchTop;
            if (this.Settings.RepositionMainWindow)
            {
                this.HandleWindowPosition(mainWindow);
            }
        }

        /// <summary>
        /// Scales the render window for the DPI of the main window.
        /// </summary>
        public void ApplyHighDpiFix(Window mainWindow)
        {
            // mainWindow must already be shown to have a presentation source. On a 150% display
            // M11 is 1.5, so Left 300 becomes 200 and Width 240 becomes 160; only M11 is tested,
            // and each call divides again.
            Matrix matrix = PresentationSource.FromVisual(mainWindow).CompositionTarget.TransformToDevice;
            if (matrix.M11 != 1)
            {
                this.RenderWindow.Left = this.RenderWindow.Left / matrix.M11;
                this.RenderWindow.Top = this.RenderWindow.Top / matrix.M22;
                this.RenderWindow.Width = this.RenderWindow.Width / matrix.M11;
                this.RenderWindow.Height = this.RenderWindow.Height / matrix.M22;
            }
        }

        private void OnRenderFinished(object sender, FinishedRoutedEventArgs e)
        {
            // Forwards the window's rendering progress and elapsed time to the log.
            this.Log.log(LogTypes.Info, "Rendering platform progress : " + e.PercentageProgression + "% (Time: " + e.Time + ")");
        }

        // Copy log to RenderManager's logging instance.
        private void OnRenderLogOccured(object sender, LogOccuredRoutedEventArgs e)
        {
            // A null message is logged as an empty string.
            this.Log.log(LogTypes.Info, e.Message ?? "");
        }

        /// <summary>
        /// Method to stop receiving requests from the server and to stop rendering.
        /// </summary>
        public void Stop()
        {
            this.ClientsCommunication.StopIt();
            this.TextClientsCommunication.StopIt();
            this.isStarted = false;
            this.RenderWindow.StopGifs();
            // Raising is switched off and handlers detached before Dispose, so no late event
            // reaches the handler during teardown.
            this.fileSystemWatcher.EnableRaisingEvents = false;
            this.fileSystemWatcher.Changed -= this.OnWorkingDirectoryChanged;
            this.fileSystemWatcher.Renamed -= this.OnWorkingDirectoryChanged;
            this.fileSystemWatcher.Dispose();
        }

        /// <summary>
        /// Method to invoke loading of a rendering layout.
        /// </summary>
        /// <param name="xamlFilename">Provide only a title. No rootdir. It will be used as the serviceName.</param>
        public RenderLayout LoadLayout(string xamlFilename, string uniqueName, bool isBackgroundLayout)
        {
            // A null file name becomes empty so the string calls in GetFullXamlPath do not throw.
            if (xamlFilename == null)
            {
                xamlFilename = "";
            }
            // The name goes through DontIncludeLayoutExtension, as in ShowLayout and the packet
            // handlers, so every lookup uses the same form.
            uniqueName = uniqueName.DontIncludeLayoutExtension(".xaml");
            // An existing layout with the same name is unloaded first, so loading under a used
            // name replaces it.
            RenderLayout layout = this.FindLayout(uniqueName);
            if (layout != null)
            {
                layout.Unload();
            }
            xamlFilename = this.GetFullXamlPath(xamlFilename);
            // The layout is returned initialized but not shown; callers follow up with ShowLayout.
            layout = new RenderLayout(this, xamlFilename, uniqueName, isBackgroundLayout);
            layout.Initialize();
            return layout;
        }

        /// <summary>
        /// Removes every .txt occurrence, joins a name that is not an existing file to the working
        /// directory, and appends .xaml when no extension is left. For example Menu.txt with
        /// working directory Reg becomes Reg\Menu.xaml, while an existing path is kept unchanged.
        /// </summary>
        private string GetFullXamlPath(string xamlFilename)
        {
            xamlFilename = xamlFilename.Replace(".txt", "");
            if (!File.Exists(xamlFilename))
            {
                xamlFilename = Path.Combine(this.Settings.WorkingDirectory, xamlFilename);
            }
            if (string.IsNullOrEmpty(Path.GetExtension(xamlFilename)))
            {
                xamlFilename = xamlFilename + ".xaml";
            }
            return xamlFilename;
        }

        /// <summary>
        /// Method to invoke showing a rendering layout.
        /// </summary>
        /// <param name="uniqueName">Provide only a title. No rootdir. It will be used as the serviceName.</param>
        public void ShowLayout(string uniqueName, bool shouldBeOnlyLayout = true)
        {
            // When shouldBeOnlyLayout is true, the shown layout stays and every other layout in
            // LayoutsGrid is unloaded; background layouts are never touched.
            uniqueName = uniqueName.DontIncludeLayoutExtension(".xaml");

            RenderLayout layout = this.FindLayout(uniqueName);
            if (layout == null)
            {
                //Cannot find layout with name
                Log.log(LogTypes.Warning, "Switch to layout " + uniqueName + ", because layout was not loaded on client");
                // A missing layout is only logged, and the request is dropped with nothing else
                // changed.
                return;
            }
            layout.Show();
            if (shouldBeOnlyLayout)
            {
                // unload everything but the current one.
                this.UnloadAllLayouts(layout);
            }
        }

        /// <summary>
        /// Get a list of all RenderLayout in the rendering window.
        /// </summary>
        internal List<RenderLayout> GetAllLayouts()
        {
            // Make list
            var renderLayouts = new List<RenderLayout>();

            // Add layouts
            renderLayouts.AddRange(this.GetLayoutsInPanel(this.RenderWindow.LayoutsGrid));

            // Add background layouts
            renderLayouts.AddRange(this.GetLayoutsInPanel(this.RenderWindow.BackgroundLayoutsGrid));

            // Return result
            return renderLayouts;
        }

        /// <summary>
        /// Get a list of renderlayouts from a grid
        /// </summary>
        /// <param name="panel"></param>
        /// <returns>List of render layouts</returns>
        internal List<RenderLayout> GetLayoutsInPanel(Panel panel)
        {
            // Make list
            var renderLayouts = new List<RenderLayout>();
            // Only RenderLayout children are collected, so other elements are ignored and the list
            // never holds null.
            foreach (var item in panel.Children)
            {
                if (item is RenderLayout)
                {
                    renderLayouts.Add((RenderLayout)item);
                }
            }
            return renderLayouts;
        }

        /// <summary>
        /// Foreground layouts are searched before background ones and the first match wins, so a
        /// duplicate name resolves to the foreground layout; Menu also matches MENU.
        /// </summary>
        internal RenderLayout FindLayout(string uniqueName)
        {
            return this.GetAllLayouts().FirstOrDefault(layout => string.Equals(layout.Name, uniqueName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Returns the brightness value as a percentage (0-100)
        /// </summary>
        public int Brightness
        {
            get
            {
                // Brightness is the inverse of the overlay's opacity: an Opacity of 0.25 reads as
                // 75.
                return (int)((1 - this.RenderWindow.BrightnessElement.Opacity) * 100);
            }
        }

        /// <summary>
        /// Changes the brightness. Input is in percentage (0-100)
        /// </summary>
        public void ChangeBrightness(int brightness)
        {
            // Out-of-range input is treated as full brightness instead of being clamped to the
            // nearest limit: -5 and 150 both become 100, which sets Opacity to 0.
            if (brightness < 0 || brightness > 100)
            {
                brightness = 100;
            }
            // For example 40 gives Opacity 0.6; the accepted value is also written to
            // Settings.Brightness.
            this.RenderWindow.BrightnessElement.Opacity = 1f - brightness / 100f;
            this.Settings.Brightness = brightness;
            this.Log.log(LogTypes.Info, "Changed brightness to " + brightness + "%");

            // Call the BrightnessChanged event
            if (this.BrightnessChanged != null)
            {
                // Raised with null event args after the change has been applied and logged.
                this.BrightnessChanged(this, null);
            }
        }

        /// <summary>
        /// Unload all layouts except if specified layout (if not null)
        /// </summary>
        /// <param name="layoutToRemain"></param>
        public void UnloadAllLayouts(RenderLayout layoutToRemain = null)
        {
            // Only LayoutsGrid is scanned, so background layouts survive; the list is copied
            // first, so Unload does not run while the grid's live children are being iterated.
            List<RenderLayout> layouts = this.GetLayoutsInPanel(this.RenderWindow.LayoutsGrid).Where(d => d != layoutToRemain).ToList();
            layouts.ForEach(d => d.Unload());
            this.Log.log(LogTypes.Warning, "Unloaded all " + layouts.Count + " layouts");
        }

        public PreviewPacket GetScreenshotPacket()
        {
            PreviewPacket previewPacket = new PreviewPacket();
            try
            {
                // Captures the screen area given by the configured launch position and size, not
                // the window's current bounds; any failure is swallowed and the packet is returned
                // without a screenshot.
                var screenShot = TakeScreenshot.TakeScreenShot(new System.Drawing.Rectangle(this.Settings.InitialLaunchLeft, this.Settings.InitialLaunchTop, this.Settings.InitialLaunchWidth, this.Settings.InitialLaunchHeight));
                previewPacket.Screenshot = screenShot;
            }
            catch (Exception) { }

            return previewPacket;
        }

        public RenderLayoutsOnDiskPacket GetAvailableRenderLayoutsOnDisk()
        {
            RenderLayoutsOnDiskPacket packet = new RenderLayoutsOnDiskPacket();
            packet.WorkingDirectory = this.Settings.WorkingDirectory;
            // The scan runs synchronously on the dispatcher thread because XamlReader.Load builds
            // WPF elements, which need a UI thread; the caller blocks until it finishes.
            this.dispatcher.Invoke(new Action(() => this.getFilesOnDiskRec(packet, this.Settings.WorkingDirectory)));
            return packet;
        }

        private void getFilesOnDiskRec(RenderLayoutsOnDiskPacket packet, string dir)
        {
            // Depth-first: a directory's .xaml files are listed before its subdirectories are
            // entered.
            foreach (var file in Directory.GetFiles(dir, "*.xaml"))
            {
                // Strips the working-directory prefix and any leading separators; with working
                // directory Reg, Reg\Sub\Menu.xaml becomes Sub\Menu.xaml.
                string relativePath = file.Substring(packet.WorkingDirectory.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                this.addFileOnDist(packet, relativePath, file);
            }
            foreach (var directory in Directory.GetDirectories(dir))
            {
                this.getFilesOnDiskRec(packet, directory);
            }
        }
        private void addFileOnDist(RenderLayoutsOnDiskPacket packet, string relativePath, string file)
        {
            RenderLayoutOnDisk layoutXaml = new RenderLayoutOnDisk();
            layoutXaml.Xaml = relativePath;
            try
            {
                // Load UserControl from xaml
                using (var stream = File.OpenRead(file))
                {
                    var element = XamlReader.Load(stream) as FrameworkElement;
                    this.recursivelyAddFile(layoutXaml, element);
                }
            }
            catch (Exception) { }
            // Reached even after a swallowed failure while opening, parsing or walking the file,
            // so every file gets an entry with its path and whatever elements were gathered before
            // the error.
            packet.Layouts.Add(layoutXaml);
        }
        private void recursivelyAddFile(RenderLayoutOnDisk layoutXaml, FrameworkElement element)
        {
            // Walks the visual children of the freshly parsed tree, recursing only into Panel
            // children, so named elements inside a Border or ContentControl are not reached.
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(element); index++)
            {
                var child = VisualTreeHelper.GetChild(element, index);
                if (child is FrameworkElement)
                {
                    var childAsFrameworkElement = (FrameworkElement)child;
                    // Unnamed elements are not listed, but a Panel among them is still searched
                    // below.
                    if (!string.IsNullOrEmpty(childAsFrameworkElement.Name))
                    {
                        RenderLayoutOnDiskElement control = new RenderLayoutOnDiskElement();
                        control.Name = childAsFrameworkElement.Name;
                        control.Type = childAsFrameworkElement.GetType().Name;
                        foreach (var property in childAsFrameworkElement.GetType().GetProperties())
                        {
                            // Only properties named in SetPropertyPacket.PropertyNames are
                            // recorded, and Value holds the property's type name, not its current
                            // value.
                            if (SetPropertyPacket.PropertyNames.Contains(property.Name))
                            {
                                RenderLayoutOnDiskProperty propertyValue = new RenderLayoutOnDiskProperty();
                                propertyValue.Name = property.Name;
                                propertyValue.Value = property.PropertyType.Name;
                                control.Properties.Add(propertyValue);
                            }
                        }
                        layoutXaml.Elements.Add(control);
                    }
                }


                if (child is Panel)
                {
                    this.recursivelyAddFile(layoutXaml, (Panel)child);
                }
            }
        }

        /// <summary>
        /// Method to invoke setting the data context of a layout.
        /// </summary>
        internal void SetDataContext(SetDataContextPropertyPacket packet)
        {
            // An empty ControlName sends the packet to every layout in both grids; otherwise only
            // the one named layout is targeted.
            if (string.IsNullOrEmpty(packet.ControlName))
            {
                foreach (var renderLayout in this.GetAllLayouts())
                {
                    if (renderLayout == null)
                    {
                        continue;
                    }
                    renderLayout.SetLayoutDataContext(packet);
                }
                return;
            }
            var layout = this.FindLayout(packet.ControlName.DontIncludeLayoutExtension(".xaml"));
            if (layout == null)
            {
                this.Log.log(LogTypes.Warning, "Setting the data context of " + packet.ControlName + " failed. Layout not found. (Make sure the name is without .xaml. Name=" + packet.ControlName + " DataContext=" + packet.DataContext + ")");
                return;
            }
            layout.SetLayoutDataContext(packet);
        }

        /// <summary>
        /// Method to invoke a change of a property of an element within a layout.
        /// </summary>
        internal void SendSetProperty(string controlName, string elementName, string propertyName, object propertyValue)
        {
            // Builds a packet from the parts and routes it through SetProperty, so these calls
            // follow the same path as packets handed to SetProperty.
            this.SetProperty(new SetPropertyPacket() { ControlName = controlName, ElementName = elementName, PropertyName = propertyName, PropertyValue = propertyValue });
        }

        /// <summary>
        /// Method to invoke setting a property of an element within a layout.
        /// </summary>
        public void SetProperty(SetPropertyPacket packet)
        {
            // Same routing as SetDataContext: an empty ControlName reaches every layout in both
            // grids.
            if (string.IsNullOrEmpty(packet.ControlName))
            {
                foreach (var renderLayout in this.GetAllLayouts())
                {
                    if (renderLayout == null)
                    {
                        continue;
                    }
                    renderLayout.SetLayoutControlPropertyValue(packet);
                }
                return;
            }
            var layout = this.FindLayout(packet.ControlName.DontIncludeLayoutExtension(".xaml"));
            if (layout == null)
            {
                this.Log.log(LogTypes.Warning, "Setting the property " + packet.PropertyName + " of element " + packet.ElementName + " failed. Layout not found. (Make sure the name is without .xaml. Name=" + packet.ControlName + " Element=" + packet.ElementName + " Property=" + packet.PropertyName + " Value=" + packet.PropertyValue + ")");
                return;
            }
            layout.SetLayoutControlPropertyValue(packet);
        }

        /// <summary>
        /// Provide the layout, the name of the element, the method name and its arguments.
        /// </summary>
        internal void SendCallMethod(string controlName, string elementName, string methodName, string[] arguments)
        {
            // Wraps the parts in a CallMethodPacket and hands it to CallMethod.
            CallMethodPacket packet = new CallMethodPacket { ControlName = controlName, ElementName = elementName, MethodName = methodName, Arguments = arguments };
            this.CallMethod(packet);
        }

        /// <summary>
        /// Provide the layout, the name of the element, the method name and its arguments.
        /// </summary>
        public void CallMethod(CallMethodPacket packet)
        {
            // Unlike SetProperty and SetDataContext, this broadcast walks only LayoutsGrid, so
            // background layouts get method calls only when named explicitly.
            if (string.IsNullOrEmpty(packet.ControlName))
            {
                foreach (var child in RenderWindow.LayoutsGrid.Children)
                {
                    if (!(child is RenderLayout renderLayout)) continue;
                    renderLayout.CallMethodInControl(packet);
                }
                return;
            }
            // A named lookup goes through FindLayout and can therefore reach a background layout.
            var layout = this.FindLayout(packet.ControlName.DontIncludeLayoutExtension(".xaml"));
            if (layout == null)
            {
                this.Log.log(LogTypes.Warning, "Calling the function " + packet.MethodName + " of element " + packet.ElementName + " failed. Layout not found. (Make sure the name is without .xaml. Name=" + packet.ControlName + " MethodName= " + packet.MethodName + " Args= " + string.Join(",", packet.Arguments) + ")");
                return;
            }
            layout.CallMethodInControl(packet);
        }
    }
}

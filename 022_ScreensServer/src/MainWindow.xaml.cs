/*
 * Main control window of the screens server. When the window loads, it starts the app's
 * RenderManager and then wires status bar items, log display, brightness, screen dimensions and
 * update checks to it. A background loop checks the license every minute and switches the render
 * window's demo mode through the UI dispatcher. Log entries that pass the check box filters are
 * listed newest first and forwarded to connected clients. Menu and button handlers change
 * settings, load layouts into the "Default" slot, pick a render screen, show dongle details, shut
 * the machine down or download a dongle file.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ScreensServer.Presentation;
using Screens.Exchange.Packets;

namespace ScreensServer
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set in Window_Loaded. Every handler and the license loop read it, so none of them may
        /// run before the window has loaded.
        /// </summary>
        private App evdaroApp;

        /// <summary>
        /// Null until the first license check completes. It is then compared with each new result,
        /// so a log entry is written only on the first check or when the result flips.
        /// </summary>
        private bool? dongleFound;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // RenderManager.Start runs before anything reads RenderWindow, the communication
            // objects or Settings from the manager below.
            var app = (App.Current as App);
            this.evdaroApp = app;
            // The output window and the client ports open here, once the main window exists.
            app.RenderManager.Start(app.Path.ScreensServer(), this);

            if (!app.ElneLiaManager.HasDongle(2))
            {
                this.Title = "title";
                this.TitleItem.Content = this.Title;
            }
            app.RenderManager.RenderWindow.Owner = this;

            // Each status bar item is attached to one communication object and its port item, one
            // for regular clients and one for text clients.
            new evdaro.Communication.Wpf.StatusBarItem(app.RenderManager.ClientsCommunication, this.ClientsPortItem);
            new evdaro.Communication.Wpf.StatusBarItem(app.RenderManager.TextClientsCommunication, this.TextClientsPortItem);

            app.Log.LogOccured += Logging_Logged;

            // Builds, for example, "Screens Server - 1920 x 1080" from the configured render size.
            var title = string.Join(" - ", new string[] { "Screens Server", string.Format("{0} x {1}", app.RenderManager.Settings.RenderScreenWidth, app.RenderManager.Settings.RenderScreenHeight) });
            this.Title = title;
            this.TitleItem.Content = title;

            // Brightness changes made by the manager move the slider.
            // BrightnessSlider_ValueChanged detaches this handler while it pushes its own change,
            // so the two handlers do not drive each other.
            app.RenderManager.BrightnessChanged += screensServer_ReloadDefaultLayoutPerformed;

            // If the stored brightness cannot be read or applied to the slider, the slider falls
            // back to its maximum.
            try
            {
                this.BrightnessSlider.Value = app.RenderManager.Settings.Brightness;
            }
            catch (Exception) {
                this.BrightnessSlider.Value = this.BrightnessSlider.Maximum;
            }

            this.LoadDimensionsForCurrentScreen();

            // Starts the endless license loop on a thread pool thread. It runs for the lifetime of
            // the process.
            System.Threading.Tasks.Task.Run(new Action(CheckLicensePeriodically));

            // The automatic update check runs only when HasDongle(2) is false, and any error from
            // it is swallowed. Otherwise the manual update menu item is hidden.
            if (!app.ElneLiaManager.HasDongle(2))
            {
                try
                {
                    new SoftwareUpdate.SoftwareUpdateService(SoftwareUpdate.SoftwareUpdateServiceSettings.ForEvdaroAppService("ScreensServer")).AutomaticallyCheckForUpdates(true);
                }
                catch (Exception) { }
            }
            else
            {
                this.CheckForUpdatesMenuItem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Calls CheckLicense, then sleeps 60000 ms (one minute), forever. CheckLicense does its
        /// own error handling, so an exception inside a check does not end the loop.
        /// </summary>
        private void CheckLicensePeriodically()
        {
            while (true)
            {
                this.CheckLicense();
                System.Threading.Thread.Sleep(60000);
            }
        }

        /// <summary>
        /// The license query runs on the calling thread. The log and demo-mode update are then
        /// marshalled synchronously onto the UI thread with Dispatcher.Invoke.
        /// </summary>
        internal void CheckLicense()
        {
            bool isDongleFound = false;
            try
            {
                // If this call throws, isDongleFound stays false, and the dispatcher block below
                // still runs with that false result.
                isDongleFound = ScreensServer.Classes.Native.IsLicensed(this.evdaroApp.ElneLiaManager);
            }
            catch (Exception ex)
            {
                (App.Current as App).Log.Log(Localization.Localization.GetText("version_checker_could_not_perform_version_check"), ex);
                this.evdaroApp.RenderManager.RenderWindow.SetDemoMode(false);
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // A transition trace: first check false logs
                    // "version_checker_newer_version_not_available" as a warning; a later true
                    // logs "version_checker_running_newest_version" as info; a following false
                    // logs "version_checker_newer_version_available" as a warning; repeated equal
                    // results log nothing.
                    if (!this.dongleFound.HasValue || this.dongleFound.Value != isDongleFound)
                    {
                        (App.Current as App).Log.Log(isDongleFound ? evdaro.Logging.LogTypes.Info : evdaro.Logging.LogTypes.Warning, isDongleFound ? Localization.Localization.GetText("version_checker_running_newest_version") : this.dongleFound.HasValue ? Localization.Localization.GetText("version_checker_newer_version_available") : Localization.Localization.GetText("version_checker_newer_version_not_available"), null);
                    }
                    // The result is stored before SetDemoMode. If SetDemoMode throws, the catch
                    // below still forces demo mode off, and the next comparison uses the new
                    // value.
                    this.dongleFound = isDongleFound;
                    this.evdaroApp.RenderManager.RenderWindow.SetDemoMode(isDongleFound);
                }
                catch (Exception ex)
                {
                    (App.Current as App).Log.Log(Localization.Localization.GetText("version_checker_could_not_perform_version_check"), ex);
                    this.evdaroApp.RenderManager.RenderWindow.SetDemoMode(false);
                }
            }));
        }

        /// <summary>
        /// Makes RenderManager the binding source for the settings tab. It then wires every TextBox
        /// directly inside DimensionsStackPanel; children of any other type are skipped. It is
        /// called once from Window_Loaded, and calling it again would attach the handlers twice.
        /// </summary>
        private void LoadDimensionsForCurrentScreen()
        {
            this.SettingsTabItem.DataContext = evdaroApp.RenderManager;
            foreach (var textBox in this.DimensionsStackPanel.Children)
            {
                if (textBox is TextBox)
                {
                    (textBox as TextBox).TextChanged += ((object s, TextChangedEventArgs e) => {
                        // Edits whose UndoAction is Clear are skipped, such as text set
                        // programmatically from the binding. Only user edits are pushed back to
                        // the source, so a source update does not loop back.
                        if (e.UndoAction != UndoAction.Clear)
                        {
                            // Pushes the typed text to the bound setting at once instead of
                            // waiting for the binding's own update trigger. Each wired TextBox
                            // must therefore have a Text binding, otherwise b is null.
                            BindingExpression b = (textBox as TextBox).GetBindingExpression(TextBox.TextProperty);
                            b.UpdateSource();
                            this.UpdatePreview();
                        }
                    });
                    (textBox as TextBox).KeyUp += ((object s, KeyEventArgs e) => {
                        // Enter refreshes the preview again without changing the text.
                        if (e.Key == Key.Enter)
                        {
                            this.UpdatePreview();
                        }
                    });
                }
            }
        }

        private void UpdatePreview()
        {
            // The render window always takes its new position and size. The manager repositions
            // relative to this window only when ScaleLayouts is on.
            this.evdaroApp.RenderManager.RenderWindow.SetPositionAndSize();

            if(evdaroApp.RenderManager.Settings.ScaleLayouts)
            {
                this.evdaroApp.RenderManager.RepositionWindow(this);
            }
        }

        private void ShowRestartPanel()
        {
            this.RestartPanel.Visibility = Visibility.Visible;
        }

        private void screensServer_ReloadDefaultLayoutPerformed(object sender, EventArgs e)
        {
            // The slider's own handler is detached while the value is set. Otherwise setting the
            // slider would call ChangeBrightness again for a change the manager has just made.
            this.BrightnessSlider.ValueChanged -= BrightnessSlider_ValueChanged;
            this.BrightnessSlider.Value = this.evdaroApp.RenderManager.Brightness;
            this.BrightnessSlider.ValueChanged += BrightnessSlider_ValueChanged;
        }

        private void Logging_Logged(object sender, evdaro.Logging.LogEventArgs e)
        {
            // Info, Information and Success follow InfoCheckBox; Warning follows WarningsCheckBox;
            // Error, Exception and Fatal_Error follow ErrorsCheckBox. For example, a Warning with
            // WarningsCheckBox unchecked is neither listed nor sent to clients.
            if ((new evdaro.Logging.LogTypes[] { evdaro.Logging.LogTypes.Info, evdaro.Logging.LogTypes.Information, evdaro.Logging.LogTypes.Success }.Contains(e.Type) && InfoCheckBox.IsChecked == true) || (e.Type == evdaro.Logging.LogTypes.Warning && WarningsCheckBox.IsChecked == true) || (new evdaro.Logging.LogTypes[] { evdaro.Logging.LogTypes.Error, evdaro.Logging.LogTypes.Exception, evdaro.Logging.LogTypes.Fatal_Error }.Contains(e.Type) && ErrorsCheckBox.IsChecked == true))
            {
                // Insert at index 0 keeps the newest entry at the top of the list.
                LogListBox.Items.Insert(0, e);

                // Only entries that pass the filter above are forwarded, sent as ServerLogPacket
                // through the regular clients' communication object.
                ServerLogPacket packet = new ServerLogPacket();

                packet.Timestamp = e.Timestamp;
                packet.LogType = e.Type;
                packet.Message = e.Text;

                this.evdaroApp.RenderManager.ClientsCommunication.Send(packet);
            }
        }

        private void ReloadSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // DataContext is cleared and then set back to the same manager. Reassigning the same
            // object alone would not make the settings tab bindings re-read the reloaded values.
            this.evdaroApp.ReloadSettings();
            this.SettingsTabItem.DataContext = null;
            this.SettingsTabItem.DataContext = evdaroApp.RenderManager;
        }

        private void ShowCurrentRenderLayoutFilenameButton_Click(object sender, RoutedEventArgs e)
        {
            var renderLayout = this.evdaroApp.RenderManager.CurrentLayout;

            if (renderLayout != null)
            {
                // Hands the layout's XAML file name to Process.Start, so it opens with whatever
                // application the system associates with it.
                Process.Start(new ProcessStartInfo(renderLayout.XamlFilename, null));
                return;
            }

            MessageBox.Show(Localization.Localization.GetText("no_render_layout_loaded"), "Screens Server", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void BrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // This handler is detached so the manager's BrightnessChanged event, if raised by
            // ChangeBrightness, does not write back into the slider mid-drag. The slider value is
            // truncated to int, so 42.9 becomes 42.
            this.evdaroApp.RenderManager.BrightnessChanged -= screensServer_ReloadDefaultLayoutPerformed;
            this.evdaroApp.RenderManager.ChangeBrightness((int)e.NewValue);
            this.evdaroApp.RenderManager.BrightnessChanged += screensServer_ReloadDefaultLayoutPerformed;
        }

        private void ShutDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!evdaroApp.ElneLiaManager.HasDongle(2))
            {
                // When the dongle is locked, the machine shuts down immediately with no delay.
                // Otherwise it shuts down after shutdown's own delay.
                Process.Start(new ProcessStartInfo("shutdown.exe", "/s /t 0"));
                return;
            }

            // Replace turns the name into "shutdown". Without a /t argument, the shutdown
            // command's own default delay applies.
            Process.Start("shutdown.exe".Replace(".exe", ""), "/s");
        }

        private void CloseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The download runs on a new task. This catch only covers starting that task; failures
        /// during the download are logged inside DownloadNewestDongle.
        /// </summary>
        public void DownloadNewestDongleFromInternet()
        {
            (App.Current as App).Log.Log(evdaro.Logging.LogTypes.Info, Localization.Localization.GetText("trying_to_download_dongle_from_internet"));
            try
            {
                new System.Threading.Tasks.Task(new Action(this.DownloadNewestDongle)).Start();
            }
            catch (Exception ex)
            {
                (App.Current as App).Log.Log(Localization.Localization.GetText("could_not_download_dongle_from_internet"), ex);
            }
        }

        private void DownloadNewestDongle()
        {
            try
            {
                var uri = new Uri("https://downloads.example/dongle/dongle.dat");
                // The file is written as dongle.dat in the ScreensServer path.
                // WebClient.DownloadFile replaces any existing file there, and it blocks only the
                // background task.
                string filename = System.IO.Path.Combine(this.evdaroApp.Path.ScreensServer(), "dongle.dat");
                new System.Net.WebClient().DownloadFile(uri, filename);

                this.evdaroApp.Log.Log(evdaro.Logging.LogTypes.Success, Localization.Localization.GetText("dongle_downloaded_from_internet"), null);
            }
            catch (Exception ex)
            {
                this.evdaroApp.Log.Log(Localization.Localization.GetText("could_not_download_dongle_from_internet"), ex);
            }
        }

        private void OpenWorkingDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            var openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens at the current working directory. The setting changes only when the
            // user confirms with OK, and OnPropertyChanged is then raised so bindings on Settings
            // are notified.
            openFolderDialog.SelectedPath = this.evdaroApp.RenderManager.Settings.WorkingDirectory;
            if (openFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.evdaroApp.RenderManager.Settings.WorkingDirectory = openFolderDialog.SelectedPath;
                this.evdaroApp.RenderManager.Settings.OnPropertyChanged("");
            }
        }

        private void OpenWorkingDirectoryExternalButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the working directory through the shell. Any failure, for example a
                // missing or empty path, is silently ignored.
                Process.Start(this.evdaroApp.RenderManager.Settings.WorkingDirectory);
            }
            catch (Exception) { }
        }

        private void OpenRenderWindowDefaultLayoutButton_Click(object sender, RoutedEventArgs e)
        {
            // The user can name a new or existing XAML file. Whatever name is confirmed goes to
            // LoadLayout in the "Default" slot, exactly as with the open dialog below.
            var saveDialog = new Microsoft.Win32.SaveFileDialog();

            saveDialog.Filter = "Layout (*.xaml)|*.xaml";
            saveDialog.InitialDirectory = this.evdaroApp.RenderManager.Settings.WorkingDirectory;

            if (saveDialog.ShowDialog() == true)
            {
                this.LoadLayout(saveDialog.FileName);
            }
        }

        private void LoadRenderWindowDefaultLayoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var openDialog = new Microsoft.Win32.OpenFileDialog();

            openDialog.Filter = "Layout (*.xaml)|*.xaml";
            openDialog.InitialDirectory = this.evdaroApp.RenderManager.Settings.WorkingDirectory;

            if (openDialog.ShowDialog() == true)
            {
                this.LoadLayout(openDialog.FileName);
            }
        }

        private void LoadLayout(string filename)
        {
            // Surrounding double quotes are removed. The "Default" slot is then unloaded before
            // the new file is loaded into it and shown, so only one layout occupies that name.
            if (filename != null) { filename = filename.Trim('\"'); }
            this.evdaroApp.RenderManager.UnloadLayout("Default");
            this.evdaroApp.RenderManager.LoadLayout(filename, "Default", false);
            this.evdaroApp.RenderManager.ShowLayout("Default");
        }

        private void DisplayComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The sender is a MenuItem built in SelectScreenButton_Click, whose Tag holds the
            // screen's DeviceName. If that screen is no longer attached when the item is clicked,
            // nothing changes.
            var screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(m => m.DeviceName == (sender as MenuItem).Tag as string);

            if (screen == null) { return; }

            // Only the selected screen's pixel width and height are copied into the settings; its
            // X and Y position are not.
            this.evdaroApp.RenderManager.Settings.RenderScreenWidth = screen.Bounds.Width;
            this.evdaroApp.RenderManager.Settings.RenderScreenHeight = screen.Bounds.Height;

            this.evdaroApp.RenderManager.Settings.OnPropertyChanged("");
        }

        private void SelectScreenButton_Click(object sender, RoutedEventArgs e)
        {
            var screens = System.Windows.Forms.Screen.AllScreens;
            // A fresh menu listing every attached screen is built on each click. It is assigned to
            // the button and opened straight away, so a left click shows it.
            var contextMenu = new ContextMenu();
            contextMenu.Items.Clear();
            foreach (var screen in screens)
            {
                var item = new MenuItem();
                item.Header = $"{screen.DeviceName} {screen.Bounds.Width}x{screen.Bounds.Height}{screen.Bounds.X}:{screen.Bounds.Y} {(screen.Primary ? " (primary)" : "")}";
                item.Tag = screen.DeviceName;
                item.Click += DisplayComboBox_SelectionChanged;
                contextMenu.Items.Add(item);
            }
            (sender as Button).ContextMenu = contextMenu;
            contextMenu.IsOpen = true;
        }

        private void CheckDongleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var dongles = this.evdaroApp.ElneLiaManager.GetUsbDongleNetworks();

            // The activation status comes from HasDongle(2), separately from the list of dongles
            // found.
            var success = this.evdaroApp.ElneLiaManager.HasDongle(2);

            var message = "";

            MessageBoxImage image;
            // With dongles present, the message is a heading line, one "ID: …; Major version: …"
            // line per dongle, a blank line, then the activated or deactivated text.
            if (dongles.Count > 0)
            {
                message = string.Concat(message, Localization.Localization.GetText("your_dongle_information"), System.Environment.NewLine);
                message = String.Concat(message, String.Join(System.Environment.NewLine, dongles.Select(m => string.Format("ID: {0}; Major version: {1}", m.DongleId, m.MajorVersion))));
                message = String.Concat(message, System.Environment.NewLine, System.Environment.NewLine, Localization.Localization.GetText(success ? "dongle_activated" : "dongle_deactivated"));

                image = MessageBoxImage.Exclamation;
            }
            else
            {
                message = Localization.Localization.GetText("no_usb_dongle_found");
                image = MessageBoxImage.Information;
            }

            // The message is copied to the clipboard before the box is shown, so it can be pasted
            // even after the box is dismissed.
            Clipboard.SetText(message);

            MessageBox.Show(message, "dongle_information", MessageBoxButton.OK, image);
        }

        private void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The restart panel is shown only when the update dialog returns true.
            if (new SoftwareUpdate.SoftwareUpdateService(SoftwareUpdate.SoftwareUpdateServiceSettings.ForEvdaroAppService("ScreensServer")).CheckForUpdatesAndShowDialog() == true)
            {
                this.ShowRestartPanel();
            }
        }

        private void ClearLogButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the on-screen list is cleared; entries already sent to clients are unaffected.
            this.LogListBox.Items.Clear();
        }
    }
}

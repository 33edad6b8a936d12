/*
 * Sets up the main window once it has loaded: it restores the window position, loads
 * "profile.profile" from the documents folder into App.Profile, binds its controls to the
 * profile's rtnms, ports and display groups, connects the ports, and starts a background update
 * check. The menu handlers open settings editors and save once the dialog closes. Closing the
 * window saves only the profile settings; the program settings are saved and the profile closed in
 * App.OnExit. The handlers rely on the app field that Window_Loaded sets.
 */
using evdaro.DisplayTool.Profile;
using evdaro.Settings;
using evdaro.UserInterface;
using evdaro.Wpf;
using SoftwareUpdate;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace evdaro.DisplayTool
{

    #region Class MainWindow

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Variables

        private App app;
        private SoftwareUpdateService _updateService;

        #endregion

        #region Constructor

        public MainWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Initiation

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // get application
            app = System.Windows.Application.Current as App;
            // Stops here when the current application is not an App, leaving the profile unloaded
            // and app null.
            if (app == null)
                return;

            // restore window position
            new WindowPosition(app.Settings.WindowPosition, this);

            // load profile
            LoadProfile(Path.Combine(app.DocumentsPath, "profile.profile"));

            // check for updates in background
            Task.Run(() =>
            {
                // Any failure in the update check is swallowed so it never reaches the UI.
                // _updateService is set on a worker thread, so it stays null until the constructor
                // returns, which CheckForUpdatesMenuItem_Click tests for.
                try
                {
                    _updateService = new SoftwareUpdateService(SoftwareUpdateServiceSettings.ForEvdaroAppService("evdaro.Tools"));
                    _updateService.AutomaticallyCheckForUpdates();
                }
                catch (Exception)
                {
                }
            });
        }
        /// <summary>
        /// Closes the old profile before the new one connects its ports. The template sleep
        /// duration is passed as a delegate, so the display groups read the current program setting
        /// on every pass. The filename is stored as the last loaded profile.
        /// </summary>
        private void LoadProfile(string filename)
        {
            // close previous profile
            if (app.Profile != null)
                app.Profile.Close();

            // load profile
            app.Profile = Profile.Profile.Load(filename, () => app.Settings.TemplateSleepDuration, new SynchronizeInvokeWrapper(Dispatcher));
            app.Settings.LastLoadedProfileFilename = filename;
            ProfileFilenameItem.Content = filename;

            // bind controls
            RtnmControl.DataContext = app.Profile.Rtnms;
            PortsItemsControl.ItemsSource = app.Profile.Ports;
            DisplayGroupsItemsControl.ItemsSource = app.Profile.DisplayGroups;

            // connect ports
            app.Profile.Connect();

            // set rtnm controls
            RtnmBrightnessSlider.Value = app.Profile.Settings.RtnmBrightness;
            // The handler is attached only after the saved brightness is applied, so setting the
            // initial value sends no brightness command.
            RtnmBrightnessSlider.ValueChanged += RtnmBrightnessSlider_ValueChanged;
            if (!app.Profile.Settings.RtnmForward)
                RtnmTemplateRadioButton.IsChecked = true;
            if (app.Profile.Settings.Rtnms.Length == 0)
                RtnmElement.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Events

        /// <summary>
        /// The command goes only to rtnms whose output port is enabled, but the value, truncated to
        /// int (for example 7.6 becomes 7), is always stored in the profile settings and applied
        /// again on the next load.
        /// </summary>
        private void RtnmBrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // change brightness of all enabled rtnms
            foreach (Rtnm rtnm in app.Profile.Rtnms)
                if (rtnm.PortOut.Port.Settings.Enabled)
                    rtnm.PortOut.ChangeBrightness((int)e.NewValue);

            app.Profile.Settings.RtnmBrightness = (int)e.NewValue;
        }
        private void ProfileSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // invoke edit profile settings window
            EditSettings editSettingsWindow = new EditSettings(app.Profile.Settings);
            editSettingsWindow.ShowDialog();
            // Saved whatever way the dialog was closed, because the editor changes the settings
            // object directly.
            app.Profile.Settings.Save();
        }
        private void SettingsMenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // invoke edit program settings window
            EditSettings editSettingsWindow = new EditSettings(app.Settings);
            editSettingsWindow.ShowDialog();
            app.Settings.Save();
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // ask before closing if enabled
            if (app.Settings.AskBeforeClosing && MessageBox.Show("Do you really want to quit evdaro.DisplayTool?", "Quit", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                // Cancelling keeps the window open and skips the save below.
                e.Cancel = true;
                return;
            }

            app.Profile.Settings.Save();
        }
        private void RtnmForwardRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checks app because this event can fire before Window_Loaded has set it.
            if (app != null)
                app.Profile.Settings.RtnmForward = true;
        }
        private void RtnmTemplateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            app.Profile.Settings.RtnmForward = false;
        }
        private void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_updateService != null)
                _updateService.CheckForUpdatesAndShowDialog();
        }
        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new AboutDialog("evdaro.DisplayTool", "info@company.example").ShowDialog();
        }

        #endregion
    }

    #endregion

}

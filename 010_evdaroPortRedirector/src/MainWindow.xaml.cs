/*
 * Main window that shows the mappings and ports, connects the ports once it has loaded, and starts
 * an update check in the background. Its menus open the settings, update and about dialogs.
 */
using evdaro.Settings;
using System.Threading.Tasks;
using System.Windows;
using SoftwareUpdate;
using System;
using evdaro.UserInterface;
using evdaro.Wpf;

namespace evdaro.PortRedirector
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private App app;
        private SoftwareUpdateService _updateService;

        public MainWindow()
        {
            InitializeComponent();
            this.app = Application.Current as App;

            // Without the App instance there are no settings, so restoring the window position is
            // skipped.
            if (this.app == null) return;
            new WindowPosition(this.app.Settings.WindowPosition, this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Ports are connected only after the lists are bound; the mappings already subscribed
            // to port events when the manager was built.
            MappingsItemsControl.ItemsSource = this.app.Mappings.Mappings;
            PortsItemsControl.ItemsSource = this.app.Mappings.Ports;

            this.app.Mappings.Connect();

            Task.Run(() =>
            {
                // Any failure while creating the update service is swallowed and leaves
                // _updateService null, which the update menu handler tolerates.
                try
                {
                    _updateService = new SoftwareUpdateService(SoftwareUpdateServiceSettings.ForEvdaroAppService("evdaro.Tools"));
                    _updateService.AutomaticallyCheckForUpdates();
                }
                catch (Exception)
                { };
            });
        }

        private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            EditSettings form = new EditSettings(this.app.Settings);
            form.ShowDialog();
            // Settings are saved whatever the dialog result.
            this.app.Settings.Save();
        }

        private void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _updateService?.CheckForUpdatesAndShowDialog();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new AboutDialog("evdaro.PortRedirector", "info@evdaro.com").ShowDialog();
        }
    }
}

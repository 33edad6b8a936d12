/*
 * Shows the device's lines, lets the user send commands to it, and runs the menu actions.
 * Window_Loaded takes the shared objects from App and binds the two status bar items to the device
 * and the output port. It then connects the output port, subscribes to the device's LineReceived
 * event and starts an update check in the background. The menu handlers open the settings dialog,
 * check for updates on demand and show the about box.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using evdaro.Communication;
using evdaro.Communication.Timing.Usb;
using evdaro.Communication.Timing.Usb.Wpf;
using evdaro.Communication.Wpf;
using evdaro.Wpf;
using SoftwareUpdate;

namespace evdaro.TimyUsbToNetwork
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Instance Variables
        private App app;
        private SoftwareUpdateService _updateService;
        #endregion

        #region GUI Event Handlers
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.app = System.Windows.Application.Current as App;
            // If the running application is not App, the window loads with no status bar binding,
            // no connection and no subscription.
            if (this.app == null)
            {
                return;
            }

            // Causes the derived items on the status bar to update automatically:            
            new evdaro.Communication.Timing.Usb.Wpf.StatusBarItem(this.app.TimyUsb, 
                                                                     this.TimyUsbItem);
            new evdaro.Communication.Wpf.StatusBarItem(this.app.OutputPort, this.OutputPortItem);

            // Lines between the Timy and the clients go through the app's Bridge, joined at start-up.
            this.app.OutputPort.Connect();
            
            // TimyUsb:
            this.app.TimyUsb.LineReceived += this.TimyUsb_LineReceived;

            // Runs on the thread pool so the window is not held up, and any exception is swallowed
            // so a failed check leaves the rest of the program running.
            Task.Run(() =>
            {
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
        #endregion

        #region Methods
        /// <summary>
        /// Each device line is shown at the top of the list (the Bridge forwards and logs it).
        /// </summary>
        private void TimyUsb_LineReceived(object sender, DataReceivedEventArgs e)
        {
            // Inserting at index 0 keeps the newest line on top; for example, data "X" from device
            // 1 is shown as "Timy #1: X".
            this.LogListBox.Items.Insert(0, "Timy #" + e.Device.Id.ToString() + ": " + e.Data);
        }

        private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.app.Settings.ShowDialog();
        }

        private void SendTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return sends; other keys just edit the text.
            if (e.Key == Key.Return)
            {
                this.app.TimyUsb.SendCommand(this.SendTextBox.Text);
                // The text is kept and selected, so typing replaces it and a second Return sends
                // it again.
                this.SendTextBox.SelectAll();
            }
        }

        private void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until the background task has created the service, or if creating it
            // failed.
            _updateService?.CheckForUpdatesAndShowDialog();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutDialog dialog = new AboutDialog("evdaro.TimyUsbToNetwork", "info@timing-vendor.example");
            dialog.ShowDialog();
        }
        #endregion
    }
}

/*
 * Edits one TimingSettings taken from the DataContext. On load it fills the device, serial port
 * and baud rate lists and preselects the current values. Choosing a different device resets the
 * settings to that device's defaults. The serial grid or the TCP client grid is shown to match the
 * settings' layer.
 */
namespace evdaro.Communication.Timing
{
    using global::System.Collections.Generic;
    using global::System.Windows;
    using global::System.Windows.Controls;

    using evdaro.Communication.Serial;
    using global::System.Windows.Input;

    using global::System.Text;

    /// <summary>
    /// Interaction logic for SimpleTimingSettingsControl.xaml
    /// </summary>
    public partial class SimpleTimingSettingsControl : UserControl
    {
        TimingSettings settings;

        SupportedTimingDeviceFacade supportedDevices;

        public SimpleTimingSettingsControl()
        {
            this.InitializeComponent();
        }

        private void userControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a TimingSettings DataContext the load step stops here and the lists stay
            // unfilled.
            this.settings = this.DataContext as TimingSettings;

            if (this.settings == null)
            {
                return;
            }

            // Only the standard device choice is used here; CreateForStandardOnly fixes the USB
            // selection.
            this.supportedDevices = SupportedTimingDeviceFacade.CreateForStandardOnly(this.settings.Device);

            this.DevicesComboBox.DataContext = this.supportedDevices;

            this.PortsComboBox.Items.Clear();
            foreach (string s in SerialPort.AvailablePorts)
            {
                this.PortsComboBox.Items.Add(s);
            }
            // Set after the items are added so the current port can be matched among them.
            this.PortsComboBox.SelectedItem = this.settings.SerialSettings.Port;

            this.BaudratesComboBox.Items.Clear();
            foreach (int baudrate in SerialPort.ValidBaudrates)
            {
                this.BaudratesComboBox.Items.Add(baudrate);
            }
            this.BaudratesComboBox.SelectedItem = this.settings.SerialSettings.Baudrate;

            this.UpdateLayerVisibilities();
        }

        private void devicesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.settings = this.DataContext as TimingSettings;
            TimingDevice selectedDevice = this.DevicesComboBox.SelectedItem as TimingDevice;
            if (selectedDevice == null) return;
            Devices newDevice = selectedDevice.Device;
            // Defaults are applied only when the device really changes, so reselecting the same
            // device keeps edited values.
            if (this.settings.Device != newDevice)
            {
                this.settings.Device = newDevice;
                this.settings.AppyDefaultSettings();
                this.settings.OnPropertyChanged("");
            }
            // Runs even when the device is unchanged, so the grids match the current layer.
            this.UpdateLayerVisibilities();
        }

        private void UpdateLayerVisibilities()
        {
            // Any layer other than Serial and TcpClient collapses both grids.
            this.SerialGrid.Visibility = this.settings.Layer == CommunicationSettings.enumLayer.Serial ? Visibility.Visible : Visibility.Collapsed;
            this.TcpClientGrid.Visibility = this.settings.Layer == CommunicationSettings.enumLayer.TcpClient ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnApplyDefaultSettings(object sender, RoutedEventArgs e)
        {
            this.settings = this.DataContext as TimingSettings;
            // Reapplies the current device's defaults on request, then raises a change
            // notification so bound fields reread the settings.
            this.settings.AppyDefaultSettings();
            this.settings.OnPropertyChanged("");
        }
    }
}

/*
 * Edits a TimingSettings taken from the DataContext. On load it fills the device, port and baud
 * rate lists and selects the current values. Choosing another device merges that device's defaults
 * into the settings, and UpdateLayerVisibility then shows only the serial or TCP client panel that
 * matches the settings' Layer.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Interaction logic for SimpleTimingSettingsControl.xaml
    /// </summary>
    public partial class SimpleTimingSettingsControl : System.Windows.Controls.UserControl
    {
        private TimingSettings settings;
        SupportedTimingDeviceFacade deviceFacade;

        public SimpleTimingSettingsControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            settings = DataContext as TimingSettings;
            // When there is no TimingSettings, the lists stay unfilled and no facade is created.
            if (settings == null) return;

            deviceFacade = SupportedTimingDeviceFacade.CreateForStandardOnly(settings.Device);
            DevicesComboBox.DataContext = deviceFacade;

            PortsComboBox.Items.Clear();
            foreach (string port in evdaro.Communication.Serial.SerialPort.AvailablePorts) PortsComboBox.Items.Add(port);
            // A port that is not in the available list, such as the default COMx, leaves nothing
            // selected.
            PortsComboBox.SelectedItem = settings.SerialSettings.Port;

            BaudratesComboBox.Items.Clear();
            int[] v = evdaro.Communication.Serial.SerialPort.ValidBaudrates;
            for (int i = 0; i < v.Length; i++)
            {
                int h = v[i];
                BaudratesComboBox.Items.Add(h);
            }
            BaudratesComboBox.SelectedItem = settings.SerialSettings.Baudrate;
            UpdateLayerVisibility();
        }

        private void DevicesComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            settings = DataContext as TimingSettings;
            Devices d = (DevicesComboBox.SelectedItem as TimingDevice).Device;
            // Reselecting the same device keeps the user's edits. A new device overwrites the
            // layer, delimiters, serial fields and remote and listening ports, and a device not
            // covered by the defaults switch throws NotSupportedException.
            if (settings.Device != d)
            {
                settings.Device = d;
                settings.AppyDefaultSettings();
                settings.OnPropertyChanged("");
            }
            UpdateLayerVisibility();
        }

        private void UpdateLayerVisibility()
        {
            // Any layer other than Serial or TcpClient collapses both grids.
            SerialGrid.Visibility = (settings.Layer == CommunicationSettings.enumLayer.Serial) ? Visibility.Visible : Visibility.Collapsed;
            TcpClientGrid.Visibility = (settings.Layer == CommunicationSettings.enumLayer.TcpClient) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ApplyDefaultSettingsMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unlike the selection handler, this reapplies the defaults even when the device has
            // not changed.
            settings = DataContext as TimingSettings;
            settings.AppyDefaultSettings();
            settings.OnPropertyChanged("");
        }
    }
}

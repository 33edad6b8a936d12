/*
 * Dialog for expert settings bound to the additional timing's settings. On load it can hide two
 * camera-instance rows, fills the wind speed port and baud rate lists, and preselects the stored
 * values. Apply writes the selections back and closes with a true result.
 */
using evdaro.Communication.Serial;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.AdditionalTimingLibrary
{
    /// <summary>
    /// Interaktionslogik für ExpertSettingsWindow.xaml
    /// </summary>
    public partial class ExpertSettingsWindow : Window
    {
        private AdditionalTiming m_AdditionalTiming;
        public bool ShowOnlyAlgeDevices;
        /// <summary>
        /// Must be set before the window loads. When false, rows 4 and 5 of the settings grid
        /// collapse to zero height.
        /// </summary>
        public bool ShowIdCamInstanceSettings;

        public ExpertSettingsWindow()
        {
            this.InitializeComponent();
        }

        public ExpertSettingsWindow(AdditionalTiming additionalTiming)
        {
            this.m_AdditionalTiming = additionalTiming;
            // Bindings in the markup see the settings object as their data context.
            this.DataContext = additionalTiming.Settings;
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ShowIdCamInstanceSettings)
                this.SettingsGrid.RowDefinitions[4].Height = new GridLength(0);
            if (!ShowIdCamInstanceSettings)
                this.SettingsGrid.RowDefinitions[5].Height = new GridLength(0);
            this.WindspeedPortsComboBox.Items.Clear();
            foreach (string port in SerialPort.AvailablePorts)
            {
                this.WindspeedPortsComboBox.Items.Add(port);
            }
            // If the stored port is not among the available ones, no item gets selected.
            this.WindspeedPortsComboBox.SelectedItem = this.m_AdditionalTiming.Settings.Windspeed.PortSettings.SerialSettings.Port;
            this.WindspeedBaudratesComboBox.Items.Clear();
            foreach(int baudrate in SerialPort.ValidBaudrates)
            {
                this.WindspeedBaudratesComboBox.Items.Add(baudrate);
            }
            this.WindspeedBaudratesComboBox.SelectedItem = this.m_AdditionalTiming.Settings.Windspeed.PortSettings.SerialSettings.Baudrate;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            SerialSettings serial = this.m_AdditionalTiming.Settings.Windspeed.PortSettings.SerialSettings;
            // An empty selection keeps the current port and baud rate instead of clearing them.
            serial.Port = (this.WindspeedPortsComboBox.SelectedItem as string) ?? serial.Port;
            serial.Baudrate = (this.WindspeedBaudratesComboBox.SelectedItem as int?) ?? serial.Baudrate;
            this.DialogResult = true;
        }

        private void HelpLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_AdditionalTiming.Settings.ShowDialog();
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.Timing.Usb
{
    /// <summary>
    /// Interaction logic for TimyUsbSettingsControl.xaml
    /// </summary>
    public partial class TimyUsbSettingsControl : UserControl
    {
        private AlgeTimyUsbSettings settings;
        private SupportedTimingDeviceFacade supportedDevices;

        public TimyUsbSettingsControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The settings come from the DataContext. If it is not an AlgeTimyUsbSettings, the
            // control stays unbound and the device list is never built.
            this.settings = this.DataContext as AlgeTimyUsbSettings;
            if (settings == null) return;
            // Seeds the list with the stored program, cast between the two device enums by their
            // numeric value.
            this.supportedDevices = SupportedTimingDeviceFacade.CreateForUsbOnly((Devices)settings.Program);
            ProgramComboBox.DataContext = supportedDevices;
        }

        private void ProgramComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writes the chosen entry back by numeric value into the program enum; nothing is
            // written while no TimingDevice item is selected.
            if (ProgramComboBox.SelectedItem is TimingDevice device)
                settings.Program = (TimyDevices)device.Device;
        }
    }
}

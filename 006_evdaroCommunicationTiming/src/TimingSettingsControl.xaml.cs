/*
 * A WPF user control that edits the TimingSettings object given as its DataContext. When loaded,
 * it binds the device combo box to a facade built from the current device. A selection change
 * writes the new device, reapplies that device's default communication settings and raises
 * DeviceChanged. The menu item resets the current device's defaults.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Interaktionslogik für TimingSettingsControl.xaml
    /// </summary>
    public partial class TimingSettingsControl : UserControl
    {
        public TimingSettingsControl()
        {
            InitializeComponent();
        }

        private TimingSettings timingSettings;
        private SupportedTimingDeviceFacade supportedTimingDeviceFacade;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.timingSettings = this.DataContext as TimingSettings;
            // Without a TimingSettings DataContext the combo box stays unbound.
            if (this.timingSettings == null) return;

            this.supportedTimingDeviceFacade = SupportedTimingDeviceFacade.CreateForStandardOnly(timingSettings.Device);
            DevicesComboBox.DataContext = this.supportedTimingDeviceFacade;

        }

        private void DevicesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.timingSettings = this.DataContext as TimingSettings;

            var oldDevice = this.timingSettings.Device;
            // Nothing is done when nothing is selected or the item is not a TimingDevice.
            var selectedDevice = DevicesComboBox.SelectedItem as TimingDevice;
            if (selectedDevice == null) return;
            var newDevice = selectedDevice.Device;

            // Defaults are reapplied only on a real change, so selecting the same device keeps
            // manual edits. The empty property name tells bindings that every property changed, so
            // the whole form refreshes after the merge.
            if (newDevice != this.timingSettings.Device)
            {
                this.timingSettings.Device = newDevice;
                this.timingSettings.AppyDefaultSettings();
                this.timingSettings.OnPropertyChanged("");
            }

            // Raised for every selected TimingDevice, even an unchanged one, in which case
            // OldDevice equals NewDevice.
            evdaro.Assorted.Events.OnEvent(DeviceChanged, this, new TimingSettingsDeviceChangedEventArgs()
                                      {
                                          NewDevice = newDevice,
                                          OldDevice = oldDevice
                                      });
        }

        /// <summary>
        /// Wird ausgelöst wenn im Dialog ein anderes Timinggerät gewählt wird.
        /// </summary>
        public event EventHandler<TimingSettingsDeviceChangedEventArgs> DeviceChanged;

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.timingSettings = this.DataContext as TimingSettings;
            // Overwrites the communication fields with the preset for the current device. For a
            // device without a preset, AppyDefaultSettings throws NotSupportedException.
            this.timingSettings.AppyDefaultSettings();
            this.timingSettings.OnPropertyChanged("");
        }
    }

    public class TimingSettingsDeviceChangedEventArgs : EventArgs
    {
        public Devices OldDevice { get; set; }
        public Devices NewDevice { get; set; }
    }
}

/*
 * Edits one TimingSettings taken from DataContext. On load it builds a standard-only device facade
 * for the current device and gives it to the device combo box. On a selection change it writes the
 * new device, applies that device's default settings and raises DeviceChanged with the old and new
 * devices.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using evdaro.Assorted;

namespace evdaro.Communication.Timing
{
	/// <summary>
	/// Interaction logic for TimingSettingsControl.xaml
	/// </summary>
	public partial class TimingSettingsControl : UserControl
	{
		public TimingSettingsControl()
		{
			this.InitializeComponent();
		}
		
		TimingSettings timingSettings;
		SupportedTimingDeviceFacade supportedTimingDeviceFacade;
		
		void UserControlLoaded(object sender, RoutedEventArgs e)
		{
			this.timingSettings = this.DataContext as TimingSettings;
			
			if (timingSettings != null)
			{
				this.supportedTimingDeviceFacade = SupportedTimingDeviceFacade.CreateForStandardOnly(timingSettings.Device);
				this.DevicesComboBox.DataContext = supportedTimingDeviceFacade;
			}
		}
		
		void DevicesComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// DataContext is re-read on each change and must be a TimingSettings, or reading
			// Device throws.
			this.timingSettings = this.DataContext as TimingSettings;
			
			var oldDevice = timingSettings.Device;
			
			var selectedDevice = this.DevicesComboBox.SelectedItem as TimingDevice;
			if (selectedDevice == null)
				return;
			var device = selectedDevice.Device;
			
			// Defaults are applied only when the device really changes, but DeviceChanged below is
			// raised even when old and new are equal.
			if (device != timingSettings.Device)
			{
				timingSettings.Device = device;
				
				timingSettings.AppyDefaultSettings();
				timingSettings.OnPropertyChanged("");
			}
			
			Events.OnEvent(this.DeviceChanged, this, new TimingSettingsDeviceChangedEventArgs{NewDevice = device, OldDevice = oldDevice});
		}
		
		public event EventHandler<TimingSettingsDeviceChangedEventArgs> DeviceChanged;
		
		void ResetToDefaultsClick(object sender, RoutedEventArgs e)
		{
			this.timingSettings = this.DataContext as TimingSettings;
			
			timingSettings.AppyDefaultSettings();
			timingSettings.OnPropertyChanged("");
		}
	}
	
	/// <summary>
	/// Carries the device before and after a combo box selection change.
	/// </summary>
	public class TimingSettingsDeviceChangedEventArgs : EventArgs
	{
		Devices oldDevice;
		public Devices OldDevice
		{
			get { return oldDevice; }
			set { oldDevice = value; }
		}
		
		Devices newDevice;
		public Devices NewDevice
		{
			get { return newDevice; }
			set { newDevice = value; }
		}
	}
}

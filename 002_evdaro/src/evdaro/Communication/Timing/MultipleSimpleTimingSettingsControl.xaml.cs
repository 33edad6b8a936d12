/*
 * Edits a list of timing settings supplied through DataContext. Add appends a new TimingSettings,
 * Remove deletes the selected one, and both then rebind the ListBox and raise DeviceAddedOrRemoved
 * with a new EventArgs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.Timing
{
	/// <summary>
	/// Interaction logic for MultipleSimpleTimingSettingsControl.xaml
	/// </summary>
	public partial class MultipleSimpleTimingSettingsControl : UserControl
	{
		public MultipleSimpleTimingSettingsControl()
		{
			this.InitializeComponent();
		}

		IList<TimingSettings> timingSettingsList;

		void UserControlLoaded(object sender, RoutedEventArgs e)
		{
			// Stays null if DataContext is not an IList of TimingSettings, and both click handlers
			// then throw on the list.
			timingSettingsList = this.DataContext as IList<TimingSettings>;
		}

        public event EventHandler<EventArgs> DeviceAddedOrRemoved;
		
		void AddButtonClick(object sender, RoutedEventArgs e)
		{
			var newSettings = new TimingSettings();
			timingSettingsList.Add(newSettings);
			// Clearing and resetting ItemsSource makes the ListBox re-read the list, which matters
			// when the list raises no change notifications.
			listBox1.ItemsSource = null;
			listBox1.ItemsSource = timingSettingsList;
			
            if (this.DeviceAddedOrRemoved != null)
            {
                this.DeviceAddedOrRemoved(this, new EventArgs());
            }
		}
		
		void RemoveButtonClick(object sender, RoutedEventArgs e)
		{
			var selectedDevice = this.listBox1.SelectedItem as TimingSettings;
			
			var result = this.timingSettingsList.Remove(selectedDevice);
			this.listBox1.ItemsSource = null;
			
			listBox1.ItemsSource = timingSettingsList;
			
            if (this.DeviceAddedOrRemoved != null)
            {
                this.DeviceAddedOrRemoved(this, new EventArgs());
            }
		}
	}
}

/*
 * Gives the same add/remove editing of a DataContext list of TimingSettings as the simple variant,
 * except that DeviceAddedOrRemoved handlers receive null instead of an EventArgs instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.Timing
{
	/// <summary>
	/// Interaction logic for MultipleTimingSettingsControl.xaml
	/// </summary>
	public partial class MultipleTimingSettingsControl : UserControl
	{
		public MultipleTimingSettingsControl()
		{
			this.InitializeComponent();
		}

		IList<TimingSettings> timingSettingsList;

		void UserControlLoaded(object sender, RoutedEventArgs e)
		{
			// The handlers below assume this cast succeeded; a DataContext that is not such a list
			// leaves the field null.
			timingSettingsList = this.DataContext as IList<TimingSettings>;
		}
		
        public event EventHandler<EventArgs> DeviceAddedOrRemoved;
		
		void AddButtonClick(object sender, RoutedEventArgs e)
		{
			var newSettings = new TimingSettings();
			timingSettingsList.Add(newSettings);
			listBox1.ItemsSource = null;
			listBox1.ItemsSource = timingSettingsList;
			
			if (this.DeviceAddedOrRemoved != null)
			{
				this.DeviceAddedOrRemoved(this, null);
			}
		}
		
		void RemoveButtonClick(object sender, RoutedEventArgs e)
		{
			var selectedDevice = this.listBox1.SelectedItem as TimingSettings;
			
			// With nothing selected, null is passed to Remove, yet the ListBox is still rebound
			// and the event still raised.
			var result = this.timingSettingsList.Remove(selectedDevice);
			this.listBox1.ItemsSource = null;
			
			listBox1.ItemsSource = timingSettingsList;
			
			if (this.DeviceAddedOrRemoved != null)
			{
				this.DeviceAddedOrRemoved(this, null);
			}
		}
	}
}

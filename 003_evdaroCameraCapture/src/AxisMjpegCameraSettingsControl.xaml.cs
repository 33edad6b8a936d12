/*
 * Host entry panel for the camera settings. When its DataContext is an
 * AxisMjpegCameraCaptureSettings, it fills the host combo box with the shared IpPresets, and
 * picking an entry copies it into the editable text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture
{
	/// <summary>
	/// Interaction logic for AxisMjpegCameraSettingsControl.xaml
	/// </summary>
	public partial class AxisMjpegCameraSettingsControl : UserControl
	{
		private AxisMjpegCameraCaptureSettings settings;

		public static List<string> IpPresets { get; set; }

		public AxisMjpegCameraSettingsControl()
		{
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			settings = this.DataContext as AxisMjpegCameraCaptureSettings;
			if (settings == null) return;
			// IpPresets must be assigned before the control loads, or this loop throws.
			foreach (var ipPreset in IpPresets)
				HostTextBox.Items.Add(ipPreset);
		}

		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (HostTextBox.SelectedItem != null)
				HostTextBox.Text = HostTextBox.SelectedItem.ToString();
		}
	}
}

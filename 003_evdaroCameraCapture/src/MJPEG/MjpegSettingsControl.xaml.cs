/*
 * Code-behind for the MJPEG settings form, which enables only the inputs that the chosen camera
 * type uses.
 */
using evdaro.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture.Mjpeg
{
    /// <summary>
    /// Interaction logic for MjpegSettingsControl.xaml
    /// </summary>
    public partial class MjpegSettingsControl : UserControl
    {
        public MjpegSettingsControl()
        {
            InitializeComponent();
        }

        private void Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assumes DataContext is a MjpegCameraSettings. RequestUri is editable only for Other,
            // and the Axis profile and camera number only for Axis, so Hikvision leaves all three
            // disabled.
            var mjpegCameraSettings = (this.DataContext as MjpegCameraSettings)!;
            RequestUriTextBox.IsEnabled = mjpegCameraSettings.Type == MjpegCameraTypes.Other;
            AxisStreamProfileNameTextBox.IsEnabled = mjpegCameraSettings.Type == MjpegCameraTypes.Axis;
            AxisCameraNumberTextBox.IsEnabled = mjpegCameraSettings.Type == MjpegCameraTypes.Axis;
        }
    }
}

/*
 * Code-behind for a settings panel. Once it has loaded, it fills the camera-type combo box from
 * the enum and selects the type held by the settings bound as DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Interaction logic for MjpegCameraSettingsControl.xaml
    /// </summary>
    public partial class MjpegCameraSettingsControl
    {
        MjpegCameraCaptureSettings mSettings;

        public MjpegCameraSettingsControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mSettings = DataContext as MjpegCameraCaptureSettings;
            // If the DataContext isn't MJPEG settings, the combo box is left untouched.
            if (mSettings == null)
            {
                return;
            }
            CameraTypesComboBox.Items.Clear();

            foreach (var cameraType in Enum.GetValues(typeof(MjpegCameraCaptureSettings.MjpegCameraTypes)))
            {
                CameraTypesComboBox.Items.Add(cameraType);
            }
            // The enum value is used as the index; this matches because GetValues lists values in
            // ascending order and Custom is 0.
            CameraTypesComboBox.SelectedIndex = (int)mSettings.CameraType;
        }
    }
}

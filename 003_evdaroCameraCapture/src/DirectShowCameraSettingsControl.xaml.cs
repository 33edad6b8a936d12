/*
 * Settings view that, once loaded with DirectShowCameraCaptureSettings as its DataContext, fills
 * the camera combo box with current device names; any other DataContext leaves the list untouched.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture
{
    public partial class DirectShowCameraSettingsControl : UserControl
    {
        DirectShowCameraCaptureSettings settings;

        public DirectShowCameraSettingsControl()
        {
            InitializeComponent();
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            settings = DataContext as DirectShowCameraCaptureSettings;

            if (settings == null) return;
            
            // Cleared first so that loading the control again does not duplicate entries.
            CamerasComboBox.Items.Clear();
            foreach (DirectShowCameraCaptureDevice device in DirectShowCameraCaptureDevice.AvailableCaptureDevices)
            {
                CamerasComboBox.Items.Add(device.Name);
            }
        }
    }
}

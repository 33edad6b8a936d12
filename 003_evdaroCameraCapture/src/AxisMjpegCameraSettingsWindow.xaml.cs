/*
 * Provides the dialog for viewing and changing an Axis MJPEG camera's settings. The constructor
 * that takes a camera supplies the object the window binds to, reads from and writes to. On load
 * it fills the white balance and exposure lists, sets the camera as DataContext and reads the
 * current values. The two buttons repeat the read or call Set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture
{
    public partial class AxisMjpegCameraSettingsWindow : Window
    {
        AxisMjpegCameraCapture camera;

        public AxisMjpegCameraSettingsWindow()
        {
            InitializeComponent();
        }

        public AxisMjpegCameraSettingsWindow(AxisMjpegCameraCapture camera)
            : this()
        {
            this.camera = camera;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WhiteBalanceComboBox.ItemsSource = WhiteBalance.Values;
            // Minimum and maximum exposure boxes share the same ExposureTime.Values list of
            // choices.
            MaxExposureTimesComboBox.ItemsSource = ExposureTime.Values;
            MinExposureTimesComboBox.ItemsSource = ExposureTime.Values;

            DataContext = camera;
            
            // This runs after DataContext is set, so the window's bindings already point at the
            // camera that Read is called on.
            ReadValues();
        }

        /// <summary>
        /// Read errors are shown to the user and the window stays open. Set errors are shown
        /// the same way.
        /// </summary>
        private void ReadValues()
        {
            try
            {
                camera.Read();
            }
            catch (Exception x)
            {
                MessageBox.Show("The following error occured when trying to read from the camera:" +
                    Environment.NewLine + x.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ReadValuesButton_Click(object sender, RoutedEventArgs e)
        {
            ReadValues();
        }

        private void SetValuesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On failure the window stays open with its current values, so the user can retry.
                camera.Set();
            }
            catch (Exception x)
            {
                MessageBox.Show("The following error occured when trying to write to the camera:" +
                    Environment.NewLine + x.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

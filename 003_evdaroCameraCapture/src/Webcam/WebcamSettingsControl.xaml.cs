/*
 * Code-behind that, once the control loads, replaces a WebcamCaptureSettings data context with a
 * view model that wraps it.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture.Webcam
{
    /// <summary>
    /// Interaction logic for WebcamSettingsControl.xaml
    /// </summary>
    public partial class WebcamSettingsControl : UserControl
    {
        public WebcamSettingsControl()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Any other data context, including a view model that is already wrapped, is left
            // unchanged.
            if (DataContext is not WebcamCaptureSettings settings) return;
            DataContext = new WebcamCaptureSettingsViewModel() {Settings = settings};
        }
    }
}

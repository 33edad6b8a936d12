/*
 * A WPF user control whose code-behind, once loaded, keeps its data context as Axis H264 capture
 * settings.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Interaction logic for AxisH264CameraSettingsControl.xaml
    /// </summary>
    public partial class AxisH264CameraSettingsControl : UserControl
    {
        #region Members

        /// <summary>
        /// Null until the Loaded handler runs.
        /// </summary>
        AxisH264CameraCaptureSettings settings;

        #endregion

        #region Construction

        public AxisH264CameraSettingsControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The as cast leaves this null when the data context is unset or another type, and it
            // is read only at load, so a later data context change does not update it.
            settings = DataContext as AxisH264CameraCaptureSettings;
        }

        #endregion
    }
}

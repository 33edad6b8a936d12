/*
 * Provides the settings panel for an Alge OptiC3 camera. On load it takes its DataContext as the
 * settings object and fills the host box with the addresses in the static IpPresets list. It
 * enables the settings button only when the settings carry a live camera instance. Picking a
 * preset copies its address into the box's text, and the button opens that camera's own settings
 * dialog modally.
 */
using AlgeTiming.OptiC3;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace evdaro.CameraCapture
{
    public partial class AlgeOptiC3CameraSettingsControl : UserControl
    {
        private AlgeOptiC3CameraSettings settings;
        /// <summary>
        /// Shared by every instance; it is iterated whenever a control loads with a settings
        /// context, so it must be assigned by then.
        /// </summary>
        public static List<CameraDiscoveredEventArgs> IpPresets { get; set; }

        public AlgeOptiC3CameraSettingsControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            settings = DataContext as AlgeOptiC3CameraSettings;

            if (settings == null)
                return;

            foreach (CameraDiscoveredEventArgs x in IpPresets)
                HostTextBox.Items.Add(x.Address);

            // Any other InstanceTag leaves camera unchanged, which is null on a first load, so the
            // button stays disabled.
            if (settings.InstanceTag is AlgeOptiC3Camera)
                camera = settings.InstanceTag as AlgeOptiC3Camera;

            SettingsButton.IsEnabled = camera != null;            
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared; the typed text is then left as
            // it is.
            if(HostTextBox.SelectedItem != null)
                HostTextBox.Text = HostTextBox.SelectedItem.ToString();
        }

        AlgeOptiC3Camera camera;
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (camera == null)
                return;

            new SettingsWindow(camera.opti, SoftwareTypes.OptiCamCapture).ShowDialog();
        }
    }
}

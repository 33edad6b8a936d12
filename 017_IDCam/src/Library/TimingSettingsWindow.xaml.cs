/*
 * A dialog for editing the camera manager's timing settings, which are bound as its data context.
 * Opening it first limits the globally supported timing devices to a fixed list. The professional
 * dongle edition swaps the simple control for the multiple-device one. Closing it by any route
 * reinitializes timing from the edited settings. It then warns when the edition limits devices and
 * a non-Alge device is configured.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using evdaro.Settings;

namespace IDCam.Library
{
    public partial class TimingSettingsWindow : Window
    {
        CameraManager cameraManager;
        bool restartRequired = false;

        public TimingSettingsWindow()
        {
            InitializeComponent();
        }

        public TimingSettingsWindow(CameraManager cameraManager)
        {
            // The property is reached through its type, so this replaces the supported list for
            // the whole process, and it does so before InitializeComponent creates the controls.
            evdaro.Communication.Timing.SupportedTimingDeviceFacade.GlobalSupportedDevices = new List<evdaro.Communication.Timing.Devices>()
            {
                evdaro.Communication.Timing.Devices.Alge_Tdc_4000,
                evdaro.Communication.Timing.Devices.Alge_Tdc_8000,
                evdaro.Communication.Timing.Devices.Alge_Comet_Stopwatch,
                evdaro.Communication.Timing.Devices.Alge_Comet_Memotimer,
                evdaro.Communication.Timing.Devices.Alge_S3,
                evdaro.Communication.Timing.Devices.Alge_S4_Channel,
                evdaro.Communication.Timing.Devices.Alge_S4_Sequential,
                evdaro.Communication.Timing.Devices.MyLaps_P3Protocol,
                evdaro.Communication.Timing.Devices.MyLaps_ToolkitTcpIpExporter,

                evdaro.Communication.Timing.Devices.Alge_Timy_PCTimer,
                evdaro.Communication.Timing.Devices.Alge_Timy_Speed,
                evdaro.Communication.Timing.Devices.Alge_Timy_Backup,
                evdaro.Communication.Timing.Devices.Alge_Timy_Stopwatch,
                evdaro.Communication.Timing.Devices.Alge_Timy_TrackTimer,

                evdaro.Communication.Timing.Devices.TagHeuer_ChronelecDecoder,
                evdaro.Communication.Timing.Devices.RaceResult_RaceResultSystem,
            };

            this.cameraManager = cameraManager;
            // The data context is set before InitializeComponent, so the bindings resolve against
            // the timing settings as soon as the controls exist.
            this.DataContext = cameraManager.Timing.Settings;
            InitializeComponent();
            if (cameraManager.ApplicationVersion.CurrentApplicationVersion == ApplicationVersionManager.ApplicationVersions.Professional_Dongle)
            {
                multipleSimpleTimingControls.Visibility = Visibility.Collapsed;
                multipleTimingControls.Visibility = Visibility.Visible;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it, which runs Window_Closing.
            this.DialogResult = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reinitializing here applies the edits whether the window closes through the button
            // or any other way.
            cameraManager.InitializeTiming();
            if (!cameraManager.ApplicationVersion.AllTimingDevicesAvailable)
            {
                if (!cameraManager.Timing.TimingPort.AllAreAlgeTimingDevice)
                {
                    // The warning appears only when the edition lacks full device access and at
                    // least one configured device is not an Alge timing device.
                    MessageBox.Show(Localization.Localization.GetText("OnlyDaldemexDevicesAllowed"),
                            Localization.Localization.GetText("Attention"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            if (restartRequired)
                MessageBox.Show(Localization.Localization.GetText("RestartRequired"), Localization.Localization.GetText("Information"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void MoreSettingsLinkLabel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the generic settings dialog for the timing section of the manager's settings.
            evdaro.Settings.BaseSettings.ShowDialog(cameraManager.Settings.Timing);
        }

    }
}

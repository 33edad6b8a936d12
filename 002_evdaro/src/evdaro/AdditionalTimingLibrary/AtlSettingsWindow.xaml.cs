/*
 * Shows the additional timing's settings in a property grid, status items for its timing, camera,
 * wind speed and X2 ports, and a text listing detected dongles and camera addresses with their
 * licenses. Double-clicking that text copies the serial numbers to the clipboard and reports the
 * available keys.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.AdditionalTimingLibrary
{
    /// <summary>
    /// Interaktionslogik für AtlSettingsWindow.xaml
    /// </summary>
    public partial class AtlSettingsWindow : Window
    {
        private AdditionalTiming m_AdditionalTiming;

        public AtlSettingsWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Window_Loaded uses this field, so the window expects to be built through this
        /// constructor.
        /// </summary>
        public AtlSettingsWindow(AdditionalTiming atl) : this()
        {
            this.m_AdditionalTiming = atl;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each status item binds a port to a UI element. The instances themselves are not
            // kept.
            new Communication.Wpf.StatusBarItem(this.m_AdditionalTiming.TimingCore, TimingportElement);
            new Communication.Wpf.StatusBarItem(this.m_AdditionalTiming.IdCamCommunication, IDCamPortElement);
            new Communication.Wpf.StatusBarItem(this.m_AdditionalTiming._TimetronicWindspeed.Port, TimetronicsWindspeed);
            new Communication.Wpf.StatusBarItem(this.m_AdditionalTiming.MyLapsPort, MyLaps);
            this.propertyGrid.HelpVisible = false;
            this.propertyGrid.ToolbarVisible = false;
            this.propertyGrid.SelectedObject = this.m_AdditionalTiming.Settings;
            var dongles = m_AdditionalTiming.Dongle.GetUsbDonglesAndDistributedCameraMacAddresses();
            // With no entries, the text falls back to a fixed message and the license list is
            // skipped.
            if (dongles.Count == 0)
            {
                DongleTextBlock.Text = Properties.Resources.DonglesText;
                return;
            }
            // For OptiC3 the full license string is shown. Otherwise the label is (C3/HiRes) when
            // the second entry of GetSingleOptiKeys is HiRes, and (C3/C1000) in every other case,
            // including a list shorter than two.
            DongleTextBlock.Text = Properties.Resources.DonglesDetectedText + Environment.NewLine + string.Join(Environment.NewLine, dongles.Select(dongle =>
                 dongle.SerialNumber + Properties.Resources.OptiCLicenses + (this.m_AdditionalTiming.OptiVersion == OptiCVersions.OptiC3 ? dongle.LicensesString : dongle.GetSingleOptiKeys().Skip(1).FirstOrDefault() == OptiKeys.HiRes ? "(C3/HiRes)" : "(C3/C1000)")
            )); ;
        }

        private void UsbDonglesTextBlock_CopySerialNumbersOfOurUsbDonglesToClipboardOnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var oe = this.m_AdditionalTiming.OptiExchange;
            oe?.RaiseLogEvent(LogLevels.Information, Properties.Resources.LogUsbDongleInformation, null);
            var dongles = m_AdditionalTiming.Dongle.GetUsbDonglesAndDistributedCameraMacAddresses();
            // Serial numbers only, one per line. Licenses are left out.
            Clipboard.SetText(string.Join(Environment.NewLine, dongles.Select(dongle => dongle.SerialNumber)));
            m_AdditionalTiming.ReportAvailableKeys();
        }
    }
}

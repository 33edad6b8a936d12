/*
 * A WPF window for testing an AlgeTimy by hand. While it is open it subscribes to connection and
 * line events, and it shows the device count and a newest-first log of received lines. Its buttons
 * pass straight through to Start, Stop and SendCommand. Each handler runs its UI work through the
 * window's Dispatcher, so the updates happen on the window's thread whichever thread raises the
 * event.
 */
using evdaro.Communication.Timing.Usb.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.Communication.Timing.Usb
{
    /// <summary>
    /// Interaction logic for TimyUsbTest.xaml
    /// </summary>
    public partial class TimyUsbTestWindow : Window
    {
        private AlgeTimy timyUsb;

        public TimyUsbTestWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so that InitializeComponent runs before the
        /// device is stored.
        /// </summary>
        public TimyUsbTestWindow(AlgeTimy timyUsb)
            : this()
        {
            this.timyUsb = timyUsb;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timyUsb.DeviceConnectionStateChanged += timyUsb_DeviceConnectionStateChanged;
            timyUsb.LineReceived += timyUsb_LineReceived;
            UpdateConnectedTimys();
        }

        void timyUsb_LineReceived(object sender, DataReceivedEventArgs e)
        {
            this.Dispatcher.Invoke(() => 
            {
                // Lines of exactly 12 characters are skipped only while HeartbeatCheckbox is
                // false. Because only false is tested, an indeterminate (null) checkbox still
                // shows them.
                if (e.Data.Length == 12 && HeartbeatCheckbox.IsChecked == false) return;
                // Example: a device with Id 5 and the data ABC give the time, two spaces, then
                // "(5): ABC".
                LinesListBox.Items.Insert(0, DateTime.Now.ToLongTimeString() + " " + (e.Device != null ? " (" + e.Device.Id.ToString() : "") + "): " + e.Data);
            });
            
        }

        void timyUsb_DeviceConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            UpdateConnectedTimys();
        }

        private void UpdateConnectedTimys()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Zero uses its own resource key; any other count is passed as the format argument
                // for TimysConnected.
                this.ConnectedTimysTextBlock.Text = timyUsb.CountConnectedDevices == 0 ? Localization.Localization.GetText("TimysConnected0") : Localization.Localization.GetText("TimysConnected", timyUsb.CountConnectedDevices.ToString());
            });
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timyUsb.DeviceConnectionStateChanged -= timyUsb_DeviceConnectionStateChanged;
            timyUsb.LineReceived -= timyUsb_LineReceived;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            timyUsb.Start();
        }

        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            timyUsb.Stop();
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            Send();
        }

        private void Send()
        {
            timyUsb.SendCommand(SendTextBlock.Text);
            // Selecting the sent text lets the next command typed replace it.
            SendTextBlock.SelectAll();
        }

        private void SendTextBlock_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Send();
            }
            
        }
    }
}

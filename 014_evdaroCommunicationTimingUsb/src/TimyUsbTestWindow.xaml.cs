/*
 * Test window for a Timy device wrapper: it shows how many devices are connected, lists incoming
 * lines newest first, and lets the user start, stop and send commands. Handlers go onto the
 * wrapper's connection and line events on Loaded and come off on Closing, so the window must be
 * built with the wrapper argument before it loads. Event callbacks go through the dispatcher, so
 * they can update controls whatever thread raises them.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace evdaro.Communication.Timing.Usb
{
    /// <summary>
    /// Interaction logic for TimyUsbTestWindow.xaml
    /// </summary>
    public partial class TimyUsbTestWindow : Window
    {
        #region Private

        /// <summary>
        /// Must be set through the one-argument constructor before the window loads, because Loaded
        /// subscribes to its events.
        /// </summary>
        private AlgeTimy _timyUsb;

        #endregion Private

        public TimyUsbTestWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the controls exist before the wrapper is
        /// stored.
        /// </summary>
        public TimyUsbTestWindow(AlgeTimy timyUsb) : this()
        {
            this._timyUsb = timyUsb;
        }

        private void TestWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this._timyUsb.DeviceConnectionStateChanged += DevicesConnectionStateChanged;
            this._timyUsb.LineReceived += TimyUsb_LineReceived;

            DisplayConnectedDeviceLines();
        }

        private void TimyUsb_LineReceived(object sender, DataReceivedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(delegate
            {
                // A 12-character line counts as a heartbeat and is dropped only when the checkbox
                // is explicitly unchecked; an indeterminate (null) state still shows it.
                if (e.Data.Length == 12) // heartbeat
                {
                    if (HeartbeatCheckbox.IsChecked == false)
                    {
                        return;
                    }
                }

                // Inserting at index 0 keeps the newest line on top, e.g. "10:15:02: 3 > text" for
                // device Id 3; with no device the Id part is empty.
                LinesListBox.Items.Insert(0, DateTime.Now.ToLongTimeString() + ": " + (e.Device is not null ? $"{e.Device.Id}" : "") + " > " + e.Data);
            }));
        }

        private void DevicesConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            DisplayConnectedDeviceLines();
        }

        private void DisplayConnectedDeviceLines()
        {
            // Loaded and every connection change both come here; Invoke runs the refresh
            // synchronously on the UI thread.
            this.Dispatcher.Invoke(new Action(UpdateconnectedDeviceStatus));
        }

        private void TimyUsbTestWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribing stops the wrapper from holding and calling into a closed window.
            this._timyUsb.DeviceConnectionStateChanged -= DevicesConnectionStateChanged;
            this._timyUsb.LineReceived -= TimyUsb_LineReceived;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            this._timyUsb.Start();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            this._timyUsb.Stop();
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            Send();
        }

        private void Send()
        {
            this._timyUsb.SendCommand(SendTextBlock.Text);
            // Selects the sent text so the next typed command replaces it.
            SendTextBlock.SelectAll();
        }

        private void SendTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return sends the current text, the same as the Send button.
            if (e.Key == Key.Return)
            {
                Send();
            }
        }

        private void UpdateconnectedDeviceStatus()
        {
            string text = "";

            // With zero devices a fixed message is shown; otherwise the count fills the format
            // argument of the TimyConnected text.
            if (this._timyUsb.CountConnectedDevices == 0)
            {
                text = Localization.Localization.GetText("NothingConnected");
            }
            else
            {
                text = Localization.Localization.GetText("TimyConnected", this._timyUsb.CountConnectedDevices.ToString());
            }

            this.ConnectedTimysTextBlock.Text = text;
        }
    }
}

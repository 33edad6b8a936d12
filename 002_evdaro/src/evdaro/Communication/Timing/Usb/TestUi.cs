/*
 * A WinForms test form that shows the state of one AlgeTimy. On load it subscribes to the device's
 * connection-state and line events, and on closing it unsubscribes. A connection change swaps the
 * icon and the device-count label, and each received line is inserted at the top of the list.
 */
using System;
using System.Windows.Forms;
using System.Timers;

namespace evdaro.Communication.Timing.Usb
{
    public partial class TestUi : Form
    {
        private AlgeTimy timyUsb;

        public TestUi(AlgeTimy timyUsb)
        {
            InitializeComponent();
            this.timyUsb = timyUsb;
        }

        private void TestUi_Load(object sender, EventArgs e)
        {
            pbLines.Image = imageList1.Images[2];
            timyUsb.DeviceConnectionStateChanged += timyUsb_DeviceConnectionStateChanged;
            timyUsb.LineReceived += timyUsb_LineReceived;
            // Calls the handler directly with null arguments so the label shows the current count
            // before any event arrives. The handler reads the count from the device and ignores
            // both arguments.
            timyUsb_DeviceConnectionStateChanged(null, null);
        }

        private void TestUi_FormClosing(object sender, FormClosingEventArgs e)
        {
            timyUsb.DeviceConnectionStateChanged -= timyUsb_DeviceConnectionStateChanged;
            timyUsb.LineReceived -= timyUsb_LineReceived;
        }

        void timyUsb_DeviceConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            if (timyUsb.CountConnectedDevices > 0)
            {
                pbConnectedTimys.Image = imageList1.Images[0];
                lblConnectedTimys.Text = timyUsb.CountConnectedDevices + " devices connected";
            }
            else
            {
                pbConnectedTimys.Image = imageList1.Images[2];
                lblConnectedTimys.Text = "No device connected";
            }
        }

        void timyUsb_LineReceived(object sender, DataReceivedEventArgs e)
        {
            // Inserting at index 0 keeps the newest line at the top.
            lbLines.Items.Insert(0, e.Data);
            pbLines.Image = imageList1.Images[0];
        }
    }
}

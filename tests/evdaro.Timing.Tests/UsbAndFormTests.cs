using System.Linq;
using System.Windows.Forms;
using Alge;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Usb;
using Xunit;

namespace TimingTests
{
    public class UsbAndFormTests
    {
        [Fact]
        public void TimyUsbLinesAndCommandsThroughTheDriver()
        {
            AlgeTimy timy = new AlgeTimy(null, new AlgeTimyUsbSettings { Program = TimyDevices.Alge_Timy_Stopwatch });
            EventLog log = new EventLog(timy.TimingEvents);
            int count = -1;
            timy.DeviceConnectionStateChanged += (o, e) => count = e.CountConnectedDevices;
            Assert.Equal(0, timy.CountConnectedDevices);
            TimyUsbDevice device = TimyUsbDevice.Attach(3);
            try
            {
                Assert.Equal(1, count);
                string received = null;
                timy.LineReceived += (o, e) => received = e.Device.Id + ">" + e.Data;
                device.SendLine(" 0012 t       1:23.4500");
                log.Expect("Finished 12 1:23.450");
                Assert.Equal("3> 0012 t       1:23.4500", received);

                // The program is read for each line.
                timy.Settings.Program = TimyDevices.Alge_Timy_Backup;
                device.SendLine("n0004");
                log.Expect("Staged 4 Finish");

                timy.RequestChannelTimes();
                timy.RequestClassementTotal();
                timy.PrintLine("hi");
                Assert.Equal(new[] { "NWOCT", "NTOT", "USB:hi" }, device.Received);
            }
            finally
            {
                device.Detach();
                timy.Stop();
            }
            Assert.Equal(0, timy.CountConnectedDevices);
            Assert.False(timy.UsbEnabled);
        }

        [Fact]
        public void TestWindowsOpen()
        {
            Timing port = new Timing(new TimingSettings { Device = Devices.Alge_Timy_PCTimer });
            using (TimingTest test = new TimingTest(port))
            {
                test.Show();
                Application.DoEvents();
                Assert.Contains("Alge_Timy_PCTimer", test.Controls.Find("lblPortInfo", true).Single().Text);
                test.Close();
            }
            AlgeTimy timy = new AlgeTimy(null, new AlgeTimyUsbSettings());
            using (TestUi test = new TestUi(timy))
            {
                test.Show();
                Application.DoEvents();
                Assert.Equal("No device connected", test.Controls.Find("lblConnectedTimys", true).Single().Text);
                test.Close();
            }
            timy.Stop();
        }
    }
}

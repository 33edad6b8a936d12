using System;
using System.Text;
using evdaro.RemoteManagement;
using evdaro.RemoteManagement.Hosts;
using evdaroCommunication.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetworkOverview.Tests
{
    /// <summary>
    /// The devices that a host polls besides its ping, each a stand-in on a free port of 127.0.0.1.
    /// </summary>
    public class DeviceTests
    {
        private const string Status = "{\"wireless\":{\"mode\":\"ap\",\"essid\":\"venue\",\"channel\":36,\"frequency\":\"5180 MHz\",\"count\":2,\"polling\":{\"enabled\":1,\"quality\":80},\"wds\":1,\"signal\":-60}}";

        public DeviceTests()
        {
            Program.Settings = new Settings { SleepDuration = 100 };
        }

        /// <summary>A Nanostation polled once from a device that serves the status, then stopped.</summary>
        private static Nanostation Polled(string status, string password)
        {
            int port = Wait.FreeTcpPort();
            using (new LoopbackDevice("127.0.0.1", port, LoopbackDevice.LoginDevice("secret", "/status.cgi", "application/json", Encoding.ASCII.GetBytes(status)), https: true))
            {
                Nanostation nanostation = new Nanostation(null, new NanostationSettings { Name = "link", RemoteHost = "127.0.0.1:" + port, Password = password });
                Wait.Until(() => nanostation.InfoText != "");
                nanostation.Dispose();
                return nanostation;
            }
        }

        [Fact]
        public void NanostationLogsInAndShowsItsRadioStatus()
        {
            Nanostation nanostation = Polled(Status, "secret");
            Assert.Equal("AP, 2 stations, 36/5180 MHz, WDS, AirMax @ 80%", nanostation.InfoText);
            Assert.True(nanostation.IsGoodCondition);
            // A station's signal is shown on the scale from -90 dB (0 %) to -27 dB (100 %).
            string station = Status.Replace("\"ap\"", "\"sta\"").Replace("\"count\":2", "\"count\":1").Replace("-60", "-64");
            Assert.StartsWith("Station @ 41% (-64db)", Polled(station, "secret").InfoText);
        }

        [Fact]
        public void NanostationWithWrongPasswordHasNoStatus()
        {
            Assert.Equal("No status available (maybe wrong credentials)", Polled(Status, "wrong").InfoText);
        }

        [Fact]
        public void AirCamLogsInAndFetchesASnapshotWhileItsTooltipIsShown()
        {
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            int port = Wait.FreeTcpPort();
            using (new LoopbackDevice("127.0.0.1", port, LoopbackDevice.LoginDevice("secret", "/snapshot.cgi", "image/jpeg", jpeg)))
            {
                AirCam camera = new AirCam(null, new AirCamSettings { Name = "cam", RemoteHost = "127.0.0.1:" + port, Password = "secret" });
                camera.isTooltipVisible = true;
                Wait.Until(() => camera.Snapshot != null);
                camera.Dispose();

                Assert.Equal(jpeg, camera.Snapshot);
            }
        }

        [Fact]
        public void VoltmeterRaisesTheAlarmBelowTheVoltageAlarm()
        {
            string voltage = "12.2";
            int port = Wait.FreeTcpPort();
            using (new LoopbackDevice("127.0.0.1", port, request => new LoopbackDevice.Response { ContentType = "text/xml", Body = Encoding.ASCII.GetBytes("<status><voltage>" + voltage + "</voltage></status>") }))
            {
                EthernetVoltmeter voltmeter = new EthernetVoltmeter(null, new EthernetVoltmeterSettings { Name = "battery", RemoteHost = "127.0.0.1:" + port });
                Wait.Until(() => voltmeter.InfoText == "12.2 V");
                Assert.False(voltmeter.IsGoodCondition);

                voltage = "13,4";
                Wait.Until(() => voltmeter.InfoText == "13.4 V");
                Assert.True(voltmeter.IsGoodCondition);
                voltmeter.Dispose();
            }
        }
    }
}

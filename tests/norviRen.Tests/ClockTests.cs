using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Usb;
using evdaro.Settings;
using evdaroCommunication.Tests;
using Xunit;

namespace norviRen.Tests
{
    public class ClockTests
    {
        [Fact]
        public void TimeFromThePseudoTerminalDeviceTicksTheClockAndGoesToTheOutputPorts()
        {
            using (PseudoTerminal device = new PseudoTerminal())
            {
                TimingSettings input = new Settings().PortIn;
                input.SerialSettings.Port = device.SlaveName;
                CommunicationSettings output = CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), false);
                PortIn portIn = new PortIn(null, input, new AlgeTimyUsbSettings { Enabled = false });
                PortsOut portsOut = new PortsOut(null, new[] { output }, portIn);
                BlockingCollection<DateTime> ticks = new BlockingCollection<DateTime>();
                portIn.ClockTick += (sender, time) => { Assert.Same(portIn, sender); ticks.Add(time); };
                try
                {
                    portsOut.Connect();
                    portIn.Connect();
                    Wait.Until(() => portIn.ConnectionState == enumConnectionState.Connected && portsOut.CountConnected == 1);
                    using (TcpClient display = new TcpClient("127.0.0.1", output.TcpServerSettings.LocalPort))
                    {
                        Wait.Until(() => portsOut.Ports[0].ConnectedClientsCount == 1);
                        // A Timy PC timer status line: time of day, channels 0 and 1 active.
                        device.Write("12:34:56.7  ;          C@\r");
                        Assert.Equal(DateTime.Today.Add(new TimeSpan(0, 12, 34, 56, 700)), Wait.Next(ticks));
                        // A second tick within the same tenth is not sent again.
                        portIn.OnClockTick(DateTime.Today.Add(new TimeSpan(0, 12, 34, 56, 750)));
                        portIn.OnClockTick(DateTime.Today.Add(new TimeSpan(0, 12, 34, 56, 800)));

                        display.ReceiveTimeout = Wait.Timeout;
                        byte[] received = new byte[52];
                        int count = 0;
                        while (count < received.Length)
                            count += display.GetStream().Read(received, count, received.Length - count);
                        Assert.Equal("12:34:56.7  ;          @@\r12:34:56.8  ;          @@\r", Encoding.ASCII.GetString(received));
                    }
                }
                finally
                {
                    portIn.Disconnect();
                    portsOut.Disconnect();
                }
            }
        }

        [Fact]
        public void SntpClientGetsTheTimeFromTheSntpServer()
        {
            int port = Wait.FreeUdpPort();
            NtpServer server = new NtpServer(port);
            server.Start();
            try
            {
                Assert.True(server.Listening);
                NtpClient client = new NtpClient("127.0.0.1", port, 60);
                int changes = 0;
                client.Changed += (sender, e) => changes++;

                Assert.True(client.Query());
                Assert.Null(client.lastUnsucesful);
                Assert.True(Math.Abs(client.Offset.TotalMilliseconds) < 100, "offset " + client.Offset);
                Assert.True((DateTime.UtcNow - client.LastSuccessful.Value).TotalSeconds < 5);

                server.Stop();
                Assert.False(client.Query());
                Assert.NotNull(client.lastUnsucesful);
                Assert.Equal(2, changes);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void SettingsSaveAndLoad()
        {
            string file = Path.Combine(Path.GetTempPath(), "norviRen" + Guid.NewGuid().ToString("N") + ".xml");
            Settings settings = XMLSettings.LoadFromFile<Settings>(file);
            settings.FontColor = "#FF8000";
            settings.Style = Settings.Styles.LcdFont;
            settings.ShowFractions = true;
            settings.ShowComputerClock = true;
            settings.ShowInTaskbar = false;
            settings.PortsOut.Add(CommunicationSettings.CreateTcpServer(4567, false));
            settings.Save();

            Settings loaded = XMLSettings.LoadFromFile<Settings>(file);
            File.Delete(file);
            Assert.Null(XMLSettings.ExceptionOnLoadFromFile);
            Assert.Equal("#FF8000", loaded.FontColor);
            Assert.Equal(Settings.Styles.LcdFont, loaded.Style);
            Assert.True(loaded.ShowFractions && loaded.ShowComputerClock && !loaded.ShowInTaskbar);
            Assert.Equal(4567, Assert.Single(loaded.PortsOut).TcpServerSettings.LocalPort);
            Assert.Equal(Devices.Alge_Timy_PCTimer, loaded.PortIn.Device);
        }
    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.MyLaps;
using Xunit;

namespace TimingTests
{
    /// <summary>One device family each, through a real Timing port.</summary>
    public class PortTests
    {
        static byte[] Hex(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

        [Theory]
        // Serial devices on a pseudo-terminal: the device sends a line, the port raises the event;
        // then the port sends the device a command.
        [InlineData(Devices.Alge_Timy_Stopwatch, " 0012 t       1:23.4500", "Finished 12 1:23.450", "RequestChannelTimes", "78660d")]
        [InlineData(Devices.Alge_Timy_Backup, " 0012 C1+ 10:00:01.2345", "Channel 12 C1 10:00:01.234 Duplicated", "PrintLine hi", "1b4268690d")]
        [InlineData(Devices.Alge_Tdc_8000, "I0012 i1  10:00:01.2345", "Channel 12 i1 10:00:01.234 Regular", "RequestChannelTimes", "234b4d0d")]
        [InlineData(Devices.Alge_S4_Channel, "0007 VC  12:34:56.789", "Channel 7 VSC 12:34:56.789 Regular", "RequestChannelTimes", "850d")]
        [InlineData(Devices.Alge_Comet_Stopwatch, "012A       1:23.4500", "Channel 12 Ziel 1:23.450 Regular", "RequestChannelTimes", "10535331310d10")]
        [InlineData(Devices.Alge_Opti, "1211\t1\t6.0\t48.74\t340\t26.57\t0.30\t14:03:54.44", "Lap 1211 1 14:03:54.440", "RequestClassementTotal", "")]
        [InlineData(Devices.DigitechTiming_Master, "1+12+123456789+0+0", "Channel 12 1 12:34:56.789 Regular", "RequestChannelTimes", "")]
        [InlineData(Devices.TagHeuer_Cp540, "#H 0            10:00:01.234 0000000", "Channel 0 1 10:00:01.234 Regular", "PrintLine AB", "3c43523e3c4c463e41422b303038330d")]
        public void SerialDeviceLineAndCommand(Devices device, string line, string expectedEvent, string command, string expectedHex)
        {
            using (SerialDevice d = new SerialDevice(device))
            {
                d.SendLine(line);
                d.ExpectEvents(expectedEvent);
                d.Command(command);
                if (expectedHex != "") d.ExpectFromPort(Hex(expectedHex));
            }
        }

        [Fact]
        public void MicrogateDatagramsOverSerial()
        {
            using (SerialDevice d = new SerialDevice(Devices.Microgate_Rei2))
            {
                // A12 datagram, fixed read mode, bib 42 at gate 0 (the start box), "post only gate ok".
                string datagram = "\x12   FE      00042      CPU  00" + "1234560123" + new string(' ', 12);
                d.SendBytes(Encoding.GetEncoding("ISO-8859-1").GetBytes(datagram + "\r\n"));
                d.ExpectEvents("Channel 42 StartBox 12:34:56.012 Regular");
                // The ranking request goes out as DC1 'M' request number, '2', 0 and CR.
                d.Command("RequestClassementTotal");
                d.ExpectFromPort(Hex("114d3032300d0d0a"));
            }
        }

        static byte[] P3Passing(string transponderHex, DateTime utc, string loopHex = "")
        {
            ulong us = (ulong)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10;
            byte[] body = new byte[] { 0x01, 0, 0, 0, 0, 0, 0, 1, 0 }            // header: endian 0 (byte sizes), message 1 (passing)
                .Concat(loopHex == "" ? new byte[0] : new byte[] { 2, (byte)(loopHex.Length / 2) }.Concat(Hex(loopHex))) // tag 2: loop id
                .Concat(new byte[] { 3, 4 }).Concat(Hex(transponderHex))        // tag 3: transponder
                .Concat(new byte[] { 4, 8 }).Concat(BitConverter.GetBytes(us)) // tag 4: microseconds since 1970
                .ToArray();
            return new byte[] { 0x8E }.Concat(body).Concat(new byte[] { 0x8F }).ToArray();
        }

        [Fact]
        public void MyLapsP3BinaryFrames()
        {
            using (LoopbackDevice device = new LoopbackDevice())
            {
                Timing port = Ports.TcpClient(Devices.MyLaps_P3Protocol, device.Port);
                EventLog log = new EventLog(port.TimingEvents);
                port.Connect();
                device.Accept();
                byte[] frame = P3Passing("01020304", new DateTime(2020, 1, 1, 10, 0, 1, 500, DateTimeKind.Utc));
                // Noise before the frame, and the frame split over two writes.
                device.Send(new byte[] { 0x55 }.Concat(frame.Take(7)).ToArray());
                System.Threading.Thread.Sleep(100);
                device.Send(frame.Skip(7).ToArray());
                log.Expect("Passing  01-02-03-04 UNKNOWN 10:00:01.500");
                // The loop id is its own tag's bytes, not the tags after it.
                device.Send(P3Passing("01020305", new DateTime(2020, 1, 1, 10, 0, 2, 0, DateTimeKind.Utc), "0005"));
                log.Expect("Passing  01-02-03-05 00-05 10:00:02.000");
                port.Disconnect();
            }
        }

        [Fact]
        public void RaceResultDownloadsTheStoredPassings()
        {
            using (LoopbackDevice device = new LoopbackDevice())
            {
                Timing port = Ports.TcpClient(Devices.RaceResult_RaceResultSystem, device.Port);
                EventLog log = new EventLog(port.TimingEvents);
                port.Connect();
                device.Accept();
                device.Send("SR;3\r\n");
                device.ExpectReceived("1;3\r\n");
                device.Send("1;123;x;10:00:01.500;y;ABC123;a;b;c;d;e;STORED\r\n3;;x;10:00:00.000;y;Start\r\n");
                log.Expect("Passing  123 T0 10:00:01.500 stored", "Channel  T0 10:00:00.000 Regular");
                // A second decoder is asked for its own passings from the first on.
                using (LoopbackDevice second = new LoopbackDevice())
                {
                    Timing secondPort = Ports.TcpClient(Devices.RaceResult_RaceResultSystem, second.Port);
                    secondPort.Connect();
                    second.Accept();
                    second.Send("SR;8\r\n");
                    second.ExpectReceived("1;8\r\n");
                    secondPort.Disconnect();
                }
                port.Disconnect();
            }
        }

        [Fact]
        public void OrbitsPassingsAreRelativeToTheStart()
        {
            using (LoopbackDevice device = new LoopbackDevice())
            {
                Timing port = Ports.TcpClient(Devices.MyLaps_Orbits, device.Port);
                EventLog log = new EventLog(port.TimingEvents);
                port.Connect();
                device.Accept();
                device.Send("C,1,x,10:00:00.000,O,N\r\nP,1234,z,0:00:05.250\r\n");
                log.Expect("Passing  1234 Decoder 10:00:05.250");
                port.Disconnect();
            }
        }

        [Fact]
        public void Cp540ChannelLineAndCommandOverTcp()
        {
            using (LoopbackDevice device = new LoopbackDevice())
            {
                Timing port = Ports.TcpClient(Devices.TagHeuer_Cp540, device.Port);
                EventLog log = new EventLog(port.TimingEvents);
                port.Connect();
                device.Accept();
                device.Send("TN 0042       1 10:00:01.2345 000000\r");
                log.Expect("Channel 42 1 10:00:01.234 Regular");
                // Over TCP the command carries no checksum.
                port.PrintLine("AB");
                device.ExpectReceived("<CR><LF>AB\r");
                port.Disconnect();
            }
        }

        [Fact]
        public void All4OneIsSwitchedToManualModeOnConnect()
        {
            using (LoopbackDevice device = new LoopbackDevice())
            {
                Timing port = Ports.TcpClient(Devices.Macsha_All4One, device.Port);
                port.Connect();
                device.Accept();
                device.ExpectReceived("|C036|MANUAL,OFF,04060,40*\r\n");
                port.Disconnect();
            }
        }

        [Fact]
        public void TransponderManagerPassingsAndChannels()
        {
            using (LoopbackDevice device = new LoopbackDevice())
            {
                Timing port = Ports.TcpClient(Devices.evdaro_TransponderManager, device.Port);
                EventLog log = new EventLog(port.TimingEvents);
                port.Connect();
                device.Accept();
                device.Send(";1;42;10:00:02.500;2\rKanal;C1;7;10:00:03.000;2\r");
                log.Expect("Passing 42  1 10:00:02.500", "Channel 7 C1 10:00:03.000 Manually");
                port.Disconnect();
            }
        }

        [Fact]
        public void ToolkitExporterIsServedAndAcknowledged()
        {
            TimingSettings s = new TimingSettings { Device = Devices.MyLaps_ToolkitTcpIpExporter };
            s.AppyDefaultSettings();
            s.TcpServerSettings.LocalPort = Ports.FreePort();
            Timing port = new Timing(s);
            EventLog log = new EventLog(port.TimingEvents);
            port.Connect();
            using (TcpClient exporter = new TcpClient())
            {
                Wait.Until(() => { try { exporter.Connect(IPAddress.Loopback, s.TcpServerSettings.LocalPort); return true; } catch (SocketException) { return false; } }, "the server");
                exporter.ReceiveTimeout = 10000;
                NetworkStream stream = exporter.GetStream();
                System.IO.StreamReader reader = new System.IO.StreamReader(stream, Encoding.ASCII);
                byte[] hello = Encoding.ASCII.GetBytes("Exporter S0\r\n");
                stream.Write(hello, 0, hello.Length);
                Assert.Equal("R0 0 ACK", reader.ReadLine());
                byte[] passings = Encoding.ASCII.GetBytes("L1 N0 ABC123410:00:01.2345 17 end\r\n");
                stream.Write(passings, 0, passings.Length);
                Assert.Equal("L1 S0 17", reader.ReadLine());
                log.Expect("Passing  ABC1234 L1 10:00:01.234");
            }
            port.Disconnect();
        }

        [Fact]
        public void ChronelecDecoderOverUdp()
        {
            TimingSettings s = new TimingSettings { Device = Devices.TagHeuer_ChronelecDecoder };
            s.AppyDefaultSettings();
            s.Layer = CommunicationSettings.enumLayer.UdpReceiver;
            s.UdpReceiveSettings.ListeningPort = Ports.FreePort();
            Timing port = new Timing(s);
            EventLog log = new EventLog(port.TimingEvents);
            port.Connect();
            Wait.Until(() => port.ConnectionState == enumConnectionState.Connected, "the UDP port");
            using (UdpClient decoder = new UdpClient())
            {
                byte[] datagram = Encoding.ASCII.GetBytes("<STA 000042 10:00:01.234 05 03 1 1234>\r");
                decoder.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, s.UdpReceiveSettings.ListeningPort));
                log.Expect("Passing  42 STA 10:00:01.234");
            }
            port.Disconnect();
        }

        [Fact]
        public void MultipleTimingHubsRaiseTheEventsOfTheirPorts()
        {
            using (LoopbackDevice device1 = new LoopbackDevice())
            using (LoopbackDevice device2 = new LoopbackDevice())
            {
                TimingSettings s1 = Ports.TcpClient(Devices.evdaro_TransponderManager, device1.Port).TimingSettings;
                TimingSettings s2 = Ports.TcpClient(Devices.evdaro_TransponderManager, device2.Port).TimingSettings;
                var generic = new MultipleTiming<Timing, TimingSettings>(new[] { s1 });
                generic.RegisterEvents();
                var hub = new MultipleTiming(new[] { s2 });
                EventLog log1 = new EventLog(generic.TimingEvents), log2 = new EventLog(hub.TimingEvents);
                generic.Connect();
                hub.Connect();
                device1.Accept();
                device2.Accept();
                device1.Send("Kanal;C1;7;10:00:03.000;0\r");
                device2.Send("Kanal;C2;8;10:00:04.000;0\r");
                log1.Expect("Channel 7 C1 10:00:03.000 Regular");
                log2.Expect("Channel 8 C2 10:00:04.000 Regular");
                Assert.True(hub.AllAreAlgeTimingDevice == false && generic.AllAreAlgeTimingDevice == false);
                generic.Disconnect();
                hub.Disconnect();
            }
        }

        [Fact]
        public void MyLapsX2OnTheSdkStandIn()
        {
            MylapsSDK.Objects.StandInServer.Start("127.0.0.1", "user", "secret");
            MylapsSDK.Objects.StandInServer.Loops.Add(new MylapsSDK.Objects.Loop { ID = 1, Name = "Finish" });
            X2 x2 = new X2(new MyLapsX2Settings { Enabled = true, Host = "127.0.0.1", Username = "user", Password = "secret" });
            EventLog log = new EventLog(x2.TimingEvents);
            x2.Connect();
            Wait.Until(() => x2.ConnectionState == enumConnectionState.Connected, "the X2 connection");
            MylapsSDK.Objects.StandInServer.AddPassing(4711, 1, new DateTime(2020, 1, 1, 10, 0, 1, 500));
            log.Expect("Passing  4711 Finish 10:00:01.500");
            x2.Disconnect();
            Assert.Equal(enumConnectionState.Disconnected, x2.ConnectionState);
            MylapsSDK.Objects.StandInServer.Stop();

            // A wrong login is refused.
            x2 = new X2(new MyLapsX2Settings { Host = "127.0.0.1", Username = "user", Password = "wrong" });
            MylapsSDK.Objects.StandInServer.Start("127.0.0.1", "user", "secret");
            x2.Connect();
            System.Threading.Thread.Sleep(500);
            Assert.NotEqual(enumConnectionState.Connected, x2.ConnectionState);
            x2.Disconnect();
            MylapsSDK.Objects.StandInServer.Stop();
        }
    }
}

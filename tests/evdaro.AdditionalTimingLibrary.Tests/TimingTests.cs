using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Alge;
using evdaro.AdditionalTimingLibrary;
using evdaro.AdditionalTimingLibrary.OptiExchange;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Windspeed;
using evdaro.Competition;
using evdaroCommunication.Tests;
using OptiCHost;
using Xunit;

namespace AdditionalTimingTests
{
    /// <summary>
    /// Impulses, passings, wind, the ID camera and the licences, as the host receives them. The
    /// stand-ins for the Timy driver and the MyLaps SDK are shared by the process: one test at a
    /// time.
    /// </summary>
    [Collection("Library")]
    public class TimingTests
    {
        [Fact]
        public void ImpulseFromASerialDevicePassesTheChannelFilterAndTheDeadTimeOnce()
        {
            using (PseudoTerminal terminal = new PseudoTerminal())
            using (TestHost host = new TestHost(s =>
            {
                s.Timing = new TimingSettings { Device = Devices.Alge_Timy_Backup };
                s.Timing.SerialSettings.Port = terminal.SlaveName;
                s.Channel = "C1";
            }))
            {
                host.Atl.Connect();
                Wait.Until(() => host.Atl.TimingCore.ConnectionState == enumConnectionState.Connected);
                Assert.Equal(enumConnectionState.Connected, host.Settings.LastTimingPortConnectionState);
                terminal.Write(" 0012 C1  10:00:01.2345\r 0012 C1  10:00:01.3456\r 0013 C2  10:00:02.0000\r 0014 C1  10:00:03.0000\r");
                Assert.Equal("Impulse 12 C1 10:00:01.2345", host.NextEvent());
                // The same bib again within the two seconds of dead time.
                Assert.Equal("Dead time 12 C1", host.NextEvent());
                Assert.Equal("Impulse 14 C1 10:00:03.0000", host.NextEvent());
                Assert.Contains("C2", host.NextLog(LogLevels.Warning, "13").Message);
            }
        }

        [Fact]
        public void ADeadTimeOfZeroFlagsNoRepeat()
        {
            using (TestHost host = new TestHost(s => s.DuplicateBibsTotzeit = new Time()))
            {
                host.Atl.ProcessTimingData(null, "012A       1:23.4500\r\n012A       1:23.5500");
                Assert.Equal("Impulse 12 Ziel 0:01:23.4500", host.NextEvent());
                Assert.Equal("Impulse 12 Ziel 0:01:23.5500", host.NextEvent());
            }
        }

        [Fact]
        public void RaceResultIsGreetedWhenTheTimingPortOpensAndItsStoredPassingsAreDropped()
        {
            CommunicationSettings decoderSettings = CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), false);
            decoderSettings.LineEndDelimiter = new[] { 13, 10 };
            Communication decoder = new Communication(decoderSettings);
            BlockingCollection<string> received = new BlockingCollection<string>();
            decoder.LineReceived += (sender, e) => received.Add(e.Line);
            decoder.Connect();
            using (TestHost host = new TestHost(s =>
            {
                s.Timing = evdaro.Communication.Timing.RaceResult.RaceResultSystem.DefaultTimingSettings;
                s.Timing.TcpClientSettings.RemoteHost = "127.0.0.1";
                s.Timing.TcpClientSettings.RemotePort = decoder.Settings.TcpServerSettings.LocalPort;
                // Reopened at the start, as it was open when the program closed.
                s.LastTimingPortConnectionState = enumConnectionState.Connected;
            }))
            {
                Assert.Equal("XV:S:" + Constants.DEFAULT_RESULT_VERSION, Wait.Next(received));
                decoder.SendEncapsulated("1;123;x;10:00:01.500;y;ABC123;a;b;c;d;e;STORED");
                decoder.SendEncapsulated("2;124;x;10:00:02.500;y;ABC124");
                Assert.Equal("Passing 124 T0 10:00:02.5000", host.NextEvent());
                host.NextLog(LogLevels.Error, "123");
            }
            decoder.Disconnect();
        }

        [Fact]
        public void TimyUsbImpulsesTakeTheImpulsePath()
        {
            using (TestHost host = new TestHost(s => s.TimyUsb = new evdaro.Communication.Timing.Usb.AlgeTimyUsbSettings { Enabled = true, Program = TimyDevices.Alge_Timy_Backup }))
            {
                TimyUsbDevice device = TimyUsbDevice.Attach(1);
                try
                {
                    device.SendLine(" 0021 C0  09:00:00.0000");
                    Assert.Equal("Impulse 21 C0 9:00:00.0000", host.NextEvent());
                    Assert.Equal(1, host.Atl.CountConnectedTimys);
                }
                finally
                {
                    device.Detach();
                }
            }
        }

        [Fact]
        public void WindReadingsArriveAndTheMeasurementModeGoesToTheMeter()
        {
            using (PseudoTerminal terminal = new PseudoTerminal())
            using (TestHost host = new TestHost(s =>
            {
                s.TimetronicWindspeed.PortSettings.Enabled = true;
                s.TimetronicWindspeed.PortSettings.SerialSettings.Port = terminal.SlaveName;
            }))
            {
                BlockingCollection<double> winds = new BlockingCollection<double>();
                host.Atl.WindReceived += (sender, e) => winds.Add(e.Wind);
                host.Atl.Connect();
                Wait.Until(() => host.Atl._TimetronicWindspeed.Port.ConnectionState == enumConnectionState.Connected);
                terminal.Write("-0,4 m/s\r+1.3\r");
                Assert.Equal(-0.4, Wait.Next(winds));
                Assert.Equal(1.3, Wait.Next(winds));
                host.Atl.SetWindspeedMode(MeasurementModes.Seconds10);
                Assert.Equal("MODE Seconds10\r", terminal.ReadUntil("\r"));
            }
        }

        [Fact]
        public void TheIdCameraLinkCarriesObjectsBothWays()
        {
            Communication camera = new Communication(CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), true));
            BlockingCollection<object> received = new BlockingCollection<object>();
            camera.ObjectReceived += (sender, e) => received.Add(e.Object);
            camera.Connect();
            using (TestHost host = new TestHost(s =>
            {
                s.IDCamPort.Enabled = true;
                s.IDCamPort.TcpClientSettings.RemotePort = camera.Settings.TcpServerSettings.LocalPort;
            }))
            {
                BlockingCollection<object> fromCamera = new BlockingCollection<object>();
                host.Atl.IdCamObjectReceived += (sender, e) => fromCamera.Add(e.Object);
                host.Atl.Connect();
                Wait.Until(() => camera.ConnectedClientsCount == 1);
                camera.Send("bib 7");
                Assert.Equal("bib 7", Wait.Next(fromCamera));
                host.Atl.SendToIdCam(42);
                Assert.Equal(42, Wait.Next(received));
            }
            camera.Disconnect();
        }

        [Fact]
        public void MyLapsX2PassingsReachTheHost()
        {
            MylapsSDK.Objects.StandInServer.Start("127.0.0.1", "user", "secret");
            MylapsSDK.Objects.StandInServer.Loops.Add(new MylapsSDK.Objects.Loop { ID = 1, Name = "Finish" });
            try
            {
                using (TestHost host = new TestHost(s => s.MyLapsX2 = new MyLapsX2AtlSettings { Enabled = true, Host = "127.0.0.1", Username = "user", Password = "secret" }))
                {
                    Wait.Until(() => host.Atl.MyLapsPort.ConnectionState == enumConnectionState.Connected);
                    MylapsSDK.Objects.StandInServer.AddPassing(4711, 1, new DateTime(2020, 1, 1, 10, 0, 1, 500));
                    Assert.Equal("Passing 4711 Finish 10:00:01.5000", host.NextEvent());
                }
            }
            finally
            {
                MylapsSDK.Objects.StandInServer.Stop();
            }
        }

        [Fact]
        public void WithoutDongleAndLicenceFileNoLicenceIsReported()
        {
            using (TestHost host = new TestHost())
            {
                // The host reports a connected camera; the licence file would have to list it.
                host.Atl.OnOptiC3CameraConnectionStateChanged(new UsbDongleOrCameraMac { SerialNumber = "00:11:22:33:44:55", Key = (int)OptiKeys.HiRes });
                Assert.Equal(OptiKeys.None, host.Atl.Dongle.GetAllLicensesForAttachedUsbDonglesOrConnectedCameras());
                Assert.Equal(OptiKeys.None, host.Atl.Dongle.GetAllLicensesForAttachedUsbDongles());
                Assert.False(host.Atl.Dongle.IsDongleWithKeyAttached(OptiKeys.HiRes));
                Assert.Equal(OptiKeys.None, host.Atl.Dongle.GetLicensesForCamera("00:11:22:33:44:55"));
                Assert.EndsWith(".NET-CLR: " + Environment.Version, host.Atl.VersionString);
            }
        }

        [Fact]
        public void WithoutTheHostsInstallDirectoryTheLibraryDoesNotStart()
        {
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\PRISARIO", false);
            AdditionalTimingSettings settings = new AdditionalTimingSettings();
            settings.Timing.Enabled = false;
            settings.OptiExchange.OptiXmlSocket.Ports = new OptiXmlSocketPortSettings[0];
            settings.OptiExchange.ScreensClient.Enabled = false;
            Assert.Throws<Exception>(() => new Host(settings, OptiCVersions.OptiC3, System.IO.TextWriter.Null));
        }

        [Fact]
        public void ACamerasLicencesListAllButTheFirstKey()
        {
            UsbDongleOrCameraMac camera = new UsbDongleOrCameraMac { Key = (int)OptiKeys.HiRes };
            Assert.Equal(new[] { OptiKeys.None, OptiKeys.HiRes }, camera.GetSingleOptiKeys().ToArray());
            Assert.Equal("HiRes", camera.LicensesString);
            Assert.Equal("None", new UsbDongleOrCameraMac().LicensesString);
        }
    }
}

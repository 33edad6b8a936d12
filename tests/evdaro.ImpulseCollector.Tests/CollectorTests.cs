using System;
using System.IO;
using System.Linq;
using System.Threading;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using evdaro.ImpulseCollector;
using evdaro.Logging;
using TimingTests;
using Xunit;

namespace ImpulseCollectorTests
{
    /// <summary>
    /// A collector loaded from its configuration file as the window loads it, its ports connected
    /// to two timing devices on 127.0.0.1: port 0, a Timy PC timer, feeds the subgroups "Start"
    /// (channel C1, the received line forwarded as it is) and "Finish" (C2, sent as channel C5) of
    /// one group; port 1, a TDC 8000, is their destination. A thread stands for the window's
    /// dispatcher.
    /// </summary>
    sealed class Setup : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "impulses-" + Guid.NewGuid().ToString("N"));
        public readonly LoopbackDevice Source = new LoopbackDevice(), Destination = new LoopbackDevice();
        public readonly evdaroCommunication.Tests.ThreadInvoker Dispatcher = new evdaroCommunication.Tests.ThreadInvoker();
        public readonly Logging RawLog, ChannelLog;
        public readonly ImpulseCollector Collector;

        public Setup(Action<ImpulseCollectorSettings> change = null)
        {
            Directory.CreateDirectory(Dir);
            var settings = new ImpulseCollectorSettings
            {
                Ports = new[] { Port(Devices.Alge_Timy_PCTimer, Source.Port, "Timy"), Port(Devices.Alge_Tdc_8000, Destination.Port, "TDC") },
                Groups = new[] { new ImpulseCollectorGroupSettings { Name = "Lane", SubGroups = new[] { SubGroup("Start", "C1", ""), SubGroup("Finish", "C2", "C5") } } }
            };
            change?.Invoke(settings);
            settings.SaveToFile(ConfigFile);
            RawLog = new Logging(Dir, "Raw.log", false);
            ChannelLog = new Logging(Dir, "Timestamps.log", false);
            Collector = ImpulseCollector.Load(ConfigFile, Dispatcher, RawLog, ChannelLog);
            Collector.Ports.Connect();
            Source.Accept();
            Destination.Accept();
            Wait.Until(() => Collector.Ports.ConnectionState == enumConnectionState.Connected, "the ports");
        }

        public string ConfigFile => Path.Combine(Dir, "race.impulseCollectorConfig");

        public ImpulseCollectorSubGroup Start => Collector.Groups[0].SubGroups[0];
        public ImpulseCollectorSubGroup Finish => Collector.Groups[0].SubGroups[1];

        static TimingSettings Port(Devices device, int port, string description)
        {
            var s = new TimingSettings { Device = device };
            s.AppyDefaultSettings();
            s.Description = description;
            s.Layer = CommunicationSettings.enumLayer.TcpClient;
            s.TcpClientSettings.RemoteHost = "127.0.0.1";
            s.TcpClientSettings.RemotePort = port;
            return s;
        }

        static ImpulseCollectorSubGroupSettings SubGroup(string name, string channel, string destinationChannel) => new ImpulseCollectorSubGroupSettings
        {
            Name = name, SourcePortIndex = 0, SourceChannel = channel,
            DestinationOutputEnabled = true, DestinationPortIndex = 1, DestinationPortChannel = destinationChannel
        };

        public static string Read(Logging log)
        {
            using (var reader = new StreamReader(new FileStream(log.Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        public void Dispose()
        {
            Collector.Ports.Disconnect();
            Source.Dispose();
            Destination.Dispose();
            Dispatcher.Dispose();
            RawLog.Close();
            ChannelLog.Close();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    public class CollectorTests
    {
        static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

        [Fact]
        public void ConfigurationSavesAndLoads()
        {
            using (var s = new Setup(c => c.Groups[0].SubGroups = c.Groups[0].SubGroups.Concat(new[] { new ImpulseCollectorSubGroupSettings { Name = "Lost", SourceChannel = "C3", SourcePortIndex = 5 } }).ToArray()))
            {
                Assert.Same(s.Collector.Ports.Ports[0], s.Finish.SourcePort);
                Assert.Same(s.Collector.Ports.Ports[1], s.Finish.DestinationPort);
                Assert.Equal("C2 / Timy", s.Finish.SourceMappingString);
                Assert.Equal("C5 / TDC", s.Finish.DestinationMappingString);
                // An index past the port list leaves the subgroup without a port.
                var lost = s.Collector.Groups[0].SubGroups[2];
                Assert.Null(lost.SourcePort);
                Assert.Equal("C3 /  Port 5 not found", lost.SourceMappingString);
                Assert.Equal("", lost.DestinationMappingString);

                s.Collector.Settings.AddPlaceholderItems = false;
                s.Collector.Save();
                var again = ImpulseCollector.Load(s.ConfigFile, null, s.RawLog, s.ChannelLog);
                Assert.False(again.Settings.AddPlaceholderItems);
                Assert.Equal(3, again.Settings.CountSubGroups);
                Assert.Equal("C5", again.Groups[0].SubGroups[1].Settings.DestinationPortChannel);
                Assert.Equal(Devices.Alge_Tdc_8000, again.Ports.Ports[1].TimingSettings.Device);
            }
        }

        [Fact]
        public void ImpulsesAreFilteredDeduplicatedDifferencedForwardedAndLogged()
        {
            using (var s = new Setup())
            {
                s.Source.Send(" 0012 C1  10:00:01.2345\r"
                    + " 0012 C1  10:00:01.2345\r"  // the same time again
                    + " 0013 C1- 10:00:02.0000\r"  // a falling edge
                    + " 0014 C2  10:00:03.0000\r"
                    + " 0015 C1  10:00:05.2000\r");
                // The sibling's placeholder comes last.
                Wait.Until(() => s.Start.Timestamps.Count == 3 && s.Finish.Timestamps.Count == 3, "the second Start impulse");

                // Newest first, a placeholder in the row of the Finish impulse.
                var start = s.Start.Timestamps.ToArray();
                Assert.Equal(new[] { "0015", null, "0012" }, start.Select(t => t.Bib));
                Assert.IsType<PlaceholderTimestamp>(start[1]);
                Assert.Equal(39655, ((ProcessedTimestamp)start[0]).DifferenceToPrevious.Value);
                Assert.Null(((ProcessedTimestamp)start[2]).DifferenceToPrevious);
                Assert.Equal(17655, ((PlaceholderTimestamp)start[1]).DifferenceToProcessed.Value);
                var finish = s.Finish.Timestamps.ToArray();
                Assert.Equal(new[] { typeof(PlaceholderTimestamp), typeof(ProcessedTimestamp), typeof(PlaceholderTimestamp) }, finish.Select(t => t.GetType()));
                Assert.Equal(22000, ((PlaceholderTimestamp)finish[0]).DifferenceToProcessed.Value);

                // Start passes the line on, Finish sends its impulse on channel C5.
                s.Destination.ExpectReceived(" 0015 C1  10:00:05.2000\r");
                Assert.Equal(" 0012 C1  10:00:01.2345\r#f0014#C5##10:00:03.0000#;@\r 0015 C1  10:00:05.2000\r", s.Destination.Received);

                string timestamps = Setup.Read(s.ChannelLog);
                Assert.Contains("Timy\tStart\tC1\t10:00:01.2345", timestamps);
                Assert.Contains("Timy\tFinish\tC2\t10:00:03.0000", timestamps);
                Assert.DoesNotContain("10:00:02", timestamps);
                Assert.Contains("Timy\t 0013 C1- 10:00:02.0000", Setup.Read(s.RawLog));
            }
        }

        [Fact]
        public void TimyTimeOfDayLineShowsAsTheSubgroupsTimeOfDay()
        {
            using (var s = new Setup())
            {
                s.Source.Send("10:00:05.2\r");
                Wait.Until(() => s.Start.TimeOfDay != "-", "the time of day");
                Assert.Equal("10:00:05", s.Start.TimeOfDay);
            }
        }

        [Fact]
        public void StagesAreLoggedForwardedAndListed()
        {
            using (var s = new Setup(c => c.Groups[0].SubGroups[1].DestinationStageOutputEnabled = false))
            {
                s.Source.Send("n0042\r");
                Wait.Until(() => s.Start.Timestamps.Count == 2 && s.Finish.Timestamps.Count == 2, "the stage in both subgroups");
                var stage = s.Start.Timestamps.OfType<Stage>().Single();
                Assert.Equal("F", stage.Channel);
                Assert.Equal("42", stage.Bib);
                Assert.Contains("Timy\tFinish\tStage\t42\tFinish", Setup.Read(s.ChannelLog));
                // Only Start forwards stages.
                s.Destination.ExpectReceived("n0042\r");
                Thread.Sleep(200);
                Assert.Equal("n0042\r", s.Destination.Received);
            }
        }

        [Fact]
        public void RepliesOfTheDestinationGoBackToTheSourceOnce()
        {
            using (var s = new Setup(c => c.AllowSendDataFromTargetToSourcePort = true))
            {
                s.Destination.Send("READY\r");
                s.Source.ExpectReceived("READY\r");
                Thread.Sleep(200);
                Assert.Equal("READY\r", s.Source.Received);
            }
        }

        [Fact]
        public void ResendAndSendAsForceTheOutput()
        {
            using (var s = new Setup(c => c.Groups[0].SubGroups[0].DestinationOutputEnabled = false))
            {
                s.Source.Send(" 0012 C1  10:00:01.2345\r 0015 C1  10:00:05.2000\r");
                Wait.Until(() => s.Start.Timestamps.Count == 2, "the Start impulses");
                var oldest = s.Start.Timestamps.Last();
                // Resend from here: the chosen impulse and the later ones, oldest first.
                s.Start.ResendFromTimestamp(oldest);
                s.Destination.ExpectReceived(" 0015 C1  10:00:05.2000\r");
                // Send as Finish: on Finish's channel.
                s.Finish.SendTimestamp((ProcessedTimestamp)oldest, true);
                s.Destination.ExpectReceived("#;@\r");
                Assert.Equal(" 0012 C1  10:00:01.2345\r 0015 C1  10:00:05.2000\r#f0012#C5##10:00:01.2340#;@\r", s.Destination.Received);
            }
        }

        [Fact]
        public void ManualImpulsesAreSentOnTheirChannel()
        {
            using (var s = new Setup())
            {
                // Shift+click: the destination channel, else the source channel; no received line.
                s.Start.SendTimestamp(new ProcessedTimestamp { Time = new Time("10:00:07", true), Channel = "C1" });
                s.Destination.ExpectReceived("#f    #C1##10:00:07.0000#;@\r");
            }
        }

        [Fact]
        public void SyncStringsReachAllDevices()
        {
            using (var s = new Setup())
            {
                Time t = new Time("10:00:00", true);
                s.Collector.SendToAllPorts(port => port.GetWaitForSyncTimeString(t));
                s.Collector.SendToAllPorts(port => port.GetSyncNowTimeString(t));
                foreach (var device in new[] { s.Source, s.Destination })
                    device.ExpectReceived("#S10:00:00.0000\r#T10:00:00.0000\r");
            }
        }

        [Fact]
        public void Mt1IsAssignedBySerialNumberAfterTheHandshake()
        {
            using (var pty = new evdaroCommunication.Tests.PseudoTerminal())
            using (var s = new Setup(c => c.Groups[0].SubGroups[0] = new ImpulseCollectorSubGroupSettings { Name = "MT1", SourceChannel = "e1", SourcePortAlgeDeviceSerialNumber = "0001" }))
            {
                var log = new Logging();
                var connector = new AlgeMT1Connector(() => s.Collector, log);
                var settings = new TimingSettings { Device = Devices.Alge_Mt1, Layer = CommunicationSettings.enumLayer.Serial };
                settings.SerialSettings.Port = pty.SlaveName;
                settings.SerialSettings.Baudrate = 9600;
                settings.SerialSettings.AutoReconnect = false;
                var mt1 = new Timing(settings);
                connector.AddPort(mt1);
                try
                {
                    Assert.EndsWith("DEVNR?\r", pty.ReadUntil("DEVNR?\r"));
                    pty.Write("DEVNR 0001\r");
                    Wait.Until(() => s.Start.SourcePort == mt1, "the MT1 to be assigned");
                    // Its impulses now reach the subgroup, through the dispatcher.
                    pty.Write("U0012 e1  10:00:01.2345\r");
                    Wait.Until(() => s.Start.Timestamps.Count == 1, "the MT1 impulse");
                    Assert.Equal("12", s.Start.Timestamps[0].Bib);
                }
                finally
                {
                    mt1.Disconnect();
                }
            }
        }
    }
}

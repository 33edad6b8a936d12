using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using evdaro.Communication;
using evdaro.Communication.Packets;
using evdaroCommunication.Tests;
using Settings = TimeNet.InfomonitorWpf.Settings;
using TimeNet.Packets;
using Xunit;
using Multisport = TimeNet.Packets.Multisport;
using Runs = TimeNet.Packets.Runs;

namespace InfomonitorWpf.Tests
{
    /// <summary>
    /// The Infomonitor's port as App builds it from its settings, against the TimeNet server stand-in.
    /// </summary>
    public class InfomonitorTests
    {
        [Fact]
        public void StaticConnectionReceivesEveryDisplayPacketAndReportsTheState()
        {
            // What the connection dialog sets for a static connection.
            CommunicationSettings ports = new Settings().PortSettings;
            ports.Layer = CommunicationSettings.enumLayer.TcpClient;
            ports.TcpClientSettings.RemoteHost = "127.0.0.1";
            ports.TcpClientSettings.RemotePort = 11580;

            using (TimeNetServer.TimeNetServer server = new TimeNetServer.TimeNetServer(11580, "127.0.0.1", Wait.FreeUdpPort()))
            {
                Communication infomonitor = new Communication(ports);
                BlockingCollection<object> received = new BlockingCollection<object>();
                BlockingCollection<enumConnectionState> states = new BlockingCollection<enumConnectionState>();
                infomonitor.ObjectReceived += (s, e) => received.Add(e.Object);
                infomonitor.PortConnectionStateChanged += (s, e) => states.Add(e.ConnectionState);
                infomonitor.Reconnect();
                Assert.Equal(enumConnectionState.Connecting, Wait.Next(states));
                Assert.Equal(enumConnectionState.Connected, Wait.Next(states));
                Wait.Until(() => server.ConnectedClientsCount == 1);

                server.Send(new Ping());
                server.Send(new CompetitionTypeChanged(CompetitionTypeChanged.CompetitionTypes.Multisport, true, new List<string> { "Start", "KM5", "Finish" }));
                Runs.Stage stage = new Runs.Stage(7) { Name = "Smith" };
                stage.Intermediates.Add(new Runs.Intermediate(1, "0:31.10", "+0.20", "2"));
                server.Send(stage);
                server.Send(new Runs.Resultlist { Competitors = { new Runs.ResultlistCompetitor { Rank = "1", Bib = "7", CurrentRun = "1:02.34" } } });
                server.Send(new Runs.RunningTimes { Times = { new Runs.RunningTime { Bib = 9, Time = "0:45.0", Name = "Meier" } } });
                server.Send(new Multisport.Resultlist { Competitors = { new Multisport.ResultlistCompetitor { Group = "M40", IsFinished = true } } });
                server.Send(new Multisport.PreFinish { Competitors = { new Multisport.PreFinishCompetitor { Bib = "12" } } });
                server.Send(new Multisport.Live { Competitors = { new Multisport.LiveCompetitor { MeasurementPoint = "KM5" } } });

                Assert.Equal(System.Environment.MachineName, Assert.IsType<Ping>(Wait.Next(received)).ComputerName);
                CompetitionTypeChanged change = Assert.IsType<CompetitionTypeChanged>(Wait.Next(received));
                Assert.True(change.Open);
                Assert.Equal(new[] { "Start", "KM5", "Finish" }, change.MeasurementPoints);
                Runs.Stage staged = Assert.IsType<Runs.Stage>(Wait.Next(received));
                Assert.Equal("Smith", staged.Name);
                Assert.Equal("0:31.10", staged.Intermediates[0].Runtime);
                Assert.Equal("1:02.34", Assert.IsType<Runs.Resultlist>(Wait.Next(received)).Competitors[0].CurrentRun);
                Assert.Equal("0:45.0 - 9 Meier", Assert.IsType<Runs.RunningTimes>(Wait.Next(received)).Times[0].Summary);
                Assert.True(Assert.IsType<Multisport.Resultlist>(Wait.Next(received)).Competitors[0].IsFinished);
                Assert.Equal("12", Assert.IsType<Multisport.PreFinish>(Wait.Next(received)).Competitors[0].Bib);
                Assert.Equal("KM5", Assert.IsType<Multisport.Live>(Wait.Next(received)).Competitors[0].MeasurementPoint);

                // The server goes away: the port reports it and keeps trying.
                server.Dispose();
                Assert.Equal(enumConnectionState.Connecting, Wait.Next(states));
                infomonitor.Disconnect();
                Assert.Equal(enumConnectionState.Disconnected, Wait.Next(states));
            }
        }

        [Fact]
        public void AutomaticConnectionFindsTheServerByItsAdvertisement()
        {
            Settings settings = new Settings();
            Assert.Equal(CommunicationSettings.enumLayer.BroadcastClient, settings.PortSettings.Layer);
            int udpPort = Wait.FreeUdpPort();
            int tcpPort = Wait.FreeTcpPort();
            settings.PortSettings.BroadcastClientSettings.BroadcastUdpPort = udpPort;

            using (TimeNetServer.TimeNetServer server = new TimeNetServer.TimeNetServer(tcpPort, "127.0.0.1", udpPort))
            {
                Communication infomonitor = new Communication(settings.PortSettings);
                BlockingCollection<BroadcastAdvertisementReceivedEventArgs> advertisements = new BlockingCollection<BroadcastAdvertisementReceivedEventArgs>();
                BlockingCollection<object> received = new BlockingCollection<object>();
                infomonitor.BroadcastAdvertisementReceived += (s, e) => advertisements.Add(e);
                infomonitor.ObjectReceived += (s, e) => received.Add(e.Object);
                infomonitor.Reconnect();

                BroadcastAdvertisementReceivedEventArgs advertisement = Wait.Next(advertisements);
                Assert.Equal("127.0.0.1", advertisement.RemoteHost);
                Assert.Equal(tcpPort, advertisement.RemotePort);
                Wait.Until(() => server.ConnectedClientsCount == 1);
                server.Send(new Ping());
                Assert.IsType<Ping>(Wait.Next(received));
                infomonitor.Disconnect();
            }
        }

        [Fact]
        public void SettingsSurviveSaveAndLoad()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Settings settings = new Settings { LanguageName = "de-DE", ShowConnectionDialogAtStartup = false, WidthMeasurementPoint = 123 };
            settings.PortSettings.Layer = CommunicationSettings.enumLayer.TcpClient;
            settings.PortSettings.TcpClientSettings.RemoteHost = "timing-pc";
            settings.SaveToFile(file);

            Settings loaded = evdaro.Settings.XMLSettings.LoadFromFile<Settings>(file);
            File.Delete(file);
            Assert.Equal("de-DE", loaded.LanguageName);
            Assert.False(loaded.ShowConnectionDialogAtStartup);
            Assert.Equal(123, loaded.WidthMeasurementPoint);
            Assert.Equal(CommunicationSettings.enumLayer.TcpClient, loaded.PortSettings.Layer);
            Assert.Equal("timing-pc", loaded.PortSettings.TcpClientSettings.RemoteHost);
            Assert.Equal(StreamSerializationModes.Binary, loaded.PortSettings.SerializationMode);
        }
    }
}

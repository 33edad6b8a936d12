using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using evdaro.AdditionalTimingLibrary.OptiExchange;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Communication;
using evdaro.Competition;
using evdaroCommunication.Tests;
using OptiCx.Exchange.Infosystem;
using OptiCx.Exchange.Xml;
using Screens.Exchange.Packets;
using Screens.Exchange.UserControls;
using Xunit;

namespace AdditionalTimingTests
{
    /// <summary>
    /// The heats the host hands to the exchange, as its outputs send, write and read them.
    /// </summary>
    [Collection("Library")]
    public class ExchangeTests
    {
        static readonly Time StartTime = new Time("10:00:00", true);

        static void RunHeat(TestHost host, OptiHeat heat)
        {
            host.Exchange.ProcessHeatStart(new HeatStart { HeatId = heat.Id, Tag = heat.Tag, TimeOfDay = StartTime });
            host.Exchange.ProcessHeatFinish(new HeatFinish { HeatId = heat.Id, TimeOfDay = new Time("10:00:10.53", true), Runtime = new Time("10.53", false), RuntimePrecision = Precision.p1_100 });
        }

        [Fact]
        public void HeatStartAndFinishGoOutOnTheAlgeSerialOutputForTheHeatInFocusOnly()
        {
            using (PseudoTerminal terminal = new PseudoTerminal())
            using (TestHost host = new TestHost(s =>
            {
                s.OptiExchange.AlgeOutputPort.Enabled = true;
                s.OptiExchange.AlgeOutputPort.SerialSettings.Port = terminal.SlaveName;
                s.OptiExchange.AlgeOutputPort.TriggerRecordingOnChanneltime = true;
            }))
            {
                Wait.Until(() => host.Exchange.AlgeOutput.ConnectionState == enumConnectionState.Connected);
                OptiHeat heat = host.FocusHeat();
                Assert.Equal(OptiExchange.HeatRuntimeModes.WaitingForStart, host.Exchange.HeatRuntimeMode);
                // A start of another heat is not sent.
                host.Exchange.ProcessHeatStart(new HeatStart { HeatId = 6, TimeOfDay = StartTime });
                RunHeat(host, heat);
                string[] lines = ReadLines(terminal, 2);
                Assert.Equal("#SR1S/9999HLC|HLN2|HLS2|HNUM S 01|HTYP S |WNUM" + StartTime.ToAlgeTime(Precision.p1_10000) + "|WLU0|WAL|WNOL1####", lines[0]);
                Assert.StartsWith("#SR1F9999HLC|HLN2|HLS2|HNUM F 01|HTYP S |WNUM10:00:10.53", lines[1]);
                Assert.Equal(OptiExchange.HeatRuntimeModes.Finished, host.Exchange.HeatRuntimeMode);

                host.Exchange.ProcessCursorTime(heat.Competitors[0]);
                Assert.Equal("#MX\t1\t0007\t2\t\t0:" + new Time("10.53", false).ToAlgeTime(Precision.p1_100) + "\t4\t\t   1", ReadLines(terminal, 1)[0]);

                // A false start sets the heat back to waiting for its start.
                host.Exchange.ProcessHeatStart(new HeatStart { HeatId = heat.Id, TimeOfDay = null });
                Assert.Equal(OptiExchange.HeatRuntimeModes.WaitingForStart, host.Exchange.HeatRuntimeMode);
                Assert.Null(heat.Starttime);
                Assert.StartsWith("#SR1S9999HLC|", ReadLines(terminal, 1)[0]);
                // An intermediate ends as the start and the finish do.
                host.Exchange.ProcessHeatIntermediate(new HeatIntermediate { HeatId = heat.Id, TimeOfDay = StartTime });
                Assert.EndsWith("|WNOL1####", ReadLines(terminal, 1)[0]);

                // The device's recording channel starts a recording of the configured length.
                BlockingCollection<RecordingEventArgs> recordings = new BlockingCollection<RecordingEventArgs>();
                host.Exchange.RecordingStateChanged += (sender, e) => recordings.Add(e);
                terminal.Write("0007  C1 10:00:12.0000\r");
                Assert.Equal(TimeSpan.FromMilliseconds(800), Wait.Next(recordings).Timeout);
            }
        }

        [Fact]
        public void TheHarnessScoreboardGetsTwentyOneNumberedRows()
        {
            using (PseudoTerminal terminal = new PseudoTerminal())
            using (TestHost host = new TestHost(s =>
            {
                s.OptiExchange.NSWHarnessScoreboardOutput.Enabled = true;
                s.OptiExchange.NSWHarnessScoreboardOutput.SerialSettings.Port = terminal.SlaveName;
            }))
            {
                Wait.Until(() => host.Exchange.NSWHarnessScoreboardOutput.ConnectionState == enumConnectionState.Connected);
                host.Exchange.ProcessHeatChanged(host.FocusHeat(), null, ChangeReasons.RightClickInsertTime);
                string[] rows = ReadLines(terminal, 21, "\r\n").Take(21).ToArray();
                Assert.Equal(Enumerable.Range(1, 21).Select(row => "01" + row.ToString().PadRight(2)), rows.Select(line => line.Substring(0, 4)));
                Assert.Equal("011  1 7   10.5CRLF", rows[0]);
            }
        }

        [Fact]
        public void StartFinishAndResultsGoOutInTheVersatileExchangeProtocol()
        {
            using (PseudoTerminal terminal = new PseudoTerminal())
            using (TestHost host = new TestHost(s => s.OptiExchange.AlgeVersatileExchangeProtocolOutput.Ports = new[] { new AlgeVersatileExchangeOutputPortSettings { SerialSettings = { Port = terminal.SlaveName } } }))
            {
                Wait.Until(() => host.Exchange.AlgeVersatileExchangeOutput.ConnectionState == enumConnectionState.Connected);
                OptiHeat heat = host.FocusHeat();
                RunHeat(host, heat);
                host.Exchange.ProcessHeatChanged(heat, null, ChangeReasons.UserChanged);
                string[] lines = ReadLines(terminal, 3).Select(line => Regex.Replace(line, " Sent=\"[^\"]*\"", "")).ToArray();
                Assert.Equal("<Heat_Start Application=\"OptiC2\" Protocol=\"2.8\" Heat_ID=\"5\" Tag=\"100m-F\" Time_Of_Day=\"10:00:00.0000\" />", lines[0]);
                Assert.StartsWith("<Heat_Finish ", lines[1]);
                Assert.Contains(" Run_Time=\"", lines[1]);
                Assert.StartsWith("<Heat_Data ", lines[2]);
                Assert.Contains("<Competitor Bib=\"7\" Rank=\"1\" Lane=\"4\" Run_Time=\"10.53\" />", lines[2]);
            }
        }

        [Fact]
        public void TheDisplayBoardShowsTheRunningHeatAndItsFinishTime()
        {
            CommunicationSettings boardSettings = CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), false);
            Communication board = new Communication(boardSettings);
            BlockingCollection<string> lines = new BlockingCollection<string>();
            board.LineReceived += (sender, e) => lines.Add(e.Line);
            board.Connect();
            using (TestHost host = new TestHost(s => s.OptiExchange.AlgeDisplayOutput.Ports = new[]
            {
                new AlgeDisplayOutputPortSettings
                {
                    Enabled = true, SendClock = false, SendHeatAndEventId = false, Layer = CommunicationSettings.enumLayer.TcpClient,
                    TcpClientSettings = { RemoteHost = "127.0.0.1", RemotePort = boardSettings.TcpServerSettings.LocalPort }
                }
            }))
            {
                Wait.Until(() => host.Exchange.AlgeDisplayOutput.ConnectionState == enumConnectionState.Connected);
                OptiHeat heat = host.FocusHeat();
                RunHeat(host, heat);
                string line;
                while (!(line = Wait.Next(lines)).Contains("FIN")) { }
                Assert.Equal("   FIN   " + new Time("10.53", false).ToAlgeGazTime(Precision.p1_100), line);
            }
            board.Disconnect();
        }

        static string[] ReadLines(PseudoTerminal terminal, int count, string lineEnd = "\r")
        {
            string text = "";
            while (text.Split(new[] { lineEnd }, StringSplitOptions.None).Length <= count)
                text += terminal.ReadUntil(lineEnd);
            return text.Split(new[] { lineEnd }, StringSplitOptions.None);
        }

        [Fact]
        public void ResultsGoToTheXmlSocketAndReactionTimesComeBack()
        {
            using (TestHost host = new TestHost(s => s.OptiExchange.OptiXmlSocket = new OptiXmlSocketSettings()))
            {
                CommunicationSettings settings = CommunicationSettings.CreateTcpClient("127.0.0.1", 4532, false);
                settings.SerializationMode = StreamSerializationModes.None;
                Communication client = new Communication(settings);
                BlockingCollection<string> lines = new BlockingCollection<string>();
                client.LineReceived += (sender, e) => lines.Add(e.Line);
                client.Connect();
                Wait.Until(() => host.Exchange.OptiXmlSockets.Ports[0].ConnectedClientsCount == 1);
                BlockingCollection<HeatReactionTimeEventArgs> reactions = new BlockingCollection<HeatReactionTimeEventArgs>();
                host.Exchange.HeatReactiontimesReceived += (sender, e) => reactions.Add(e);
                try
                {
                    OptiHeat heat = host.FocusHeat();
                    host.Exchange.ProcessHeatChanged(heat, null, ChangeReasons.UserChanged);
                    ExchangeHeatResult result = (ExchangeHeatResult)new XmlSerializer(typeof(ExchangeHeatResult)).Deserialize(new StringReader(Wait.Next(lines)));
                    Assert.Equal("100m-F", result.Id);
                    Assert.Equal(new[] { "Muster", "Beispiel" }, result.Results.Select(r => r.Lastname));
                    Assert.Equal("10.53", result.Results[0].Runtime);
                    Assert.Equal("DNF", result.Results[1].State);

                    client.SendEncapsulated("<ReactionTimes xmlns=\"http://www.opitiming.com/2013/Magellan-14\"></ReactionTimes>");
                    Assert.NotNull(Wait.Next(reactions).Reactiontimes);
                    client.SendEncapsulated("<ReactionTimes xmlns=\"http://www.opitiming.com/2013/Magellan-14\"><broken");
                    Assert.NotNull(Wait.Next(reactions).Exception);
                }
                finally
                {
                    client.Disconnect();
                }
            }
        }

        [Fact]
        public void TheInfosystemGetsEveryChangedHeatAndALateClientTheLastOne()
        {
            int udpPort = Wait.FreeUdpPort();
            using (TestHost host = new TestHost(s =>
            {
                s.OptiExchange.Infosystem.Enabled = true;
                s.OptiExchange.Infosystem.BroadcastServerSettings.BroadcastUdpHost = "127.0.0.1";
                s.OptiExchange.Infosystem.BroadcastServerSettings.BroadcastUdpPort = udpPort;
                s.OptiExchange.Infosystem.BroadcastServerSettings.LocalPort = Wait.FreeTcpPort();
            }))
            {
                OptiHeat heat = host.FocusHeat();
                host.Exchange.ProcessHeatChanged(heat, null, ChangeReasons.DataChanged);
                Communication display = new Communication(new CommunicationSettings { Layer = CommunicationSettings.enumLayer.BroadcastClient, SerializationMode = StreamSerializationModes.Binary, BroadcastClientSettings = { BroadcastUdpPort = udpPort } });
                BlockingCollection<HeatPacket> packets = new BlockingCollection<HeatPacket>();
                display.ObjectReceived += (sender, e) => packets.Add((HeatPacket)e.Object);
                display.Connect();
                try
                {
                    HeatPacket packet = Wait.Next(packets);
                    Assert.Equal("Final", packet.HeatName);
                    Assert.Equal(new[] { "1 7 Muster,Hans 10.53", " 9 Beispiel,Eva DNF" }, packet.Results.Select(r => r.Rank + " " + r.Bib + " " + r.Name + " " + r.Time));
                    heat.HeatName = "Final A";
                    host.Exchange.ProcessHeatChanged(heat, null, ChangeReasons.RightClickInsertTime);
                    Assert.Equal("Final A", Wait.Next(packets).HeatName);
                }
                finally
                {
                    display.Disconnect();
                }
            }
        }

        [Fact]
        public void TheVideoWallShowsTheResultListOfAChangedHeat()
        {
            Communication server = new Communication(CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), true));
            BlockingCollection<object> received = new BlockingCollection<object>();
            server.ObjectReceived += (sender, e) => { if (!(e.Object is RequestPreviewPacket)) received.Add(e.Object); };
            server.Connect();
            using (TestHost host = new TestHost(s =>
            {
                s.OptiExchange.ScreensClient.Enabled = true;
                s.OptiExchange.ScreensClient.ShowResultlistOnSendResults = true;
                s.OptiExchange.ScreensClient.Ports = new[] { CommunicationSettings.CreateTcpClient("127.0.0.1", server.Settings.TcpServerSettings.LocalPort, true) };
            }))
            {
                Wait.Until(() => host.Exchange.ScreensClient.ConnectionState == enumConnectionState.Connected);
                OptiHeat heat = host.FocusHeat();
                host.Exchange.ProcessHeatChanged(heat, null, ChangeReasons.UserChanged);
                LoadLayoutPacket load = Assert.IsType<LoadLayoutPacket>(Wait.Next(received));
                Assert.Equal(@"Opti\Resultlist.xaml", load.Filename);
                BatchPacket batch = Assert.IsType<BatchPacket>(Wait.Next(received));
                SetPropertyPacket list = batch.Packets.Cast<SetPropertyPacket>().Single(p => p.ElementName == "Resultlist");
                DataTable table = ((ListData)list.Value).Table;
                Assert.Equal(new[] { "1 Muster Hans 10.53", " Beispiel Eva DNF" }, table.Rows.Cast<DataRow>().Select(r => r["Rank"] + " " + r["Name"] + " " + r["Result"]));
                Assert.Equal("Final", batch.Packets.Cast<SetPropertyPacket>().Single(p => p.ElementName == "Heat").Value);
                Assert.Equal(load.LayoutName, Assert.IsType<ShowLayoutPacket>(Wait.Next(received)).LayoutName);
                Assert.True(host.Exchange.ScreensClient.IsResultlistOnAir);

                // On the live layout a new heat in focus shows its name, and a cleared focus none.
                object NextHeatName()
                {
                    SetPropertyPacket packet;
                    while ((packet = Wait.Next(received) as SetPropertyPacket)?.ElementName != "Heat") { }
                    return packet.Value;
                }
                host.Exchange.SetDisplayboardMode(DisplayOutputModes.HeatIsOnTrack);
                host.Exchange.ProcessVideowallLive(heat);
                host.Exchange.SetFinishFocusHeat(new OptiHeat { Id = 6, HeatName = "Heat 2" });
                Assert.Equal("Heat 2", NextHeatName());
                host.Exchange.SetFinishFocusHeat(null);
                Assert.Equal("", NextHeatName());
            }
            server.Disconnect();
        }

        [Fact]
        public void HeatStartAndResultsReachTheHttpEndpoints()
        {
            int port = Wait.FreeTcpPort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                using (TestHost host = new TestHost(s =>
                {
                    s.OptiExchange.HttpExchange.HeatStart = new HttpCallExchangeSettings { Enabled = true, Url = "http://127.0.0.1:" + port + "/heatstarted/{HeatId}/{TimeOfDay}" };
                    s.OptiExchange.HttpExchange.HeatResults = new HttpCallExchangeSettings { Enabled = true, Url = "http://127.0.0.1:" + port + "/results/{HeatId}" };
                }))
                {
                    OptiHeat heat = host.FocusHeat();
                    host.Exchange.ProcessHeatStart(new HeatStart { HeatId = heat.Id, Tag = heat.Tag, TimeOfDay = StartTime });
                    Assert.Equal("GET /heatstarted/100m-F/10%3A00%3A00.0000", Request(listener));
                    host.Exchange.ProcessHeatChanged(heat, null, ChangeReasons.UserChanged);
                    string post = Request(listener);
                    // The declared encoding is the one the body is sent in.
                    Assert.StartsWith("POST /results/100m-F <?xml version=\"1.0\" encoding=\"utf-8\"", post);
                    Assert.Contains("<Lastname>Muster</Lastname>", post);
                }
            }
            finally
            {
                listener.Close();
            }
        }

        static string Request(HttpListener listener)
        {
            Task<HttpListenerContext> next = listener.GetContextAsync();
            Assert.True(next.Wait(Wait.Timeout), "Timed out waiting for a request");
            HttpListenerContext context = next.Result;
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            context.Response.Close();
            return (context.Request.HttpMethod + " " + context.Request.RawUrl + " " + body).Trim();
        }

        [Fact]
        public void TheFileExportsWriteTheirFilesIntoTheAutomaticFolder()
        {
            using (TestHost host = new TestHost(s =>
            {
                s.OptiExchange.OptiXmlExport.Enabled = true;
                s.OptiExchange.FinishLynxExport.Enabled = true;
            }))
            {
                host.Settings.OptiExchange.OptiXmlExport.AutomaticExportDirectory = host.Directory;
                host.Settings.OptiExchange.FinishLynxExport.AutomaticExportDirectory = host.Directory;
                OptiHeat heat = host.FocusHeat();
                heat.Tag = "12:1:3:Final";
                host.Exchange.ProcessHeatChanged(heat, null, ChangeReasons.UserChanged);

                string[] lynx = ReadWhenWritten(Path.Combine(host.Directory, "12-Results-1-Results-3.csv"), 3);
                Assert.Equal(new[] { "12,1,3,Final,,,,,,,", "1,7,4,Muster,Hans,,10.53,,,", "DNF,9,5,Beispiel,Eva,,DNF,,," }, lynx);
                string xml = string.Join("\n", ReadWhenWritten(Path.Combine(host.Directory, "Heat Final 3.opti.xml"), 1));
                ExchangeHeatResult result = (ExchangeHeatResult)new XmlSerializer(typeof(ExchangeHeatResult)).Deserialize(new StringReader(xml));
                Assert.Equal(new[] { "7", "9" }, result.Results.Select(r => r.Bib));
            }
        }

        [Fact]
        public void TheAthleticaExportWritesTheResultsAndTheWindIntoItsStartFile()
        {
            using (TestHost host = new TestHost())
            {
                string tag = Path.Combine(host.Directory, "7.txt");
                File.WriteAllLines(tag, new[] { "event: 100m", "date: 01.06.2024", "x" });
                OptiHeat heat = host.FocusHeat();
                heat.Wind = 1.3m;
                string output = Path.Combine(host.Directory, "007.txt");
                // The wind has a point on a machine whose culture writes a comma.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
                string[] lines;
                try
                {
                    host.Exchange.AthleticaFileExport.exportAsync(heat, output, tag);
                    lines = ReadWhenWritten(output, 2);
                }
                finally
                {
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
                }
                Assert.Equal("1;7;4;Muster;Hans;;;10.53;;0;;3;0;;;;;;0;;", lines[0]);
                Assert.StartsWith(";9;5;Beispiel;Eva;;;DNF;;0;;1;", lines[1]);
                Assert.Equal(lines, ReadWhenWritten(Path.Combine(host.Directory, "7.Tags.txt"), 2));
                Assert.Equal(new[] { "event: 100m", "date: 01.06.2024", "wind: 1.3", "x" }, File.ReadAllLines(tag));
            }
        }

        static string[] ReadWhenWritten(string path, int lines)
        {
            string[] content = null;
            Wait.Until(() =>
            {
                try
                {
                    content = File.ReadAllLines(path);
                    return content.Length >= lines;
                }
                catch (IOException)
                {
                    return false;
                }
            });
            return content;
        }

        [Fact]
        public void ARaceFilePairIsReadFromEitherOfItsFiles()
        {
            using (TestHost host = new TestHost())
            {
                string race = Path.Combine(host.Directory, "h1.rac");
                File.WriteAllLines(race, new[] { "Event: 12", "EventName: 100m Final", "Distance: 100", "Windmeasurement: 3", "Heatstarttime: 10:00:00" });
                File.WriteAllLines(Path.ChangeExtension(race, ".txt"), new[] { "\"1\",\"7\",\"4\",\"Muster\",\"Hans\",\"LC\",\"1990\",\"M\"", "\"short\",\"line\"" });
                foreach (string file in new[] { race, Path.ChangeExtension(race, ".txt") })
                {
                    OptiHeat heat = host.Exchange.LegacyRaceFilesImport._Watcher(file, true);
                    Assert.Equal("h1", heat.HeatName);
                    Assert.Equal(12, heat.Nr);
                    Assert.Equal(100, heat.DistanceMeters);
                    Assert.Equal(WindMeasurements.Measurement_10Seconds, heat.WindMeasurement);
                    Assert.Equal("7 4 Muster Hans LC 1990", string.Join(" ", heat.Competitors.Select(c => c.Bib + " " + c.Lane + " " + c.Lastname + " " + c.Firstname + " " + c.Club + " " + c.YearOrBirthday)));
                }
                Assert.Null(host.Exchange.LegacyRaceFilesImport._Watcher(Path.Combine(host.Directory, "h2.rac"), true));
            }
        }

        [Fact]
        public void TheFinishLynxExportOfAHeatSavedAsALifFileIsReadBackAsThatHeat()
        {
            using (TestHost host = new TestHost(s => s.OptiExchange.FinishLynxExport.Enabled = true))
            {
                host.Settings.OptiExchange.FinishLynxExport.AutomaticExportDirectory = host.Directory;
                OptiHeat heat = host.FocusHeat();
                heat.Tag = "12:1:3:Final";
                host.Exchange.ProcessHeatChanged(heat, null, ChangeReasons.UserChanged);
                string lif = Path.Combine(host.Directory, "Final.lif");
                File.WriteAllLines(lif, ReadWhenWritten(Path.Combine(host.Directory, "12-Results-1-Results-3.csv"), 3));
                // What the heat import reads for a .lif file picked in its dialog.
                OptiHeat read = host.Exchange.LegacyRaceFilesImport.ProcessHeat(lif, true);
                Assert.Equal("12:1:3:Final", read.Tag);
                Assert.Equal(new[] { "7 1 10.53", "9  DNF" }, read.Competitors.Select(c => c.Bib + " " + c.RankString + " " + c.ResultString));
            }
        }

        [Fact]
        public void AFinishLynxEventFileGivesItsEventsRoundsAndHeats()
        {
            using (TestHost host = new TestHost(s => s.OptiExchange.FinishLynxImport.ImportStandardFinishLynxHeatNumberFormat = true))
            {
                string file = Path.Combine(host.Directory, "lynx.evt");
                File.WriteAllLines(file, new[] { "; schedule", "7,1,3,100m Men", ",101,4,Muster,Hans,LC", ",102,5,Beispiel,Eva,TV", "7,1,4,100m Men", ",103,2,Test,Tom,SC", "8,1,1,200m Men" });
                OptiMeet meet = host.Exchange.FinishLynxImport.ProcessEventFile(file);
                Assert.Equal(new[] { "007", "008" }, meet.Sessions.Select(s => s.Tag));
                OptiHeat heat = meet.Sessions[0].Events.Single().Heats[0];
                Assert.Equal("007:1:03:100m Men", heat.Tag);
                Assert.Equal(new[] { "101 4 Muster Hans LC", "102 5 Beispiel Eva TV" }, heat.Competitors.Select(c => c.Bib + " " + c.Lane + " " + c.Lastname + " " + c.Firstname + " " + c.Club));
                // Every event has one round, so its heats are taken without asking.
                Assert.Equal(new[] { "007:1:03:100m Men", "007:1:04:100m Men", "008:1:01:200m Men" }, meet.SingleRoundEventHeatsOnly().Select(h => h.Tag));
            }
        }
    }
}

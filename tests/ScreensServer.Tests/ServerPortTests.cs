using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using evdaro.Communication;
using evdaro.Logging;
using evdaroCommunication.Tests;
using Screens.Exchange;
using Screens.Exchange.Packets;
using ScreensServer.Communication;
using ScreensServer.Presentation;
using Xunit;

namespace ScreensTests
{
    /// <summary>
    /// Stands for the render manager (whose layouts are WPF): it notes each call as a line.
    /// </summary>
    internal sealed class RecordingRenderManager : IRenderManager
    {
        public readonly BlockingCollection<string> Calls = new BlockingCollection<string>();
        public readonly BlockingCollection<LogEventArgs> Logs = new BlockingCollection<LogEventArgs>();

        public RecordingRenderManager()
        {
            Log = new Logging();
            Log.LogOccured += (sender, e) => Logs.Add(e);
        }

        public Logging Log { get; private set; }
        [ThreadStatic] private static bool invoking;
        public void Invoke(Action action) { invoking = true; try { action(); } finally { invoking = false; } }
        public RenderLayoutsOnDiskPacket OnDisk = new RenderLayoutsOnDiskPacket { WorkingDirectory = "Layouts" };

        private void Add(string call) => Calls.Add(invoking ? call : "outside Invoke: " + call);
        public void LoadLayout(string xamlFilename, string uniqueName) => Add("Load " + xamlFilename + " " + uniqueName);
        public void ShowLayout(string uniqueName, bool shouldBeOnlyLayout) => Add("Show " + uniqueName + " " + shouldBeOnlyLayout);
        public bool UnloadLayout(string uniqueName) { Add("Unload " + uniqueName); return uniqueName == "Main"; }
        public void UnloadAllLayouts() => Add("UnloadAll");
        public void SetProperty(SetPropertyPacket p) => Add("Set " + p.LayoutName + " " + p.ElementName + " " + p.PropertyName + " " + p.Value);
        public void OnSetProperty(string l, string e, string p, object v) => Add("Set " + l + " " + e + " " + p + " " + v);
        public void CallMethod(CallMethodPacket p) => Add("Call " + p.LayoutName + " " + p.ElementName + " " + p.MethodName + " " + string.Join("|", p.Values));
        public void OnCallMethod(string l, string e, string m, string[] v) => Add("Call " + l + " " + e + " " + m + " " + string.Join("|", v));
        public void OnSetDataContextProperty(SetDataContextPropertyPacket p) => Add("Data " + p.LayoutName + " " + string.Join("|", p.Dictionary.Select(i => i.Key + "=" + i.Value)));
        public void ChangeBrightness(int brightness) => Add("Brightness " + brightness);
        public void RunSequence(string name, List<SequenceLayout> layouts) => Add("Sequence " + name + " " + string.Join("|", layouts.Select(l => l.Filename)));
        public void StopSequence() => Add("StopSequence");
        public RenderLayoutsOnDiskPacket GetAvailableRenderLayoutsOnDisk() { Add("OnDisk"); return OnDisk; }
        public PreviewPacket GetScreenshotPacket() => new PreviewPacket { FrameWidth = 240, FrameHeight = 80 };
    }

    public class ServerPortTests : IDisposable
    {
        private readonly RecordingRenderManager manager = new RecordingRenderManager();
        private readonly List<Action> closing = new List<Action>();

        public void Dispose()
        {
            closing.ForEach(close => close());
        }

        private ScreenClient Client(int port, BlockingCollection<object> received)
        {
            ScreenClient client = new ScreenClient(null, new ScreensClientSettings { Ports = new[] { CommunicationSettings.CreateTcpClient("127.0.0.1", port, true) } });
            client.ObjectReceived += (sender, e) => received.Add(e.Object);
            client.Connect();
            closing.Add(client.Disconnect);
            return client;
        }

        [Fact]
        public void EveryPacketKindReachesItsActionAndBatchesUnpackInOrder()
        {
            ClientsCommunication server = new ClientsCommunication(manager, null, CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), false));
            Assert.Equal(StreamSerializationModes.Binary, server.Settings.SerializationMode);
            server.Connect();
            closing.Add(server.Disconnect);
            BlockingCollection<object> received = new BlockingCollection<object>(), other = new BlockingCollection<object>();
            ScreenClient client = Client(server.Settings.TcpServerSettings.LocalPort, received);
            Client(server.Settings.TcpServerSettings.LocalPort, other);

            // A connected client asks for a preview and gets it back.
            Assert.Equal(240, Assert.IsType<PreviewPacket>(Wait.Next(received)).FrameWidth);
            Assert.IsType<PreviewPacket>(Wait.Next(other));

            client.LoadLayout("Start.xaml", "Main");
            ScreensClientLayout layout = client.LoadAndShowLayout("Live.xaml", "Live");
            client.ShowLayout("Main", false);
            layout.SetProperty("Name", "Text", "Muster");
            layout.SetDataContextProperty(new { Bib = 7 });
            layout.CallMethod("Runtime", "SetSeconds", "12.5");
            client.Send(new ChangeBrightnessPacket { Brightness = 40 });
            SequencePacket sequence = new SequencePacket { SequenceName = "Loop" };
            sequence.Layouts.Add(new SequenceLayout { Filename = "A.xaml" });
            sequence.Layouts.Add(new SequenceLayout { Filename = "B.xaml" });
            client.Send(sequence);
            client.BeginSetProperties();
            layout.SetProperty("Rank", "Text", "1");
            layout.SetProperty("Time", "Text", "9.58");
            client.EndSetProperties();
            client.SetProperties("Main", new { Team = "Red" }, 1);
            client.Send(new BeginBatchPacket());
            client.UnloadLayout("Main");
            client.UnloadLayout("Gone");
            client.Send(new EndBatchPacket());
            client.UnloadAllWindows();
            client.Send(new RequestLayoutInformationPacket());

            foreach (string expected in new[]
            {
                "StopSequence", "Load Start.xaml Main",
                "StopSequence", "Load Live.xaml Live", "Show Live True",
                "Show Main False",
                "Set Live Name Text Muster",
                "Data Live Bib=7",
                "Call Live Runtime SetSeconds 12.5",
                "Brightness 40",
                "Sequence Loop A.xaml|B.xaml",
                "Set Live Rank Text 1", "Set Live Time Text 9.58",
                "Set Main Team Content Red",
                "Unload Main", "Unload Gone",
                "UnloadAll",
                "OnDisk",
            })
                Assert.Equal(expected, Wait.Next(manager.Calls));

            // The layouts on disk go back to the asking client only; a failed unload is logged.
            Assert.Same(typeof(RenderLayoutsOnDiskPacket), Wait.Next(received).GetType());
            Wait.Until(() => client.AvailableRenderLayous.WorkingDirectory == "Layouts");
            Assert.Contains(manager.Logs, e => e.Type == LogTypes.Warning && e.Text.Contains("Gone"));
            Thread.Sleep(200);
            Assert.Empty(other);
        }

        [Fact]
        public void TextCommandsAreParsedAndDispatched()
        {
            TextClientsCommunication server = new TextClientsCommunication(manager, null, CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), true));
            server.Connect();
            closing.Add(server.Disconnect);
            using (TcpClient tcp = new TcpClient("127.0.0.1", server.Settings.TcpServerSettings.LocalPort))
            {
                string line = string.Join("\x04", "load\u00CEa.xaml\u00CEMain", "DESIGN\u00CEb.xaml\u00CEOther",
                    "SET\u00CEMain\u00CETitle\u00CEText\u00CEHello", "CALL\u00CEMain\u00CEClock\u00CEStartWithTime\u00CE[12.5, \"x\"]",
                    "SAY\u00CEMain", "UNLOAD\u00CEGone", "UNLOAD\u00CE", "-ALL", "SET\u00CEMain") + "\r";
                byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(line);
                tcp.GetStream().Write(bytes, 0, bytes.Length);

                foreach (string expected in new[]
                {
                    "StopSequence", "Load a.xaml Main",
                    "StopSequence", "Load b.xaml Other", "Show Other True",
                    "Set Main Title Text Hello",
                    "Call Main Clock StartWithTime 12.5|x",
                    "Show Main True",
                    "Unload Gone",
                    "UnloadAll", "UnloadAll",
                })
                    Assert.Equal(expected, Wait.Next(manager.Calls));
                Wait.Until(() => manager.Logs.Any(e => e.Text.Contains("Invalid SetProperty")));
                Assert.Contains(manager.Logs, e => e.Text.Contains("unknown layout: Gone"));
            }
        }

        [Fact]
        public void TextCommandsAreDoneThroughTheRenderManagersInvoke()
        {
            TextClientsCommunication server = new TextClientsCommunication(manager, null, CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), true));
            server.Connect();
            closing.Add(server.Disconnect);
            using (TcpClient tcp = new TcpClient("127.0.0.1", server.Settings.TcpServerSettings.LocalPort))
            {
                byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes("SAY\u00CEMain\r");
                tcp.GetStream().Write(bytes, 0, bytes.Length);
                Assert.Equal("Show Main True", Wait.Next(manager.Calls));
            }
        }

        [Fact]
        public void ValuesFromClientsAreConvertedToTheTargetType()
        {
            UniversalValueConverter converter = new UniversalValueConverter();
            System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
            Assert.Equal(12.5, converter.Convert("12.5", typeof(double), null, invariant));
            Assert.Equal(12, converter.Convert(12.0, typeof(int?), null, invariant));
            Assert.Equal(TimeSpan.FromSeconds(5), converter.Convert("00:00:05", typeof(TimeSpan), null, invariant));
            Assert.Equal(DayOfWeek.Friday, converter.Convert("Friday", typeof(DayOfWeek), null, invariant));
            Assert.Equal("7", converter.Convert(7, typeof(string), null, invariant));
            Assert.Null(converter.Convert(null, typeof(string), null, invariant));
            Assert.ThrowsAny<Exception>(() => converter.Convert("fast", typeof(double), null, invariant));
        }
    }
}

namespace ScreensTests
{
    public class LicenceTests
    {
        [Fact]
        public void WithNoDongleTheServerIsNotLicensed()
        {
            // The main window shows the demo overlay when this says no (SetDemoMode(false)).
            var dongles = new evdaro.ElneLia.DongleManager<evdaro.ElneLia.UsbDongle>(System.IO.Path.GetTempPath(), "Data.cfg");
            Assert.False(ScreensServer.Classes.Native.IsLicensed(dongles));
        }
    }
}

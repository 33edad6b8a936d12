using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using evdaro.Communication;
using evdaroCommunication.Tests;
using Screens.Exchange;
using Screens.Exchange.Packets;
using Xunit;

namespace ScreensTests
{
    public class ScreenClientTests
    {
        /// <summary>
        /// A server in object mode on 127.0.0.1 that queues what it receives.
        /// </summary>
        internal static Communication ObjectServer(out BlockingCollection<object> received)
        {
            BlockingCollection<object> queue = received = new BlockingCollection<object>();
            Communication server = new Communication(CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), true));
            server.ObjectReceived += (sender, e) => queue.Add(e.Object);
            server.Connect();
            return server;
        }

        /// <summary>
        /// The next packet other than a preview request.
        /// </summary>
        internal static object Next(BlockingCollection<object> received)
        {
            object next;
            while ((next = Wait.Next(received)) is RequestPreviewPacket) { }
            return next;
        }

        [Fact]
        public void EveryCallGoesToEveryConfiguredServerAndDeferredPacketsGoAsOneBatch()
        {
            BlockingCollection<object> first, second;
            Communication[] servers = { ObjectServer(out first), ObjectServer(out second) };
            ScreensClientSettings settings = new ScreensClientSettings
            {
                Ports = servers.Select(s => CommunicationSettings.CreateTcpClient("127.0.0.1", s.Settings.TcpServerSettings.LocalPort, true)).ToArray()
            };
            ScreenClient client = new ScreenClient(null, settings);
            try
            {
                client.Connect();
                // Each port that connects asks every server for a preview.
                Wait.Until(() => first.Concat(second).OfType<RequestPreviewPacket>().Count() >= 2);
                ScreensClientLayout layout = client.LoadAndShowLayout("Opti\\Live.xaml");
                layout.CallMethod("Runtime", "SetSeconds", 12.5);
                layout.BeginSetProperties();
                layout.SetProperty("Name", "Text", "Muster");
                layout.SetProperty("Bib", "Text", "7");
                Assert.Equal(new[] { "Name", "Bib" }, layout.GetDeferedSetpropertiesPackets().Select(p => p.ElementName));
                layout.EndSetProperties();
                layout.Show(false);
                client.UnloadLayout(layout);

                foreach (BlockingCollection<object> received in new[] { first, second })
                {
                    LoadAndShowLayoutPacket load = Assert.IsType<LoadAndShowLayoutPacket>(Next(received));
                    Assert.Equal("Opti\\Live.xaml", load.Filename);
                    Assert.Matches("^L[0-9a-f]{32}$", load.LayoutName);
                    CallMethodPacket call = Assert.IsType<CallMethodPacket>(Next(received));
                    Assert.Equal(new object[] { 12.5 }, call.Values);
                    BatchPacket batch = Assert.IsType<BatchPacket>(Next(received));
                    Assert.Equal(new[] { "Muster", "7" }, batch.Packets.Cast<SetPropertyPacket>().Select(p => p.Value));
                    Assert.All(batch.Packets.Cast<SetPropertyPacket>(), p => Assert.Equal(load.LayoutName, p.LayoutName));
                    ShowLayoutPacket show = Assert.IsType<ShowLayoutPacket>(Next(received));
                    Assert.False(show.ShouldBeOnlyLayout);
                    Assert.Equal(load.LayoutName, Assert.IsType<UnloadLayoutPacket>(Next(received)).LayoutName);
                }
            }
            finally
            {
                client.Disconnect();
                foreach (Communication server in servers)
                    server.Disconnect();
            }
        }
    }
}

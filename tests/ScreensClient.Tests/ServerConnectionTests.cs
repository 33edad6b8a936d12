using System.Collections.Concurrent;
using evdaro.Communication;
using evdaro.Logging;
using evdaroCommunication.Tests;
using Screens.Exchange.Packets;
using Xunit;

namespace ScreensClient.Tests
{
    public class ServerConnectionTests
    {
        [Fact]
        public void ConnectedClientGetsPreviewLayoutsAndLogAndSendsCustomPropertiesAndBrightness()
        {
            using (Client client = new Client())
            {
                BlockingCollection<RenderLayoutsOnDiskPacket> directories = new BlockingCollection<RenderLayoutsOnDiskPacket>();
                BlockingCollection<ServerLogPacket> logs = new BlockingCollection<ServerLogPacket>();
                client.Connection.WorkingDirectoryReceived += p => directories.Add(p);
                client.Connection.ServerLogReceived += p => logs.Add(p);

                Assert.Equal(4, client.Connect().Screenshot.Width);
                // The layout information is asked for on connect; the client keeps it for the
                // layout controls' drop-downs.
                Assert.Equal("LayoutsOnDisk", client.Next<string>());
                Assert.Equal("Interface", Wait.Next(directories).WorkingDirectory);
                Assert.Equal("Live.xaml", client.ScreenClient.AvailableRenderLayous.Layouts[0].Filename);

                client.Connection.SendCustom("Live", "Name", "Text", "Muster");
                SetPropertyPacket custom = client.Next<SetPropertyPacket>();
                Assert.Equal(new object[] { "Live", "Name", "Text", "Muster" }, new[] { custom.LayoutName, custom.ElementName, custom.PropertyName, custom.Value });
                client.Connection.ChangeBrightness(57.8);
                Assert.Equal("Brightness 57", client.Next<string>());

                client.Server.Send(new ServerLogPacket { LogType = LogTypes.Warning, Message = "Layout missing" });
                Assert.Equal("Layout missing", Wait.Next(logs).Message);
                // A change of the layouts on the server's disk is answered by a new request.
                client.Server.Send(new RenderLayoutsOnDiskChangedPacket());
                Assert.Equal("LayoutsOnDisk", client.Next<string>());
                Wait.Next(directories);

                // The host box: disconnect, then connect again to the host typed in.
                client.Connection.Disconnect();
                Wait.Until(() => client.Server.ConnectedClientsCount == 0);
                client.Connection.Reconnect("localhost");
                Wait.Next(client.Previews);
                Assert.Equal("localhost", client.Settings.ScreensClientSettings.Ports[0].TcpClientSettings.RemoteHost);
                Assert.Equal(enumConnectionState.Connected, client.ScreenClient.ConnectionState);
            }
        }

        [Fact]
        public void WithoutTheRequestSettingOnlyAChangeOnTheServerAsksForTheLayouts()
        {
            using (Client client = new Client(s => s.RequestLayoutInformationFromServer = false))
            {
                client.Connect();
                client.Connection.ChangeBrightness(10);
                Assert.Equal("Brightness 10", client.Next<string>());

                client.Server.Send(new RenderLayoutsOnDiskChangedPacket());
                Assert.Equal("LayoutsOnDisk", client.Next<string>());
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using evdaro.Communication;
using Xunit;

namespace evdaroCommunication.Tests
{
    /// <summary>
    /// Every peer is on 127.0.0.1 or a pseudo-terminal; ports are created per test and closed at
    /// its end.
    /// </summary>
    public class CommunicationTests : IDisposable
    {
        private readonly List<Communication> ports = new List<Communication>();

        public void Dispose()
        {
            this.ports.ForEach(p => p.Disconnect());
        }

        private Communication Open(CommunicationSettings settings, System.ComponentModel.ISynchronizeInvoke sync = null)
        {
            Communication port = new Communication(sync, settings);
            this.ports.Add(port);
            port.Connect();
            return port;
        }

        private static CommunicationSettings TcpClient(int port, bool autoReconnect = true)
        {
            CommunicationSettings settings = CommunicationSettings.CreateTcpClient("127.0.0.1", port, autoReconnect);
            settings.SerializationMode = StreamSerializationModes.None;
            return settings;
        }

        private static BlockingCollection<LineReceivedEventArgs> Lines(Communication port)
        {
            BlockingCollection<LineReceivedEventArgs> lines = new BlockingCollection<LineReceivedEventArgs>();
            port.LineReceived += (sender, e) => lines.Add(e);
            return lines;
        }

        private static void WaitConnected(Communication port)
        {
            Wait.Until(() => port.ConnectionState == enumConnectionState.Connected);
        }

        [Fact]
        public void TcpServerAndClientsExchangeLinesAndBytesAndTheServerCountsItsClients()
        {
            int tcpPort = Wait.FreeTcpPort();
            CommunicationSettings serverSettings = CommunicationSettings.CreateTcpServer(tcpPort, false);
            serverSettings.LineBeginDelimiter = new[] { 2 };
            serverSettings.LineEndDelimiter = new[] { 3, 13, 10 };
            Communication server = this.Open(serverSettings);
            BlockingCollection<LineReceivedEventArgs> serverLines = Lines(server);
            BlockingCollection<BytesReceivedEventArgs> serverBytes = new BlockingCollection<BytesReceivedEventArgs>();
            server.BytesReceived += (sender, e) => serverBytes.Add(e);

            CommunicationSettings clientSettings = TcpClient(tcpPort);
            clientSettings.LineBeginDelimiter = new[] { 2 };
            clientSettings.LineEndDelimiter = new[] { 3, 13, 10 };
            Communication first = this.Open(clientSettings);
            Communication second = this.Open(clientSettings);
            WaitConnected(first);
            WaitConnected(second);
            Wait.Until(() => server.ConnectedClientsCount == 2);

            first.SendEncapsulated("12:00:01.23");
            LineReceivedEventArgs line = Wait.Next(serverLines);
            Assert.Equal("12:00:01.23", line.Line);
            Assert.Equal(Encoding.ASCII.GetBytes("12:00:01.23"), line.Bytes);
            Assert.NotNull(Wait.Next(serverBytes).TcpServerClient);

            // A server line goes to all clients.
            BlockingCollection<LineReceivedEventArgs> firstLines = Lines(first);
            BlockingCollection<LineReceivedEventArgs> secondLines = Lines(second);
            server.SendEncapsulated("to all");
            Assert.Equal("to all", Wait.Next(firstLines).Line);
            Assert.Equal("to all", Wait.Next(secondLines).Line);

            // Raw bytes pass unchanged.
            BlockingCollection<byte[]> firstBytes = new BlockingCollection<byte[]>();
            first.BytesReceived += (sender, e) => firstBytes.Add(e.Bytes);
            server.SendBytes(new byte[] { 0x8E, 0x01, 0x8F });
            Assert.Equal(new byte[] { 0x8E, 0x01, 0x8F }, Wait.Next(firstBytes));

            second.Disconnect();
            Wait.Until(() => server.ConnectedClientsCount == 1);
        }

        [Fact]
        public void TcpServerAndClientExchangeObjects()
        {
            int tcpPort = Wait.FreeTcpPort();
            Communication server = this.Open(CommunicationSettings.CreateTcpServer(tcpPort, true));
            // The server answers each object to its sender only.
            server.ObjectReceived += (sender, e) =>
            {
                Packet packet = e.Object as Packet;
                if (packet != null) e.Client.Send(new Packet { Name = "echo " + packet.Name, Value = packet.Value + 1 });
            };

            Communication client = this.Open(CommunicationSettings.CreateTcpClient("127.0.0.1", tcpPort, true));
            BlockingCollection<object> objects = new BlockingCollection<object>();
            client.ObjectReceived += (sender, e) => objects.Add(e.Object);
            WaitConnected(client);

            client.Send(new Packet { Name = "heat 1", Value = 41 });
            Packet answer = Assert.IsType<Packet>(Wait.Next(objects));
            Assert.Equal("echo heat 1", answer.Name);
            Assert.Equal(42, answer.Value);

            server.ObjectReceived += (sender, e) => objects.Add(e.Object);
            client.Send(new List<object> { "a", 2 });
            Assert.Equal(new List<object> { "a", 2 }, Wait.Next(objects));
        }

        [Fact]
        public void TcpClientReconnectsAfterTheServerRestarts()
        {
            int tcpPort = Wait.FreeTcpPort();
            Communication server = this.Open(CommunicationSettings.CreateTcpServer(tcpPort, false));
            Communication client = this.Open(TcpClient(tcpPort));
            WaitConnected(client);

            server.Disconnect();
            Wait.Until(() => client.ConnectionState == enumConnectionState.Connecting);
            server.Connect();
            WaitConnected(client);
            Wait.Until(() => server.ConnectedClientsCount == 1);

            BlockingCollection<LineReceivedEventArgs> lines = Lines(server);
            client.SendEncapsulated("again");
            Assert.Equal("again", Wait.Next(lines).Line);
        }

        [Fact]
        public void UdpSenderReachesUdpReceiver()
        {
            int udpPort = Wait.FreeUdpPort();
            CommunicationSettings receiverSettings = new CommunicationSettings { Layer = CommunicationSettings.enumLayer.UdpReceiver };
            receiverSettings.UdpReceiveSettings.ListeningPort = udpPort;
            Communication receiver = this.Open(receiverSettings);
            BlockingCollection<LineReceivedEventArgs> lines = Lines(receiver);

            CommunicationSettings senderSettings = new CommunicationSettings { Layer = CommunicationSettings.enumLayer.UdpSender };
            senderSettings.UdpSendSettings.RemoteHost = "127.0.0.1";
            senderSettings.UdpSendSettings.RemotePort = udpPort;
            Communication sender = this.Open(senderSettings);
            Assert.Equal(enumConnectionState.Connected, sender.ConnectionState);

            sender.SendEncapsulated("C0 12:00:00.000");
            Assert.Equal("C0 12:00:00.000", Wait.Next(lines).Line);
        }

        [Fact]
        public void BroadcastClientFindsAndConnectsToTheBroadcastServer()
        {
            int udpPort = Wait.FreeUdpPort();
            CommunicationSettings serverSettings = new CommunicationSettings { Layer = CommunicationSettings.enumLayer.BroadcastServer };
            serverSettings.BroadcastServerSettings.BroadcastUdpHost = "127.0.0.1";
            serverSettings.BroadcastServerSettings.BroadcastUdpPort = udpPort;
            serverSettings.BroadcastServerSettings.LocalPort = Wait.FreeTcpPort();
            Communication server = this.Open(serverSettings);

            CommunicationSettings clientSettings = new CommunicationSettings { Layer = CommunicationSettings.enumLayer.BroadcastClient };
            clientSettings.BroadcastClientSettings.BroadcastUdpPort = udpPort;
            Communication client = this.Open(clientSettings);
            WaitConnected(client);
            Wait.Until(() => server.ConnectedClientsCount == 1);

            BlockingCollection<LineReceivedEventArgs> lines = Lines(client);
            server.SendEncapsulated("found");
            Assert.Equal("found", Wait.Next(lines).Line);
        }

        [Fact]
        public void SerialPortOnAPseudoTerminalSendsAndReceivesLines()
        {
            using (PseudoTerminal terminal = new PseudoTerminal())
            {
                CommunicationSettings settings = CommunicationSettings.CreateSerial(terminal.SlaveName, 9600, false);
                settings.LineEndDelimiter = new[] { 13 };
                Communication port = this.Open(settings);
                BlockingCollection<LineReceivedEventArgs> lines = Lines(port);
                WaitConnected(port);

                terminal.Write("0001 C1  12:00:01.2345 00\r");
                Assert.Equal("0001 C1  12:00:01.2345 00", Wait.Next(lines).Line);

                port.SendEncapsulated("#KM");
                Assert.Equal("#KM\r", terminal.ReadUntil("\r"));
                port.Disconnect();
            }
        }

        [Fact]
        public void AMissingSerialPortIsNotReopenedAfterTheUserDisconnects()
        {
            Communication port = this.Open(CommunicationSettings.CreateSerial("/dev/evdaro-missing", 9600, true));
            Wait.Until(() => port.ConnectionState == enumConnectionState.Connecting);
            port.Disconnect();
            // The retry is scheduled 5 seconds after the failed open.
            Thread.Sleep(6000);
            Assert.Equal(enumConnectionState.Disconnected, port.ConnectionState);
        }

        [Fact]
        public void EventsArriveThroughTheSynchronizeInvoke()
        {
            using (ThreadInvoker invoker = new ThreadInvoker())
            {
                int tcpPort = Wait.FreeTcpPort();
                Communication server = this.Open(CommunicationSettings.CreateTcpServer(tcpPort, false), invoker);
                BlockingCollection<Thread> threads = new BlockingCollection<Thread>();
                server.ClientConnectionStateChanged += (sender, e) => threads.Add(Thread.CurrentThread);
                server.LineReceived += (sender, e) => threads.Add(Thread.CurrentThread);

                Communication client = this.Open(TcpClient(tcpPort));
                WaitConnected(client);
                client.SendEncapsulated("line");

                Assert.Same(invoker.Thread, Wait.Next(threads));
                Assert.Same(invoker.Thread, Wait.Next(threads));
            }
        }

        [Fact]
        public void MultipleCommunicationRaisesTheEventsOfAllItsPorts()
        {
            int firstPort = Wait.FreeTcpPort();
            int secondPort = Wait.FreeTcpPort();
            MultipleCommunication servers = new MultipleCommunication(null, new List<CommunicationSettings>
            {
                CommunicationSettings.CreateTcpServer(firstPort, false),
                CommunicationSettings.CreateTcpServer(secondPort, false),
            });
            this.ports.AddRange(servers.Ports);
            BlockingCollection<string> lines = new BlockingCollection<string>();
            servers.LineReceived += (sender, e) => lines.Add(((Communication)sender).Settings.TcpServerSettings.LocalPort + " " + e.Line);
            BlockingCollection<ClientConnectionStateChangedEventArgs> clients = new BlockingCollection<ClientConnectionStateChangedEventArgs>();
            servers.ClientConnectionStateChanged += (sender, e) => clients.Add(e);
            servers.Connect();
            Assert.Equal(enumConnectionState.Connected, servers.ConnectionState);

            Communication first = this.Open(TcpClient(firstPort));
            Communication second = this.Open(TcpClient(secondPort));
            WaitConnected(first);
            WaitConnected(second);
            Assert.Equal(enumConnectionState.Connected, Wait.Next(clients).ClientState);
            Assert.Equal(enumConnectionState.Connected, Wait.Next(clients).ClientState);

            first.SendEncapsulated("one");
            Assert.Equal(firstPort + " one", Wait.Next(lines));
            second.SendEncapsulated("two");
            Assert.Equal(secondPort + " two", Wait.Next(lines));

            servers.Disconnect();
            Assert.Equal(enumConnectionState.Disconnected, servers.ConnectionState);
        }
    }
}

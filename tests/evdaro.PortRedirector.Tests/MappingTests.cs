using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using evdaro.Communication;
using evdaro.PortRedirector.Mapping;
using evdaroCommunication.Tests;
using Xunit;

namespace evdaro.PortRedirector.Tests
{
    /// <summary>
    /// Port 0 is a TCP server that a test client joins; port 1 a TCP client of a listener the test
    /// holds. Events arrive on one thread, as through the window's dispatcher.
    /// </summary>
    public sealed class MappingTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PortRedirector" + Guid.NewGuid().ToString("N"));
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly ThreadInvoker invoker = new ThreadInvoker();
        private MappingManager manager;
        private TcpClient serverClient;
        private TcpClient clientPeer;

        public MappingTests()
        {
            Directory.CreateDirectory(this.folder);
            this.listener.Start();
        }

        private string Log
        {
            get { return Path.Combine(this.folder, "mapping.log"); }
        }

        private void Start(MappingSettings mapping)
        {
            CommunicationSettings server = CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), false);
            CommunicationSettings client = CommunicationSettings.CreateTcpClient("127.0.0.1", ((IPEndPoint)this.listener.LocalEndpoint).Port, false);
            client.SerializationMode = StreamSerializationModes.None;
            mapping.SourcePortIndices = new[] { 0 };
            mapping.DestinationPortIndices = new[] { 1 };
            mapping.LogFilename = this.Log;
            mapping.LogWithTimestampsFilename = Path.Combine(this.folder, "timestamps.log");

            this.manager = new MappingManager(new[] { server, client }, new[] { mapping }, this.invoker);
            this.manager.Connect();
            this.clientPeer = this.listener.AcceptTcpClient();
            this.serverClient = new TcpClient("127.0.0.1", server.TcpServerSettings.LocalPort);
            Wait.Until(() => this.manager.Ports[0].ConnectedClientsCount == 1 && this.manager.Ports[1].ConnectionState == enumConnectionState.Connected);
        }

        private static void Write(TcpClient peer, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            peer.GetStream().Write(bytes, 0, bytes.Length);
        }

        private static string Read(TcpClient peer, int count)
        {
            peer.ReceiveTimeout = Wait.Timeout;
            byte[] bytes = new byte[count];
            int read = 0;
            while (read < count)
                read += peer.GetStream().Read(bytes, read, count - read);
            return Encoding.ASCII.GetString(bytes);
        }

        private static string ReadLog(string file, Func<string, bool> done)
        {
            string text = "";
            Wait.Until(() =>
            {
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    text = new StreamReader(stream).ReadToEnd();
                return done(text);
            });
            return text;
        }

        [Fact]
        public void LinesCrossTheMappingBothWaysAndAreLogged()
        {
            this.Start(new MappingSettings { Direction = MappingSettings.Directions.BothWays, Mode = MappingSettings.Modes.Lines });

            Write(this.serverClient, "C0 12:00:01.23\r");
            Assert.Equal("C0 12:00:01.23\r", Read(this.clientPeer, 15));
            Write(this.clientPeer, "ACK\r");
            Assert.Equal("ACK\r", Read(this.serverClient, 4));

            string log = ReadLog(this.Log, text => text.Contains("ACK"));
            Assert.Contains("\tFalse\tC0 12:00:01.23", log);
            Assert.Contains("\tTrue\tACK", log);
            // Only lines of the source port get a timestamp.
            string stamped = ReadLog(Path.Combine(this.folder, "timestamps.log"), text => text.Contains("C0"));
            Assert.EndsWith("|C0 12:00:01.23" + Environment.NewLine, stamped);
        }

        [Fact]
        public void LinesAreNotSentAgainstTheDirection()
        {
            this.Start(new MappingSettings { Direction = MappingSettings.Directions.SourceToDestination, Mode = MappingSettings.Modes.Lines });

            Write(this.clientPeer, "back\r");
            ReadLog(this.Log, text => text.Contains("back"));
            Write(this.serverClient, "forth\r");
            Assert.Equal("forth\r", Read(this.clientPeer, 6));
            Assert.Equal(0, this.serverClient.Available);
        }

        [Fact]
        public void BytesFollowTheDirectionAndBytesOfAServerClientGoToEveryMappedPort()
        {
            this.Start(new MappingSettings { Direction = MappingSettings.Directions.DestinationToSource, Mode = MappingSettings.Modes.Bytes });

            // From the server's client (source port 0): forwarded against the direction.
            Write(this.serverClient, "AB\x01");
            Assert.Equal("AB\x01", Read(this.clientPeer, 3));
            // From the destination port 1: the mapping's direction.
            Write(this.clientPeer, "xyz");
            Assert.Equal("xyz", Read(this.serverClient, 3));

            Assert.Equal("AB\x01xyz", ReadLog(this.Log + "binary", text => text.Length == 6));
            string extended = ReadLog(this.Log + "extended", text => text.Contains("0x7a"));
            Assert.Contains("  A    B  ", extended);
            Assert.Contains(" 0x41 0x42 0x01", extended);
        }

        public void Dispose()
        {
            if (this.manager != null) this.manager.Disconnect();
            if (this.serverClient != null) this.serverClient.Close();
            if (this.clientPeer != null) this.clientPeer.Close();
            this.listener.Stop();
            this.invoker.Dispose();
        }
    }
}

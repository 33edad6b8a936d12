// Stand-in for the TimeNet timing server, which is not in the repository: it accepts the
// Infomonitor over TCP, advertises its port by UDP as a broadcast server does, and sends every
// client the packets it is given (objects of TimeNet.Packets and the heartbeat Ping).
using System;
using evdaro.Communication;

namespace TimeNetServer
{
    public class TimeNetServer : IDisposable
    {
        private readonly Communication port;

        /// <param name="tcpPort">The port the Infomonitor connects to (11580 in a static connection)</param>
        /// <param name="advertiseHost">Where the advertisement goes (127.0.0.1 here)</param>
        /// <param name="advertisePort">The UDP port the Infomonitor's broadcast client listens on</param>
        public TimeNetServer(int tcpPort, string advertiseHost, int advertisePort)
        {
            CommunicationSettings settings = new CommunicationSettings
            {
                Layer = CommunicationSettings.enumLayer.BroadcastServer,
                SerializationMode = StreamSerializationModes.Binary
            };
            settings.BroadcastServerSettings.LocalPort = tcpPort;
            settings.BroadcastServerSettings.BroadcastUdpHost = advertiseHost;
            settings.BroadcastServerSettings.BroadcastUdpPort = advertisePort;
            this.port = new Communication(settings);
            this.port.Connect();
        }

        public int ConnectedClientsCount
        {
            get { return this.port.ConnectedClientsCount; }
        }

        public void Send(object packet)
        {
            this.port.Send(packet);
        }

        public void Dispose()
        {
            this.port.Disconnect();
        }
    }
}

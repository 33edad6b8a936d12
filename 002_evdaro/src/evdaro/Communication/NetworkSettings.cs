using System;
using System.ComponentModel;
using evdaro.Communication.Wpf;

namespace evdaro.Communication.Tcp
{
    /// <summary>
    /// The server a TCP client connects to; with AutoReconnect a lost or refused connection is
    /// tried again every few seconds.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TcpClientSettings
    {
        [LocalizedDisplayName("RemoteHost")]
        public string RemoteHost { get; set; } = "localhost";

        [LocalizedDisplayName("RemotePort")]
        public int RemotePort { get; set; } = 10001;

        public bool AutoReconnect { get; set; } = true;

        public override string ToString()
        {
            return RemoteHost + ":" + RemotePort;
        }
    }

    /// <summary>
    /// The port a TCP server listens on, on every network interface.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TcpServerSettings
    {
        [LocalizedDisplayName("LocalPort")]
        public int LocalPort { get; set; } = 10001;

        public override string ToString()
        {
            return ":" + LocalPort;
        }
    }
}

namespace evdaro.Communication.Udp
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class UdpReceiveSettings
    {
        [LocalizedDisplayName("LocalPort")]
        public int ListeningPort { get; set; } = 10002;

        public override string ToString()
        {
            return ":" + ListeningPort;
        }
    }

    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class UdpSendSettings
    {
        [LocalizedDisplayName("RemoteHost")]
        public string RemoteHost { get; set; } = "localhost";

        [LocalizedDisplayName("RemotePort")]
        public int RemotePort { get; set; } = 10002;

        public override string ToString()
        {
            return RemoteHost + ":" + RemotePort;
        }
    }

    /// <summary>
    /// A TCP server on LocalPort that advertises that port once a second by UDP to
    /// BroadcastUdpHost:BroadcastUdpPort.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BroadcastServerSettings
    {
        public string BroadcastUdpHost { get; set; } = "255.255.255.255";

        public int BroadcastUdpPort { get; set; } = 10003;

        [LocalizedDisplayName("LocalPort")]
        public int LocalPort { get; set; } = 10004;

        public override string ToString()
        {
            return ":" + LocalPort + " -> " + BroadcastUdpHost + ":" + BroadcastUdpPort;
        }
    }

    /// <summary>
    /// Listens on BroadcastUdpPort and connects to the first server whose advertisement arrives.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BroadcastClientSettings
    {
        public int BroadcastUdpPort { get; set; } = 10003;

        public override string ToString()
        {
            return ":" + BroadcastUdpPort;
        }
    }
}

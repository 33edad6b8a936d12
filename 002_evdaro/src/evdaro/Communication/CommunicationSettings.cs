using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using evdaro.Communication.Serial;
using evdaro.Communication.Tcp;
using evdaro.Communication.Udp;
using evdaro.Communication.Wpf;

namespace evdaro.Communication
{
    /// <summary>
    /// Settings of one port. The layer chooses which of the sub-settings apply; all of them are
    /// created here, so a subclass constructor can change them at once. Stored by XmlSerializer
    /// inside the programs' settings.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CommunicationSettings : INotifyPropertyChanged
    {
        public enum enumLayer
        {
            Serial,
            TcpClient,
            TcpServer,
            UdpSender,
            UdpReceiver,
            BroadcastServer,
            BroadcastClient
        }

        #region Members
        private enumLayer layer = enumLayer.Serial;
        private bool enabled = true;
        private string description = "";
        #endregion

        #region Properties
        [LocalizedDisplayName("Layer")]
        public enumLayer Layer
        {
            get { return layer; }
            set { this.Set(ref layer, value); }
        }

        /// <summary>
        /// A disabled port does not connect.
        /// </summary>
        [LocalizedDisplayName("Enabled")]
        public bool Enabled
        {
            get { return enabled; }
            set { this.Set(ref enabled, value); }
        }

        [LocalizedDisplayName("Description")]
        public string Description
        {
            get { return description; }
            set { this.Set(ref description, value); }
        }

        [LocalizedDisplayName("SerialSettings")]
        public SerialSettings SerialSettings { get; set; } = new SerialSettings();

        [LocalizedDisplayName("TcpClientSettings")]
        public TcpClientSettings TcpClientSettings { get; set; } = new TcpClientSettings();

        [LocalizedDisplayName("TcpServerSettings")]
        public TcpServerSettings TcpServerSettings { get; set; } = new TcpServerSettings();

        [LocalizedDisplayName("UdpReceiveSettings")]
        public UdpReceiveSettings UdpReceiveSettings { get; set; } = new UdpReceiveSettings();

        [LocalizedDisplayName("UdpSendSettings")]
        public UdpSendSettings UdpSendSettings { get; set; } = new UdpSendSettings();

        [LocalizedDisplayName("BroadcastServerSettings")]
        public BroadcastServerSettings BroadcastServerSettings { get; set; } = new BroadcastServerSettings();

        [LocalizedDisplayName("BroadcastClientSettings")]
        public BroadcastClientSettings BroadcastClientSettings { get; set; } = new BroadcastClientSettings();

        /// <summary>
        /// Byte values that open a line; empty means a line starts right after the previous one.
        /// </summary>
        [LocalizedDisplayName("LineBeginDelimiter")]
        public int[] LineBeginDelimiter { get; set; } = new int[0];

        /// <summary>
        /// Byte values that close a line (CR by default).
        /// </summary>
        [LocalizedDisplayName("LineEndDelimiter")]
        public int[] LineEndDelimiter { get; set; } = new int[] { 13 };

        /// <summary>
        /// Name of the text encoding; ISO-8859-1 maps every byte to one character and back.
        /// </summary>
        [LocalizedDisplayName("Encoding")]
        public string Encoding { get; set; } = "ISO-8859-1";

        [LocalizedDisplayName("SerializationMode")]
        public StreamSerializationModes SerializationMode { get; set; } = StreamSerializationModes.None;
        #endregion

        #region Create
        /// <summary>
        /// A serial port; useStreamSerialization switches it to objects instead of lines.
        /// </summary>
        public static CommunicationSettings CreateSerial(string port, int baudrate, bool useStreamSerialization)
        {
            CommunicationSettings settings = new CommunicationSettings { Layer = enumLayer.Serial };
            settings.SerialSettings.Port = port;
            settings.SerialSettings.Baudrate = baudrate;
            settings.SerializationMode = useStreamSerialization ? StreamSerializationModes.Binary : StreamSerializationModes.None;
            return settings;
        }

        /// <summary>
        /// A TCP client. Its callers exchange objects with a server, so it carries objects.
        /// </summary>
        public static CommunicationSettings CreateTcpClient(string host, int port, bool autoReconnect)
        {
            CommunicationSettings settings = new CommunicationSettings { Layer = enumLayer.TcpClient, SerializationMode = StreamSerializationModes.Binary };
            settings.TcpClientSettings.RemoteHost = host;
            settings.TcpClientSettings.RemotePort = port;
            settings.TcpClientSettings.AutoReconnect = autoReconnect;
            return settings;
        }

        /// <summary>
        /// A TCP server; useStreamSerialization switches it to objects instead of lines.
        /// </summary>
        public static CommunicationSettings CreateTcpServer(int port, bool useStreamSerialization)
        {
            CommunicationSettings settings = new CommunicationSettings { Layer = enumLayer.TcpServer };
            settings.TcpServerSettings.LocalPort = port;
            settings.SerializationMode = useStreamSerialization ? StreamSerializationModes.Binary : StreamSerializationModes.None;
            return settings;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The layer and its address, for example "Serial COM1,9600,None,8,None,One" or
        /// "TcpClient localhost:6610".
        /// </summary>
        public override string ToString()
        {
            switch (Layer)
            {
                case enumLayer.Serial:
                    return Layer + " " + SerialSettings;
                case enumLayer.TcpClient:
                    return Layer + " " + TcpClientSettings;
                case enumLayer.TcpServer:
                    return Layer + " " + TcpServerSettings;
                case enumLayer.UdpSender:
                    return Layer + " " + UdpSendSettings;
                case enumLayer.UdpReceiver:
                    return Layer + " " + UdpReceiveSettings;
                case enumLayer.BroadcastServer:
                    return Layer + " " + BroadcastServerSettings;
                default:
                    return Layer + " " + BroadcastClientSettings;
            }
        }
        #endregion

        #region PropertyChanged
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so editors can ask the bindings to refresh (an empty name means all).
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            this.OnPropertyChanged(propertyName);
        }
        #endregion
    }
}

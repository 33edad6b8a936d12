using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using evdaro.Assorted;
using evdaro.Communication.Tcp;

namespace evdaro.Communication
{
    /// <summary>
    /// One port whose layer the settings choose: serial, TCP client or server, UDP sender or
    /// receiver, broadcast server or client. Received bytes become lines (split on the settings'
    /// delimiters) or, in Binary serialization mode, objects. The transports call the protected
    /// virtual hooks on their own threads; the hooks raise the events through the
    /// synchronization object given to the constructor.
    /// </summary>
    public class Communication
    {
        #region Members
        protected CommunicationSettings settings;
        protected ISynchronizeInvoke synchronizationObject;

        /// <summary>
        /// Milliseconds between two attempts of a client that lost or could not reach its server.
        /// </summary>
        private const int RetryDelay = 3000;

        private readonly object stateLock = new object();
        private enumConnectionState connectionState = enumConnectionState.Disconnected;
        /// <summary>
        /// Set by Connect and cleared by Disconnect; a worker thread stops once it no longer
        /// holds the current one.
        /// </summary>
        private object session;
        private Serial.SerialPort serialPort;
        private readonly ReceiveBuffer portBuffer = new ReceiveBuffer();
        private TcpListener listener;
        private UdpClient udpClient;
        private TcpServerClient connection;
        private readonly List<TcpServerClient> clients = new List<TcpServerClient>();
        #endregion

        #region Constructors
        public Communication(CommunicationSettings settings) : this(null, settings)
        {
        }

        /// <param name="synchronizationObject">Where events are raised into; null raises them on the transport threads</param>
        public Communication(ISynchronizeInvoke synchronizationObject, CommunicationSettings settings)
        {
            this.synchronizationObject = synchronizationObject;
            this.settings = settings;
        }
        #endregion

        #region Properties
        public CommunicationSettings Settings
        {
            get { return this.settings; }
        }

        public enumConnectionState ConnectionState
        {
            get { return this.connectionState; }
        }

        /// <summary>
        /// Clients connected to a TCP or broadcast server.
        /// </summary>
        public int ConnectedClientsCount
        {
            get { lock (this.clients) return this.clients.Count; }
        }

        private Encoding TextEncoding
        {
            get { return Encoding.GetEncoding(this.settings.Encoding); }
        }

        private bool IsServer
        {
            get { return this.settings.Layer == CommunicationSettings.enumLayer.TcpServer || this.settings.Layer == CommunicationSettings.enumLayer.BroadcastServer; }
        }
        #endregion

        #region Events
        public event EventHandler<PortConnectionStateChangedEventArgs> PortConnectionStateChanged;
        public event EventHandler<ClientConnectionStateChangedEventArgs> ClientConnectionStateChanged;
        public event EventHandler<LineReceivedEventArgs> LineReceived;
        public event EventHandler<LineSentEventArgs> LineSent;
        public event EventHandler<BytesReceivedEventArgs> BytesReceived;
        public event EventHandler<ObjectReceivedEventArgs> ObjectReceived;
        public event EventHandler<BroadcastAdvertisementReceivedEventArgs> BroadcastAdvertisementReceived;
        public event EventHandler<DebugOccuredEventArgs> DebugOccured;
        public event EventHandler<Serial.SerialPinChangedEventArgs> SerialPinChanged;
        #endregion

        #region Protected Methods
        protected virtual void OnPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            Events.OnEvent(this.PortConnectionStateChanged, sender, e, this.synchronizationObject);
        }

        protected virtual void OnClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            Events.OnEvent(this.ClientConnectionStateChanged, sender, e, this.synchronizationObject);
        }

        protected virtual void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            Events.OnEvent(this.LineReceived, sender, e, this.synchronizationObject);
        }

        protected virtual void OnBytesReceived(object sender, BytesReceivedEventArgs e)
        {
            Events.OnEvent(this.BytesReceived, sender, e, this.synchronizationObject);
        }

        protected virtual void OnObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            Events.OnEvent(this.ObjectReceived, sender, e, this.synchronizationObject);
        }

        /// <summary>
        /// A received frame could not be turned back into an object; it is skipped.
        /// </summary>
        protected virtual void OnDeserializationException(object sender, DeserializationExceptionEventArgs e)
        {
            this.Debug("Received object could not be deserialized", e.Exception);
        }

        protected virtual void OnDebug(object sender, DebugOccuredEventArgs e)
        {
            Events.OnEvent(this.DebugOccured, sender, e, this.synchronizationObject);
        }
        #endregion

        #region Control
        /// <summary>
        /// Opens the port unless it is disabled or already open or opening. Clients keep trying in
        /// the background; the state events tell when the port is up.
        /// </summary>
        public void Connect()
        {
            object current = new object();
            lock (this.stateLock)
            {
                if (!this.settings.Enabled || this.session != null) return;
                this.session = current;
            }

            try
            {
                switch (this.settings.Layer)
                {
                    case CommunicationSettings.enumLayer.Serial:
                        if (this.serialPort == null)
                        {
                            // Raises on its own threads; this class does the marshalling.
                            this.serialPort = new Serial.SerialPort(this, null, this.settings);
                            this.serialPort.ConnectionStateChanged += this.SerialPort_ConnectionStateChanged;
                            this.serialPort.BytesReceived += (sender, e) => this.Received(null, this.portBuffer, e.Bytes);
                            this.serialPort.DebugOccured += (sender, e) => this.OnDebug(this, e);
                            this.serialPort.PinChanged += (sender, e) => Events.OnEvent(this.SerialPinChanged, this, e, this.synchronizationObject);
                        }
                        this.serialPort.Connect();
                        break;
                    case CommunicationSettings.enumLayer.TcpClient:
                    case CommunicationSettings.enumLayer.BroadcastClient:
                        this.StartThread(() => this.ClientLoop(current));
                        break;
                    case CommunicationSettings.enumLayer.TcpServer:
                        this.StartServer(this.settings.TcpServerSettings.LocalPort, current);
                        break;
                    case CommunicationSettings.enumLayer.BroadcastServer:
                        this.StartServer(this.settings.BroadcastServerSettings.LocalPort, current);
                        this.StartThread(() => this.AdvertiseLoop(current));
                        break;
                    case CommunicationSettings.enumLayer.UdpSender:
                        UdpClient sender = new UdpClient { EnableBroadcast = true };
                        sender.Connect(this.settings.UdpSendSettings.RemoteHost, this.settings.UdpSendSettings.RemotePort);
                        this.udpClient = sender;
                        this.SetState(enumConnectionState.Connected, current);
                        break;
                    case CommunicationSettings.enumLayer.UdpReceiver:
                        UdpClient receiver = new UdpClient(this.settings.UdpReceiveSettings.ListeningPort);
                        this.udpClient = receiver;
                        this.StartThread(() => this.UdpReceiveLoop(receiver));
                        this.SetState(enumConnectionState.Connected, current);
                        break;
                }
            }
            catch (Exception e)
            {
                this.Debug("Connecting " + this.settings + " failed", e);
                this.Disconnect();
            }
        }

        /// <summary>
        /// Closes the port, its server clients and any background attempt.
        /// </summary>
        public void Disconnect()
        {
            TcpListener oldListener;
            UdpClient oldUdpClient;
            TcpServerClient oldConnection;
            lock (this.stateLock)
            {
                this.session = null;
                oldListener = this.listener;
                oldUdpClient = this.udpClient;
                oldConnection = this.connection;
                this.listener = null;
                this.udpClient = null;
                this.connection = null;
            }

            if (this.serialPort != null) this.serialPort.Disconnect(true);
            if (oldListener != null) oldListener.Stop();
            if (oldUdpClient != null) oldUdpClient.Close();
            if (oldConnection != null) oldConnection.Close();
            foreach (TcpServerClient client in this.Clients) client.Close();
            this.SetState(enumConnectionState.Disconnected, null);
        }

        public void Reconnect()
        {
            this.Disconnect();
            this.Connect();
        }

        /// <summary>
        /// A serial port that gave up (no AutoReconnect) may be connected again.
        /// </summary>
        private void SerialPort_ConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            if (e.ConnectionState == enumConnectionState.Disconnected)
            {
                lock (this.stateLock) this.session = null;
            }
            this.SetState(e.ConnectionState, null);
        }
        #endregion

        /// <summary>
        /// Handles a line as if the port had received it (replays recorded device output).
        /// </summary>
        public void OnDebugLineReceived(string line)
        {
            this.OnLineReceived(this, new LineReceivedEventArgs { Line = line });
        }

        #region Sending
        /// <summary>
        /// Sends the line between the begin and end delimiters.
        /// </summary>
        public void SendEncapsulated(string line)
        {
            this.SendBytes(this.Encapsulate(line));
            Events.OnEvent(this.LineSent, this, new LineSentEventArgs { Line = line }, this.synchronizationObject);
        }

        /// <summary>
        /// Sends the text without delimiters.
        /// </summary>
        public void SendPlain(string text)
        {
            this.SendBytes(this.TextEncoding.GetBytes(text));
            Events.OnEvent(this.LineSent, this, new LineSentEventArgs { Line = text }, this.synchronizationObject);
        }

        /// <summary>
        /// Sends an object: a frame in Binary mode, its text as a line otherwise.
        /// </summary>
        public virtual void Send(object obj)
        {
            this.SendBytes(this.Encode(obj));
        }

        /// <summary>
        /// Sends the bytes as they are; a server sends them to the given client or to all clients.
        /// </summary>
        public void SendBytes(byte[] bytes, TcpServerClient client = null)
        {
            switch (this.settings.Layer)
            {
                case CommunicationSettings.enumLayer.Serial:
                    Serial.SerialPort serial = this.serialPort;
                    if (serial != null) serial.Send(bytes);
                    break;
                case CommunicationSettings.enumLayer.TcpServer:
                case CommunicationSettings.enumLayer.BroadcastServer:
                    foreach (TcpServerClient receiver in client != null ? new[] { client } : this.Clients)
                        receiver.SendBytes(bytes);
                    break;
                case CommunicationSettings.enumLayer.UdpSender:
                    UdpClient udp = this.udpClient;
                    try
                    {
                        if (udp != null) udp.Send(bytes, bytes.Length);
                    }
                    catch (Exception e)
                    {
                        this.Debug("Sending failed", e);
                    }
                    break;
                case CommunicationSettings.enumLayer.TcpClient:
                case CommunicationSettings.enumLayer.BroadcastClient:
                    TcpServerClient open = this.connection;
                    if (open != null) open.SendBytes(bytes);
                    break;
            }
        }

        /// <summary>
        /// A Binary-mode frame is a 4-byte little-endian length and the object in the framework's
        /// BinaryFormatter format.
        /// </summary>
        internal byte[] Encode(object obj)
        {
            if (this.settings.SerializationMode == StreamSerializationModes.None)
                return this.Encapsulate(obj.ToString());

            MemoryStream stream = new MemoryStream();
            stream.Write(new byte[4], 0, 4);
            new BinaryFormatter().Serialize(stream, obj);
            byte[] frame = stream.ToArray();
            int length = frame.Length - 4;
            for (int i = 0; i < 4; i++) frame[i] = (byte)(length >> (8 * i));
            return frame;
        }

        private byte[] Encapsulate(string line)
        {
            List<byte> bytes = new List<byte>();
            foreach (int b in this.settings.LineBeginDelimiter) bytes.Add((byte)b);
            bytes.AddRange(this.TextEncoding.GetBytes(line));
            foreach (int b in this.settings.LineEndDelimiter) bytes.Add((byte)b);
            return bytes.ToArray();
        }
        #endregion

        #region Receiving
        /// <summary>
        /// Handles a chunk of one connection: BytesReceived, then its complete lines or objects.
        /// </summary>
        internal void Received(TcpServerClient connection, ReceiveBuffer buffer, byte[] chunk)
        {
            TcpServerClient client = this.IsServer ? connection : null;
            try
            {
                this.OnBytesReceived(this, new BytesReceivedEventArgs { Bytes = chunk, TcpServerClient = client });
                if (this.settings.SerializationMode == StreamSerializationModes.Binary)
                {
                    foreach (byte[] payload in buffer.SplitFrames(chunk))
                    {
                        object obj;
                        try
                        {
                            obj = new BinaryFormatter().Deserialize(new MemoryStream(payload));
                        }
                        catch (Exception e)
                        {
                            this.OnDeserializationException(this, new DeserializationExceptionEventArgs { Exception = e, Client = client });
                            continue;
                        }
                        this.OnObjectReceived(this, new ObjectReceivedEventArgs { Object = obj, Client = client });
                    }
                }
                else
                {
                    foreach (byte[] line in buffer.SplitLines(chunk, this.settings.LineBeginDelimiter, this.settings.LineEndDelimiter))
                        this.OnLineReceived(this, new LineReceivedEventArgs { Line = this.TextEncoding.GetString(line), Bytes = line });
                }
            }
            catch (Exception e)
            {
                this.Debug("Handling received data failed", e);
            }
        }

        private void UdpReceiveLoop(UdpClient receiver)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                while (true)
                    this.Received(null, this.portBuffer, receiver.Receive(ref from));
            }
            catch (Exception)
            {
                // Closed by Disconnect.
            }
        }
        #endregion

        #region Server
        private TcpServerClient[] Clients
        {
            get { lock (this.clients) return this.clients.ToArray(); }
        }

        private void StartServer(int port, object current)
        {
            TcpListener tcpListener = new TcpListener(IPAddress.Any, port);
            tcpListener.Start();
            lock (this.stateLock)
            {
                if (this.session != current)
                {
                    tcpListener.Stop();
                    return;
                }
                this.listener = tcpListener;
            }
            this.StartThread(() => this.AcceptLoop(tcpListener));
            this.SetState(enumConnectionState.Connected, current);
        }

        private void AcceptLoop(TcpListener tcpListener)
        {
            while (true)
            {
                TcpServerClient client;
                try
                {
                    client = new TcpServerClient(this, tcpListener.AcceptTcpClient());
                }
                catch (Exception)
                {
                    return; // Stopped by Disconnect.
                }

                // Counted before the event, so handlers already see the new count.
                lock (this.clients) this.clients.Add(client);
                this.OnClientConnectionStateChanged(this, new ClientConnectionStateChangedEventArgs { Client = client, ClientState = enumConnectionState.Connected });
                this.StartThread(() =>
                {
                    client.Receive();
                    bool removed;
                    lock (this.clients) removed = this.clients.Remove(client);
                    if (removed)
                        this.OnClientConnectionStateChanged(this, new ClientConnectionStateChangedEventArgs { Client = client, ClientState = enumConnectionState.Disconnected });
                });
            }
        }

        /// <summary>
        /// Sends the server's TCP port as decimal ASCII text once a second.
        /// </summary>
        private void AdvertiseLoop(object current)
        {
            using (UdpClient udp = new UdpClient { EnableBroadcast = true })
            {
                byte[] advertisement = Encoding.ASCII.GetBytes(this.settings.BroadcastServerSettings.LocalPort.ToString());
                while (this.IsCurrent(current))
                {
                    try
                    {
                        udp.Send(advertisement, advertisement.Length, this.settings.BroadcastServerSettings.BroadcastUdpHost, this.settings.BroadcastServerSettings.BroadcastUdpPort);
                    }
                    catch (Exception e)
                    {
                        this.Debug("Advertising failed", e);
                    }
                    Thread.Sleep(1000);
                }
            }
        }
        #endregion

        #region Client
        /// <summary>
        /// Connects (a broadcast client to the first advertised server), receives until the
        /// connection ends, and tries again after a pause while AutoReconnect allows it.
        /// </summary>
        private void ClientLoop(object current)
        {
            bool broadcast = this.settings.Layer == CommunicationSettings.enumLayer.BroadcastClient;
            while (this.IsCurrent(current))
            {
                this.SetState(enumConnectionState.Connecting, current);
                try
                {
                    TcpClient tcpClient = broadcast ? this.WaitForAdvertisement(current)
                        : new TcpClient(this.settings.TcpClientSettings.RemoteHost, this.settings.TcpClientSettings.RemotePort);
                    if (tcpClient != null) this.RunConnection(new TcpServerClient(this, tcpClient), current);
                }
                catch (Exception e)
                {
                    this.Debug("Connecting " + this.settings + " failed", e);
                }

                if (!broadcast && !this.settings.TcpClientSettings.AutoReconnect)
                {
                    lock (this.stateLock)
                    {
                        if (this.session == current) this.session = null;
                    }
                    this.SetState(enumConnectionState.Disconnected, null);
                    return;
                }
                this.SetState(enumConnectionState.Connecting, current);
                Thread.Sleep(RetryDelay);
            }
        }

        private void RunConnection(TcpServerClient open, object current)
        {
            lock (this.stateLock)
            {
                if (this.session != current)
                {
                    open.Close();
                    return;
                }
                this.connection = open;
            }
            this.SetState(enumConnectionState.Connected, current);
            open.Receive();
            lock (this.stateLock)
            {
                if (this.connection == open) this.connection = null;
            }
        }

        private TcpClient WaitForAdvertisement(object current)
        {
            UdpClient udp = new UdpClient(this.settings.BroadcastClientSettings.BroadcastUdpPort);
            lock (this.stateLock)
            {
                if (this.session != current)
                {
                    udp.Close();
                    return null;
                }
                this.udpClient = udp;
            }
            try
            {
                while (true)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int port;
                    if (int.TryParse(Encoding.ASCII.GetString(udp.Receive(ref from)), out port))
                    {
                        Events.OnEvent(this.BroadcastAdvertisementReceived, this, new BroadcastAdvertisementReceivedEventArgs { RemoteHost = from.Address.ToString(), RemotePort = port }, this.synchronizationObject);
                        return new TcpClient(from.Address.ToString(), port);
                    }
                }
            }
            finally
            {
                udp.Close();
                lock (this.stateLock)
                {
                    if (this.udpClient == udp) this.udpClient = null;
                }
            }
        }
        #endregion

        #region Helpers
        private bool IsCurrent(object current)
        {
            lock (this.stateLock) return this.session == current;
        }

        /// <summary>
        /// Raises PortConnectionStateChanged when the state changes; with a session given, only
        /// while that session is still the current one.
        /// </summary>
        private void SetState(enumConnectionState state, object current)
        {
            lock (this.stateLock)
            {
                if (current != null && this.session != current) return;
                if (this.connectionState == state) return;
                this.connectionState = state;
            }
            this.OnPortConnectionStateChanged(this, new PortConnectionStateChangedEventArgs { ConnectionState = state });
        }

        internal void Debug(string message, Exception exception)
        {
            this.OnDebug(this, new DebugOccuredEventArgs { Message = message + ": " + exception.Message, Exception = exception });
        }

        private void StartThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Name = this.settings.Layer + "-Thread";
            thread.Start();
        }

        public override string ToString()
        {
            return this.settings.ToString();
        }
        #endregion
    }
}

using System;
using evdaro.Communication.Tcp;

namespace evdaro.Communication
{
    public class PortConnectionStateChangedEventArgs : EventArgs
    {
        public enumConnectionState ConnectionState { get; set; }
    }

    /// <summary>
    /// A client of a TCP server came or went; ConnectionState is the same as ClientState.
    /// </summary>
    public class ClientConnectionStateChangedEventArgs : EventArgs
    {
        public TcpServerClient Client { get; set; }
        public enumConnectionState ClientState { get; set; }
        public enumConnectionState ConnectionState
        {
            get { return this.ClientState; }
            set { this.ClientState = value; }
        }
    }

    /// <summary>
    /// One line: its decoded text and its raw bytes, both without the delimiters.
    /// </summary>
    public class LineReceivedEventArgs : EventArgs
    {
        public string Line { get; set; }
        public byte[] Bytes { get; set; }
    }

    /// <summary>
    /// A received chunk; TcpServerClient is the sending client on a server, otherwise null.
    /// </summary>
    public class BytesReceivedEventArgs : EventArgs
    {
        public byte[] Bytes { get; set; }
        public TcpServerClient TcpServerClient { get; set; }
    }

    /// <summary>
    /// A received object; Client (also named TcpServerClient) is the sending client on a server.
    /// </summary>
    public class ObjectReceivedEventArgs : EventArgs
    {
        public object Object { get; set; }
        public TcpServerClient Client { get; set; }
        public TcpServerClient TcpServerClient
        {
            get { return this.Client; }
            set { this.Client = value; }
        }
    }

    /// <summary>
    /// A broadcast client heard a server advertise its TCP port.
    /// </summary>
    public class BroadcastAdvertisementReceivedEventArgs : EventArgs
    {
        public string RemoteHost { get; set; }
        public int RemotePort { get; set; }
    }

    public class DeserializationExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public TcpServerClient Client { get; set; }
    }

    public class DebugOccuredEventArgs : EventArgs
    {
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }

    public class LineSentEventArgs : EventArgs
    {
        public string Line { get; set; }
    }
}

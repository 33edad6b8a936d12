using System;
using System.Net;
using System.Net.Sockets;

namespace evdaro.Communication.Tcp
{
    /// <summary>
    /// One TCP connection of a port: a client of a TCP server, or the connection of a TCP client.
    /// </summary>
    public class TcpServerClient
    {
        #region Members
        private readonly Communication communication;
        private readonly TcpClient tcpClient;
        private readonly NetworkStream stream;
        internal readonly ReceiveBuffer Buffer = new ReceiveBuffer();
        #endregion

        #region Constructor
        internal TcpServerClient(Communication communication, TcpClient tcpClient)
        {
            this.communication = communication;
            this.tcpClient = tcpClient;
            this.stream = tcpClient.GetStream();
            this.RemoteEndpoint = tcpClient.Client.RemoteEndPoint;
        }
        #endregion

        #region Properties
        public EndPoint RemoteEndpoint { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Sends an object to this connection only, the way the port sends objects.
        /// </summary>
        public void Send(object obj)
        {
            this.SendBytes(this.communication.Encode(obj));
        }

        /// <summary>
        /// Writes at once; a failed write closes the connection.
        /// </summary>
        internal void SendBytes(byte[] bytes)
        {
            try
            {
                lock (this.stream)
                {
                    this.stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                this.communication.Debug("Sending to " + this.RemoteEndpoint + " failed", e);
                this.Close();
            }
        }

        /// <summary>
        /// Reads until the peer or Close ends the connection, handing every chunk to the port.
        /// </summary>
        internal void Receive()
        {
            byte[] buffer = new byte[8192];
            try
            {
                int count;
                while ((count = this.stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] chunk = new byte[count];
                    Array.Copy(buffer, chunk, count);
                    this.communication.Received(this, this.Buffer, chunk);
                }
            }
            catch (Exception)
            {
                // Closed underneath by Close or by the network.
            }
            this.Close();
        }

        internal void Close()
        {
            this.tcpClient.Close();
        }

        public override string ToString()
        {
            return this.RemoteEndpoint?.ToString() ?? "";
        }
        #endregion
    }
}

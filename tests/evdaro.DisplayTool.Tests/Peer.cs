using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using evdaro.Communication;
using evdaroCommunication.Tests;
using Xunit;

namespace evdaro.DisplayTool.Tests
{
    /// <summary>
    /// A board or timer on 127.0.0.1: a TCP listener that the tested port connects to as a
    /// client; it keeps all text it received.
    /// </summary>
    internal sealed class Peer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly StringBuilder received = new StringBuilder();
        private TcpClient client;

        public Peer()
        {
            listener.Start();
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Settings of a port that connects to this peer and exchanges text lines ended by CR.
        /// </summary>
        public T Settings<T>() where T : CommunicationSettings, new()
        {
            T settings = new T { Layer = CommunicationSettings.enumLayer.TcpClient };
            settings.TcpClientSettings.RemoteHost = "127.0.0.1";
            settings.TcpClientSettings.RemotePort = Port;
            return settings;
        }

        public string Received
        {
            get { lock (received) return received.ToString(); }
        }

        public void WaitConnected()
        {
            Wait.Until(() => client != null);
        }

        public void Send(string text)
        {
            WaitConnected();
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// All text received once it holds the given text.
        /// </summary>
        public string WaitFor(string text)
        {
            Wait.Until(() => Received.Contains(text));
            return Received;
        }

        private void Receive()
        {
            try
            {
                client = listener.AcceptTcpClient();
                byte[] buffer = new byte[1024];
                int count;
                while ((count = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    lock (received) received.Append(Encoding.ASCII.GetString(buffer, 0, count));
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            listener.Stop();
            if (client != null) client.Close();
        }
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace norviRen
{
    /// <summary>
    /// A plain SNTP server on UDP: every client request is answered with this computer's clock.
    /// </summary>
    public class NtpServer
    {
        private readonly int port;
        private UdpClient udp;

        public NtpServer(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// The port is bound and requests are answered.
        /// </summary>
        public bool Listening { get; private set; }

        /// <summary>
        /// Binds the port; where it is taken (or not allowed), Listening stays false.
        /// </summary>
        public void Start()
        {
            try
            {
                this.udp = new UdpClient(this.port);
            }
            catch (SocketException)
            {
                return;
            }
            this.Listening = true;
            UdpClient listening = this.udp;
            new Thread(() => this.Serve(listening)) { IsBackground = true, Name = "SNTP server" }.Start();
        }

        public void Stop()
        {
            this.Listening = false;
            this.udp?.Close();
        }

        private void Serve(UdpClient listening)
        {
            while (true)
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try
                {
                    request = listening.Receive(ref client);
                }
                catch (SocketException)
                {
                    if (!this.Listening) return; // stopped
                    continue; // e.g. an earlier reply was refused by its client
                }
                catch (ObjectDisposedException)
                {
                    return; // stopped
                }
                DateTime received = DateTime.UtcNow;
                if (request.Length < Sntp.PacketLength || Sntp.Mode(request) != Sntp.ModeClient) continue;

                byte[] reply = new byte[Sntp.PacketLength];
                // No leap second warning, the client's version, server mode; stratum 1 (own clock).
                reply[0] = (byte)((request[0] & 0x38) | Sntp.ModeServer);
                reply[1] = 1;
                reply[2] = request[2];
                reply[3] = unchecked((byte)-20);
                reply[12] = (byte)'L'; reply[13] = (byte)'O'; reply[14] = (byte)'C'; reply[15] = (byte)'L';
                Sntp.WriteTimestamp(reply, Sntp.ReferenceTimestamp, received);
                Array.Copy(request, Sntp.TransmitTimestamp, reply, Sntp.OriginateTimestamp, 8);
                Sntp.WriteTimestamp(reply, Sntp.ReceiveTimestamp, received);
                Sntp.WriteTimestamp(reply, Sntp.TransmitTimestamp, DateTime.UtcNow);
                try
                {
                    listening.Send(reply, reply.Length, client);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

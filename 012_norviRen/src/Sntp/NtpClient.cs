using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace norviRen
{
    /// <summary>
    /// A plain SNTP client: asks its server for the time every interval and keeps how far this
    /// computer's clock is off. Changed is raised after every attempt, on the client's thread.
    /// </summary>
    public class NtpClient
    {
        private const int Timeout = 3000;
        private readonly string server;
        private readonly int port;
        private readonly int intervalSeconds;
        private volatile bool running;

        public NtpClient(string server, int port, int intervalSeconds)
        {
            this.server = server;
            this.port = port;
            this.intervalSeconds = intervalSeconds;
        }

        /// <summary>
        /// When the last attempt failed; null after a success.
        /// </summary>
        public DateTime? lastUnsucesful;

        /// <summary>
        /// When the server's time was last received (UTC).
        /// </summary>
        public DateTime? LastSuccessful { get; private set; }

        /// <summary>
        /// The server's clock less this computer's, from the last answer.
        /// </summary>
        public TimeSpan Offset { get; private set; }

        public event EventHandler Changed;

        /// <summary>
        /// Asks every interval on a background thread; without a server nothing is asked.
        /// </summary>
        public void Start()
        {
            if (string.IsNullOrEmpty(this.server)) return;
            this.running = true;
            new Thread(() =>
            {
                while (this.running)
                {
                    this.Query();
                    Thread.Sleep(Math.Max(1, this.intervalSeconds) * 1000);
                }
            }) { IsBackground = true, Name = "SNTP client" }.Start();
        }

        public void Stop()
        {
            this.running = false;
        }

        /// <summary>
        /// One request and answer; true when the server answered.
        /// </summary>
        public bool Query()
        {
            try
            {
                using (UdpClient udp = new UdpClient())
                {
                    udp.Client.ReceiveTimeout = Timeout;
                    udp.Connect(this.server, this.port);
                    byte[] request = new byte[Sntp.PacketLength];
                    request[0] = 0x1b; // version 3, client mode
                    DateTime sent = DateTime.UtcNow;
                    Sntp.WriteTimestamp(request, Sntp.TransmitTimestamp, sent);
                    udp.Send(request, request.Length);

                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply = udp.Receive(ref from);
                    DateTime arrived = DateTime.UtcNow;
                    // An answer must be a server's to this very request.
                    if (reply.Length < Sntp.PacketLength || Sntp.Mode(reply) != Sntp.ModeServer
                        || Sntp.ReadTimestamp(reply, Sntp.OriginateTimestamp) != Sntp.ReadTimestamp(request, Sntp.TransmitTimestamp))
                        throw new InvalidOperationException("Not an answer to the request");

                    DateTime serverReceived = Sntp.ReadTimestamp(reply, Sntp.ReceiveTimestamp);
                    DateTime serverSent = Sntp.ReadTimestamp(reply, Sntp.TransmitTimestamp);
                    this.Offset = TimeSpan.FromTicks(((serverReceived - sent) + (serverSent - arrived)).Ticks / 2);
                    this.LastSuccessful = arrived;
                    this.lastUnsucesful = null;
                }
            }
            catch (Exception)
            {
                this.lastUnsucesful = DateTime.Now;
            }
            this.Changed?.Invoke(this, EventArgs.Empty);
            return this.lastUnsucesful == null;
        }
    }
}

// Stand-in for the remote-client agent that runs on the client PCs of NetworkOverview (not in this
// repository). It serves NetworkOverview's client packets on a TCP port, as objects in Binary mode:
// a screenshot request gets this machine's screen (evdaro's Screenshot) as PNG. The commands are
// not carried out on this machine: clicks, program starts and stops, shutdowns, reboots and scripts
// are kept in Received.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using evdaro.Clients.Packets;
using evdaro.Communication;

namespace RemoteClientAgent
{
    public class Agent : IDisposable
    {
        private readonly Communication port;

        /// <summary>
        /// The commands received, in order.
        /// </summary>
        public BlockingCollection<object> Received { get; } = new BlockingCollection<object>();

        public Agent(int localPort)
        {
            this.port = new Communication(CommunicationSettings.CreateTcpServer(localPort, true));
            this.port.ObjectReceived += Port_ObjectReceived;
            this.port.Connect();
        }

        private void Port_ObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            RequestScreenshot request = e.Object as RequestScreenshot;
            if (request == null)
            {
                this.Received.Add(e.Object);
                return;
            }

            using (Bitmap screen = evdaro.Assorted.Screenshot.GetScreenshot(new Size(request.Width, request.Height)))
            using (MemoryStream png = new MemoryStream())
            {
                screen.Save(png, ImageFormat.Png);
                e.Client.Send(new ResponseScreenshot { Image = png.ToArray() });
            }
        }

        public void Dispose()
        {
            this.port.Disconnect();
        }
    }
}

using System;
using System.Drawing;

namespace Screens.Exchange.Packets
{
    /// <summary>
    /// Packet, welches an den <see cref="Core.DiscoveryClient"/> übergeben wird um die Vorschau zu übermitteln
    /// </summary>
    [Serializable]
    public class PreviewPacket
    {
        /// <summary>
        /// System.Drawing.Bitmap is serializable, so the screenshot travels inside the packet.
        /// </summary>
        public Bitmap Screenshot;

        /// <summary>
        /// The size of the output the screenshot shows.
        /// </summary>
        public int FrameWidth;
        public int FrameHeight;
    }
}

using System;

namespace Screens.Exchange.Packets
{
    /// <summary>
    /// Packet, welches an <see cref="BaseWindow"/> übergeben wird um die Helligkeit zu ändern
    /// </summary>
    [Serializable]
    public class ChangeBrightnessPacket
    {
        /// <summary>
        /// No range is enforced here; any int is carried as is.
        /// </summary>
        public int Brightness { get; set; }
    }
}

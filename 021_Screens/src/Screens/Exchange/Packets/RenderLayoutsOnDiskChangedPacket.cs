using System;

namespace Screens.Exchange.Packets
{
    /// <summary>
    /// Packet, welches an den <see cref="Core.DiscoveryClient"/> übergeben wird um auszulösen dass die Datei neu neu
    /// übertragen wird weil sie veraltet ist.
    /// </summary>
    [Serializable]
    public class RenderLayoutsOnDiskChangedPacket
    {
    }
}

/*
 * LoadLayoutPacket subtype that adds no members, so only its type differs.
 */
namespace Screens.Exchange.Packets
{

    [System.Serializable]
    public class LoadAndShowLayoutPacket : LoadLayoutPacket
    {
    }
}

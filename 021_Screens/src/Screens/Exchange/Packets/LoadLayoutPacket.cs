/*
 * LayoutPacket subtype with no members of its own; its type alone distinguishes it.
 */
namespace Screens.Exchange.Packets
{
	[System.Serializable]
	public class LoadLayoutPacket : LayoutPacket
	{
    }
}

/*
 * LayoutPacket subtype whose ShouldBeOnlyLayout flag defaults to true.
 */
namespace Screens.Exchange.Packets 
{
	[System.Serializable]
	public class ShowLayoutPacket : LayoutPacket
    {
        public bool ShouldBeOnlyLayout { get; set; } = true;
	}
}

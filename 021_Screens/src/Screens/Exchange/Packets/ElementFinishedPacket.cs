using System;

namespace Screens.Exchange.Packets
{
	/// <summary>
	/// Sent by the server to its clients when an element of a layout has finished a pass (a list
	/// page cycle, a video, a slideshow); Count is the number of passes so far.
	/// </summary>
	[Serializable]
	public class ElementFinishedPacket
	{
		public string LayoutName { get; set; }
		public string ElementName { get; set; }
		public int Count { get; set; }
	}
}

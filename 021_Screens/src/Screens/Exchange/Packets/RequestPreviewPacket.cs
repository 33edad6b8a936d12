using System;

namespace Screens.Exchange.Packets
{
	/// <summary>
	/// Asks the server for a screenshot of its output; it answers the sender with a PreviewPacket.
	/// </summary>
	[Serializable]
	public class RequestPreviewPacket
	{
	}
}

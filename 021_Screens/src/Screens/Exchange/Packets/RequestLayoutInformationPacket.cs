using System;

namespace Screens.Exchange.Packets
{
	/// <summary>
	/// The operator client's name for the request of the layouts on disk; the server answers it
	/// like a RequestRenderLayoutsOnDiskPacket.
	/// </summary>
	[Serializable]
	public class RequestLayoutInformationPacket : RequestRenderLayoutsOnDiskPacket
	{
	}
}

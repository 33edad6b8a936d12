using System;
using System.Collections.Generic;

namespace Screens.Exchange.Packets
{
	/// <summary>
	/// Packets sent as one object; the server handles them in list order.
	/// </summary>
	[Serializable]
	public class BatchPacket
	{
		public List<object> Packets { get; set; } = new List<object>();
	}

	/// <summary>
	/// Opens a batch sent packet by packet: the server keeps what follows until EndBatchPacket.
	/// </summary>
	[Serializable]
	public class BeginBatchPacket
	{
	}

	/// <summary>
	/// Closes a batch: the server handles the packets kept since BeginBatchPacket, in order.
	/// </summary>
	[Serializable]
	public class EndBatchPacket
	{
	}
}

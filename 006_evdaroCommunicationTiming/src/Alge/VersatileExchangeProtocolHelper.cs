using System.Xml.Linq;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// extensions for sending with Communication instead of string
	/// </summary>
	public static class VersatileExchangeProtocolHelper
	{
		/// <summary>
		/// send XML fragment
		/// </summary>
		/// <param name="port">port to send to</param>
		/// <param name="element">XML element</param>
		public static void Send(this Communication port, XElement element)
		{
			// Both overloads end up in the same send routine below.
			Send(element, port);
		}

		/// <summary>
		/// send xml fragment
		/// </summary>
		/// <param name="element">fragment element</param>
		/// <param name="port">port to send to</param>
		public static void Send(this XElement element, Communication port)
		{
			if (port != null)
			{
				// Silently drops the element when the port is null or not connected.
				if (port.ConnectionState == enumConnectionState.Connected)
				{
					// Sent as a single line, without indentation.
					string xml = element.ToString(SaveOptions.DisableFormatting);
					port.SendEncapsulated(xml);
				}
			}
		}
	}
}

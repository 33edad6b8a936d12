/*
 * Serializable request to call a named method, with argument values, on one element of a named
 * layout; MethodNames lists four method names.
 */
using System;

namespace Screens.Exchange.Packets
{
	[Serializable]
	public class CallMethodPacket
	{
        public string LayoutName { get; set; }
		public string ElementName { get; set; }
		public string MethodName { get; set; }
		public object[] Values { get; set; }

		public static string[] MethodNames = new string[]
		{
			"Start",
			"StartWithTime",
			"Stop",
            "Set",
		};
	}
}

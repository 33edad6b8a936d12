/*
 * Serializable packet carrying a layout name and a dictionary of named values.
 */
using System;
using System.Collections.Generic;

namespace Screens.Exchange.Packets
{
	[Serializable]
    public class SetDataContextPropertyPacket
	{
        public string LayoutName { get; set; }
		public Dictionary<string, object> Dictionary { get; set; }

	}
}

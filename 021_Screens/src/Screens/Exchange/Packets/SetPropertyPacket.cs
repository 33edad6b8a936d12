/*
 * Serializable request to set one property of a named element in a named layout to a value;
 * PropertyNames lists nine property names.
 */
using System;

namespace Screens.Exchange.Packets
{
	[Serializable]
	public class SetPropertyPacket
	{
        public string LayoutName { get; set; }
		public string ElementName { get; set; }
		public string PropertyName { get; set; }
		public object Value { get; set; }

		public static string[] PropertyNames = new string[]
		{
			"Text",
			"Visibility",
			"Foreground",
			"Background",
			"Fill",
			"TargetTime",
			"ChangeInterval",
			"Path",
            "Source",
		};
	}
}

/*
 * Common position, size and visibility for certificate elements; the XmlInclude attributes let
 * XmlSerializer write and read TextElement and ImageElement objects held as BaseElement.
 */
using System;
using System.Xml.Serialization;

namespace TimeNet.Packets.Certificate
{
	[System.Serializable]
	[XmlInclude(typeof(TextElement))]
	[XmlInclude(typeof(ImageElement))]
	public class BaseElement
	{
		public Boolean Visible { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }

		public BaseElement()
		{
			Visible = true;
		}
	}
}

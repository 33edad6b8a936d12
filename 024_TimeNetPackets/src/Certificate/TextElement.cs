/*
 * Certificate text element holding a Template choice and literal Text, styled by font, size, bold,
 * color and alignment.
 */
using System;

namespace TimeNet.Packets.Certificate
{
	[System.Serializable]
	public class TextElement : BaseElement
	{
		public Templates Template { get; set;	}
		public string Text { get; set; }
		public int Color { get; set; }
		public string Font { get; set; }
		public int FontSize { get; set; }
		public Boolean Bold { get; set; }
		public Alignments Alignment { get; set; }

		public TextElement()
		{
			Visible = true;
			// unchecked is needed because 0xFF000000 exceeds int.MaxValue, so it is stored as a
			// negative int.
			Color = unchecked((int)0xFF000000);
			Font = "Arial";
			FontSize = 20;
			Alignment = Alignments.Center;
		}
	}
}

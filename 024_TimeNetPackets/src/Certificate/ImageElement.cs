/*
 * Certificate element that carries an image as a file name and raw bytes.
 */
using System;
using System.ComponentModel;

namespace TimeNet.Packets.Certificate
{
	[System.Serializable]
	public class ImageElement : BaseElement
	{
		public string Filename { get; set; }
		[Browsable(false)]
		public byte[] ImageData { get; set; }
	}
}

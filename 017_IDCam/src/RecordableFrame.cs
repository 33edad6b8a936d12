using System.IO;
using System.Xml.Serialization;
using evdaro.Competition;
using evdaro.Settings;

using Bitmap = System.Drawing.Bitmap;

namespace IDCam
{
	[System.Serializable]
	public class RecordableFrame : XMLSettings
	{
		/// <summary>
		/// Only the serialized Bytes persist; the decoded image is rebuilt on demand after loading.
		/// </summary>
		[XmlIgnore]
		private System.Drawing.Bitmap bitmap;
		public int SequenceNr { get; set; }
		public string DestinationFilename { get; set; }
		public Time OriginalTimestamp { get; set; }
		public Time Timestamp { get; set; }
		public byte[] Bytes { get; set; }

		[XmlIgnore]
		public Bitmap Bitmap
		{
			get
			{
				if (bitmap == null)
				{
					// Decoded lazily on first access from the stored bytes; Bytes must hold image
					// data here or the Bitmap constructor throws.
					// The stream stays open for the lifetime of the image, as GDI+ requires.
					MemoryStream stream = new MemoryStream(Bytes);
					bitmap = new Bitmap(stream);
				}
				return bitmap;
			}
			set
			{
				bitmap = value;
			}
		}

		/// <summary>
		/// True once the image is decoded or assigned, so callers can tell whether reading Bitmap
		/// will decode.
		/// </summary>
		public bool HasBitmapCreated
		{
			get { return bitmap != null; }
		}

		public int CameraIndex { get; set; }

		public override string ToString()
		{
			return "Cam " + CameraIndex + ", " + Timestamp;
		}
	}
}

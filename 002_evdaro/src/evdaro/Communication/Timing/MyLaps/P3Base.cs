/*
 * Decodes a passing record's type-length-value fields into a tag, a reader id and a time. It reads
 * from an index the caller shares, so the caller can see how far decoding got.
 */
using System;
using System.Text;
using evdaro.Competition;

namespace evdaro.Communication.Timing.MyLaps
{
	internal class P3Base
	{
		private enum Codes : int
		{
			TagId = 0x01,
			RunId = 0x02,
			LapCount = 0x03,
			RtcTime = 0x04,
			SignalLevel = 0x05,
			BirthDate = 0x06,

			Temperature = 0x08,
			StatusCode = 0x0A,
			TransponderGUID = 0x0C,
			SoftwareVersion = 0x0E,
			UtcTimeOfPassing = 15,
			UtcTime = 0x10,
		};

		public string Tag
		{
			get
			{
				return tag;
			}
			set 
			{ 
				tag = value; 
			}	
		}
		public string ucReaderId
		{
			get
			{
				return ucReader;
			}

			set
			{
				ucReader = value;
			}
		}
		public Competition.Time Time
		{
			get
			{
				return time;
			}

			set
			{
				time = value;
			}
		}

		private string tag;
		private string ucReader;
		private Time time;

		private readonly DateTime rtcBaseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Walks fields until the data ends or a length does not fit. Each field is a one-byte
		/// type, then a size of 1 or 4 bytes chosen by P3Protocol.smallSizes, then that many bytes.
		/// Later fields overwrite earlier ones, so a 0x0A field after a 0x03 field replaces the hex
		/// tag with ASCII text.
		/// </summary>
		public P3Base(byte[] data, ref int index)
		{
			tag = "";
			ucReader = "";
			time = Time.Zero;
			while (index < data.Length)
			{
				Codes datatype = (Codes)data[index];
				index++;
				int sizeFieldLength = (P3Protocol.smallSizes ? 1 : 4);
				if (index > data.Length - sizeFieldLength)
					break;
				int datalength = (P3Protocol.smallSizes ? (int)data[index] : BitConverter.ToInt32(data, index));
				index += sizeFieldLength;
				if (datalength < 0 || datalength > data.Length - index)
					break;

				switch (datatype)
				{
					case Codes.RunId:
						// BitConverter.ToString gives dash-separated hex; for example, bytes 0x12
						// 0xAB become "12-AB".
						ucReader = BitConverter.ToString(data, index, datalength);
						break;
					case Codes.LapCount:
						tag = BitConverter.ToString(data, index, datalength);
						break;
					case Codes.RtcTime:
						{
							var microseconds = BitConverter.ToUInt64(data, index);
							// The value counts microseconds since 1970 UTC, and multiplying by 10
							// gives ticks: 1,500,000 becomes 15,000,000 ticks, which is 1.5
							// seconds after the epoch.
							DateTime utcTime = rtcBaseTime.AddTicks((long)(microseconds * 10)).ToUniversalTime();
							this.time = Time.FromDateTime(utcTime);
						}
						break;
					case Codes.StatusCode:
						{
							tag = System.Text.Encoding.ASCII.GetString(data, index, datalength);
							break;
						}
				}
				index += datalength;
			}
			// A record with no reader field reports "-" as its channel.
			if (string.IsNullOrEmpty(ucReader))
				ucReader = "-";
		}
	}
}

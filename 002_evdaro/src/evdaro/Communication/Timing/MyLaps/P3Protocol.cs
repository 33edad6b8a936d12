/*
 * Frames decoder bytes between STX 142 and ETX 143 and reads each record header. Passing records
 * go to P3Base and are raised as Passing events; other records are only stepped over by
 * P3Complete. The receive buffer and the size flag are static, so every connection shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.Communication.Timing.MyLaps
{
	public static class P3Protocol
	{
		private const byte eSTX = 142;
		private const byte eETX = 143;

		private static List<byte> receivedByteArray = new List<byte>();
		internal static bool smallSizes = true;

		public static bool ParseBytes(TimingEvents timing, byte[] bytes)
		{
			// Bytes are kept between calls, so a record split over two reads is handled once its
			// ETX arrives.
			receivedByteArray.AddRange(bytes);

			var recordBeginIndex = receivedByteArray.IndexOf(eSTX);
			var recordEndIndex = recordBeginIndex >= 0 ? receivedByteArray.IndexOf(eETX, recordBeginIndex) : -1;

			while (recordBeginIndex >= 0 && recordEndIndex >= 0)
			{
				var recordBytes = receivedByteArray.Skip(recordBeginIndex + 1).Take(recordEndIndex - recordBeginIndex - 1).ToArray();

				Action(recordBytes, 0, timing);

				// Removes the record together with both markers, then searches again from the
				// start of the buffer.
				receivedByteArray.RemoveRange(recordBeginIndex, recordEndIndex - recordBeginIndex + 1);
				recordBeginIndex = receivedByteArray.IndexOf(eSTX);
				recordEndIndex = recordBeginIndex >= 0 ? receivedByteArray.IndexOf(eETX, recordBeginIndex) : -1;
			}
			return false;
		}

		private static void Action(byte[] bytes, int beginIndex, TimingEvents timing)
		{
			int i = beginIndex;
			// The header needs 9 bytes: the object type, two skipped 16-bit values, the size flag
			// and the record type.
			if (i < 0 || bytes.Length - i < 9)
				return;
			byte recordObjectType = bytes[i];
			i++;

			BitConverter.ToInt16(bytes, i);
			i += 2;
			BitConverter.ToInt16(bytes, i);
			i += 2;
			// A flag of 0 means field sizes are one byte. P3Base and P3Complete both read this
			// shared value.
			smallSizes = BitConverter.ToInt16(bytes, i) == 0;
			i += 2;
			short recordType = BitConverter.ToInt16(bytes, i);
			i += 2;

			if (recordType == 1)
			{
				P3Base passing = new P3Base(bytes, ref i);
				var timingEvent = new PassingEventArgs(passing.Tag);
				timingEvent.Channel = passing.ucReaderId;
				timingEvent.Time = passing.Time;
				timing.Passing(timingEvent);
				return;
			}

			new P3Complete(bytes, ref i);
		}

		public static TimingSettings DefaultTimingSettings
		{
			get
			{
				TimingSettings ts = new TimingSettings();
				ts.Device = Devices.P3_Decoder;
				ts.Layer = CommunicationSettings.enumLayer.TcpClient;

				ts.TcpClientSettings.RemotePort = 5303;
				ts.LineBeginDelimiter = new int[] { eSTX};
				ts.LineEndDelimiter = new int[] { eETX}; 

				return ts;
			}
		}



		private enum Codes : int
		{
			TagId = 0x01,
			RunId = 0x02,
		}
	}
}

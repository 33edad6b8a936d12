/*
 * Steps over the type-length-value fields of a non-passing record, advancing the caller's index
 * without keeping any value. It stops at the last byte or at a length that does not fit.
 */
using System;

namespace evdaro.Communication.Timing.MyLaps
{
	internal class P3Complete
	{
		public P3Complete(byte[] data, ref int index)
		{
			while (index < data.Length - 1)
			{
				byte datatype = data[index];
				index++;
				int sizeFieldLength = (P3Protocol.smallSizes ? 1 : 4);
				if (index > data.Length - sizeFieldLength)
					break;
				int datalength = (P3Protocol.smallSizes ? (int)data[index] : BitConverter.ToInt32(data, index));
				index += sizeFieldLength;
				if (datalength < 0 || datalength > data.Length - index)
					break;
				index += datalength;
			}
		}
	}
}

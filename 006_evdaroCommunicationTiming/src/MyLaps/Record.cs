/*
 * Reads P3 binary records as type-length-value fields and advances the caller's byteIndex past
 * what was consumed. P3Protocol.singleByteLength sets the width of each length prefix for both
 * readers: one byte, or a four-byte Int32 read by BitConverter. DummyRecord skips the fields, and
 * PassingRecord keeps only the transponder code, loop and time. A truncated or oversized length
 * sets byteIndex to bytes.Length, so the caller sees the whole buffer as used.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using evdaro.Competition;

namespace evdaro.Communication.Timing.MyLaps
{
    // this is very hard-wired...bytes[4] is set to 30, follows 3 bytes of fill
    // readbyte = bytes[byteIndex..byteIndex+4] = 15.
    // That means anytime we have 15 as a read byte in our 4 byte regime we have a record field
    // Record length is 4 bytes
    // there is no indication of how many record fields are in in a p3 record
    //
    internal class StatusRecord
    {
        public StatusRecord()
        {

        }
    }
    internal class DummyRecord
    {
        public DummyRecord(byte[] bytes, ref int byteIndex)
        {
            for (; byteIndex < bytes.Length-1; )
            {
                byte rfType = bytes[byteIndex]; byteIndex++;
                int lengthSize = P3Protocol.singleByteLength ? 1 : 4;
                // With four-byte lengths, a 10-byte buffer and byteIndex 7, the test 7 > 6 holds,
                // so the reader stops because the prefix cannot fit.
                if (byteIndex > bytes.Length - lengthSize) { byteIndex = bytes.Length; break; }
                int size = (P3Protocol.singleByteLength) ? bytes[byteIndex] : BitConverter.ToInt32(bytes, byteIndex);
                byteIndex += lengthSize;
                // A four-byte length can read as negative, and any length past the end of the
                // buffer would overrun it, so both cases end the reading.
                if (size < 0 || size > bytes.Length - byteIndex) { byteIndex = bytes.Length; break; }
                byteIndex += size;
            }
        }
    }
    internal class PassingRecord
    {
        public PassingRecord(byte[] bytes, ref int byteIndex)
        {
            // These defaults are what a record without those fields reports.
            TransponderCode = "";
            Loop = "";
            TimeOfDay = Time.Zero;
            for (; byteIndex < bytes.Length; )
            {
                TypesOfRecordField rfType = (TypesOfRecordField)bytes[byteIndex]; byteIndex++;
                int lengthSize = P3Protocol.singleByteLength ? 1 : 4;
                if (byteIndex > bytes.Length - lengthSize) { byteIndex = bytes.Length; break; }
                int size = (P3Protocol.singleByteLength) ? bytes[byteIndex] : BitConverter.ToInt32(bytes, byteIndex);
                byteIndex += lengthSize;
                if (size < 0 || size > bytes.Length - byteIndex) { byteIndex = bytes.Length; break; }
                switch (rfType)
                {
                    case TypesOfRecordField.TransponderCodeNew:
                        TransponderCode = Encoding.ASCII.GetString(bytes, byteIndex, size);
                        break;
                    case TypesOfRecordField.Loop:
                        // Loop is kept as dash-separated hex, so a single byte 0x01 becomes "01".
                        Loop = BitConverter.ToString(bytes, byteIndex, size);
                        break;
                    case TypesOfRecordField.TransponderCode:
                        // The old code field always takes four bytes as hex, whatever its size.
                        if (bytes.Length - byteIndex >= 4)
                        {
                            TransponderCode = BitConverter.ToString(bytes, byteIndex, 4);
                        }
                        break;
                    case TypesOfRecordField.RtcTime:
                        if (bytes.Length - byteIndex >= 8)
                        {
                            ulong ticks = BitConverter.ToUInt64(bytes, byteIndex);
                            // The value times 10 ticks (100 ns each) counts microseconds from 1970
                            // UTC, so 1,000,000 lands one second after the epoch.
                            DateTime dt = startOfEpoch.AddTicks((long)ticks * 10).ToUniversalTime();
                            TimeOfDay = Time.FromDateTime(dt);
                        }
                        break;
                    default:
                        break;
                }
                // Every field, including types the switch ignores such as Strength or Hits, is
                // skipped by its declared size.
                byteIndex += size;
            }
            // A record with no Loop field reports loop "F".
            if (String.IsNullOrEmpty(Loop)) { Loop = "F"; }
        }

        private enum TypesOfRecordField
        {
            PassingNumber = 1,
            Loop = 2,
            TransponderCode = 3,
            RtcTime = 4,
            Strength = 5,
            Hits = 6,
            Flags = 8,
            TransponderCodeNew = 10,
            GPS = 12,
            UserFlags = 14,
            DriverId = 15,
            UtcTime = 16
        }

        public string TransponderCode { get; set; }
        public string Loop { get; set; }
        public Time TimeOfDay { get; set; }

        private readonly DateTime startOfEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}

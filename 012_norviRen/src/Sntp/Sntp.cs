using System;

namespace norviRen
{
    /// <summary>
    /// The SNTP packet (RFC 4330): 48 bytes; byte 0 holds leap indicator, version and mode, and
    /// the reference, originate, receive and transmit timestamps stand at 16, 24, 32 and 40. A
    /// timestamp is seconds since 1900-01-01 UTC and their binary fraction, 32 bits each, big
    /// endian.
    /// </summary>
    internal static class Sntp
    {
        public const int PacketLength = 48;
        public const int ModeClient = 3;
        public const int ModeServer = 4;
        public const int ReferenceTimestamp = 16;
        public const int OriginateTimestamp = 24;
        public const int ReceiveTimestamp = 32;
        public const int TransmitTimestamp = 40;

        private static readonly DateTime Era = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int Mode(byte[] packet)
        {
            return packet[0] & 7;
        }

        public static void WriteTimestamp(byte[] packet, int offset, DateTime utc)
        {
            long ticks = (utc - Era).Ticks;
            ulong value = ((ulong)(ticks / TimeSpan.TicksPerSecond) << 32) | (ulong)((ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond);
            for (int i = 0; i < 8; i++)
                packet[offset + i] = (byte)(value >> (56 - 8 * i));
        }

        public static DateTime ReadTimestamp(byte[] packet, int offset)
        {
            ulong value = 0;
            for (int i = 0; i < 8; i++)
                value = value << 8 | packet[offset + i];
            return Era.AddTicks((long)(value >> 32) * TimeSpan.TicksPerSecond + (long)(((value & 0xffffffff) * TimeSpan.TicksPerSecond) >> 32));
        }
    }
}

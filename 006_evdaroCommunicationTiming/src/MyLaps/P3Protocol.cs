/*
 * Reassembles framed binary packets from a byte stream and turns primary passing records into
 * passing events. ParseBytes appends incoming bytes to a static buffer, cuts out each complete
 * frame between STX and ETX and hands the frame's contents to read_packet. read_packet reads a
 * nine-byte header whose status word sets the static singleByteLength flag. P3Record and
 * FieldSkipper use that flag to size every tag length field, so the header must be read before the
 * body. Primary messages are decoded field by field into transponder, loop and UTC timestamp;
 * other messages are walked and discarded.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Collections.Concurrent;
using evdaro.Competition;
using evdaro.Communication;
using evdaro.Communication.Timing;

namespace evdaro.Communication.Timing.MyLaps
{
    public static class P3Protocol
    {
        /// <summary>
        /// Holds partial frames between calls; because it is static, all callers share it.
        /// </summary>
        static List<byte> buf = new List<byte>();
        const byte STX = 0x8E;
        const byte ETX = 0x8F;
        internal static bool singleByteLength = true;

        public static bool ParseBytes(TimingEvents timing, byte[] bytes)
        {
            buf.AddRange(bytes);
            int stx = buf.IndexOf(STX);
            // ETX is searched for only after the STX, so a stray ETX before it cannot end a frame.
            int etx = stx >= 0 ? buf.IndexOf(ETX, stx) : -1;

            // Handles every complete frame in the buffer; an STX without a following ETX stays
            // buffered for the next call.
            while (stx >= 0 && etx >= 0)
            {
                // Takes the bytes strictly between the markers: [0x8E, a, b, c, 0x8F] gives the
                // packet [a, b, c].
                byte[] packet = buf.Skip(stx + 1).Take(etx - stx - 1).ToArray();
                read_packet(packet, 0, timing);
                buf.RemoveRange(stx, etx - stx + 1);
                stx = buf.IndexOf(STX);
                etx = stx >= 0 ? buf.IndexOf(ETX, stx) : -1;
            }
            // Always returns false; the raised events are the only output.
            return false;
        }
        static void read_packet(byte[] bytes, int offset, TimingEvents timing)
        {
            int pos = offset;
            // The header is 9 bytes: one message byte, then four 16-bit words (two IDs, the endian
            // status and the message ID). Shorter packets are ignored.
            if (pos < 0 || bytes.Length - pos < 9)
                return;

            byte mess = bytes[pos]; pos += 1;
            // BitConverter reads these words in the machine's byte order.
            Int16 lnid = BitConverter.ToInt16(bytes, pos); pos += 2;
            Int16 rcid = BitConverter.ToInt16(bytes, pos); pos += 2;
            // A zero status word selects 1-byte tag sizes; any other value selects 4-byte sizes.
            // The choice holds for this packet and later ones until the next header is read.
            singleByteLength = BitConverter.ToInt16(bytes, pos) == 0; pos += 2;//Our_Endian_Status
            Int16 msgid = BitConverter.ToInt16(bytes, pos); pos += 2; //used for ACK

            if (msgid == (Int16)P3Kind.Primary)
            {
                P3Record td = new P3Record(bytes, ref pos);


                var passe = new PassingEventArgs(td.TransponderID);
                passe.Channel = td.LoopID;
                passe.Time = td.TimestampUTC;
                timing.OnPassing(passe);
            }
            else
            {
                // Only advances pos past the fields; no values are kept.
                FieldSkipper ad = new FieldSkipper(bytes, ref pos);
            }
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings s = new TimingSettings();
                s.Device = Devices.MyLaps_P3Protocol;
                s.Layer = CommunicationSettings.enumLayer.TcpClient;
                // Connects as a TCP client to port 5403, with framing set by the same STX and ETX
                // bytes.
                s.TcpClientSettings.RemotePort = 5403;
                s.LineBeginDelimiter = new int[] { STX };
                s.LineEndDelimiter = new int[] { ETX };
                return s;
            }
        }

        private enum P3Kind
        {
            Primary = 1,
            Secondary = 2,
        }

    }

    class FieldSkipper
    {
        public FieldSkipper(byte[] bytes, ref int pos)
        {
            // Stops while fewer than two bytes remain, since a tag needs at least an ID byte and a
            // size byte.
            while (pos < bytes.Length - 1)
            {
                byte tag_id = bytes[pos];
                pos++;
                if (bytes.Length - pos < (P3Protocol.singleByteLength ? 1 : 4))
                    break;
                int Tag_size = P3Protocol.singleByteLength ? bytes[pos] : BitConverter.ToInt32(bytes, pos); // tag_id byte length in bytes
                pos += P3Protocol.singleByteLength ? 1 : 4;
                // A negative or oversized size ends the walk instead of moving past the packet.
                if (Tag_size < 0 || Tag_size > bytes.Length - pos)
                    break;

                pos += Tag_size;

            }
        }
    }
    class P3Record
    {
        public string TransponderID { get; set; }
        public string LoopID { get; set; }
        public Time TimestampUTC { get; set; }
        /// <summary>
        /// Walks tag, size and value triples in order. A later tag of the same kind overwrites an
        /// earlier value, and Text_Message also overwrites a transponder ID set from Read_EPC32.
        /// </summary>
        public P3Record(byte[] bytes, ref int pos)
        {
            TransponderID = "";
            LoopID = "";
            TimestampUTC = Time.Zero;

            while (pos < bytes.Length)
            {
                var ti = (FieldKind)(bytes[pos]);
                pos++;
                if (bytes.Length - pos < (P3Protocol.singleByteLength ? 1 : 4))
                    break;
                Int32 Tag_size = P3Protocol.singleByteLength ? bytes[pos] : BitConverter.ToInt32(bytes, pos); // ti byte length in bytes
                pos += P3Protocol.singleByteLength ? 1 : 4;
                // A value that would run past the packet ends the loop, keeping the fields already
                // read.
                if (Tag_size < 0 || Tag_size > bytes.Length - pos)
                    break;

                switch (ti)
                {
                    case FieldKind.Request_Timing_LoopId_Pass:
                        break;
                    case FieldKind.Read_Gen2_EPC:
                        if (pos < bytes.Length)
                            LoopID = BitConverter.ToString(bytes, pos, Tag_size);
                        break;
                    case FieldKind.Read_EPC32:
                        if (bytes.Length - pos >= 4)
                            TransponderID = BitConverter.ToString(bytes, pos, 4);
                        break;
                    case FieldKind.Read_Timestamp:
                        if (bytes.Length - pos >= 8)
                        {
                            // Read as an unsigned count of microseconds since the Unix epoch in
                            // UTC. Multiplying by 10 gives 100 ns ticks, so 1,000,000 µs is
                            // 10,000,000 ticks, one second past the epoch. A value that would pass
                            // DateTime.MaxValue is skipped and the timestamp stays zero.
                            ulong us = BitConverter.ToUInt64(bytes, pos);
                            if (us <= (ulong)((DateTime.MaxValue.Ticks - _1970.Ticks) / 10))
                            {
                                var uti = _1970.AddTicks((long)us * 10).ToUniversalTime();
                                TimestampUTC = Time.FromDateTime(uti);
                            }
                        }
                        break;
                    case FieldKind.Read_Rssi:
                        break;
                    case FieldKind.Read_Xsnr:
                        break;
                    case FieldKind.Text_Message:
                        TransponderID = Encoding.ASCII.GetString(bytes, pos, Tag_size);
                        break;
                    default:
                        break;
                }
                // Advances by the declared size whatever the case read, so the next tag starts
                // where it should.
                pos += Tag_size;
            }
            // A record without a loop field reports its loop as "UNKNOWN".
            if (string.IsNullOrEmpty(LoopID))
                LoopID = "UNKNOWN";
        }


        private enum FieldKind
        {
            Request_Timing_LoopId_Pass = 1,
            Read_Gen2_EPC = 2,
            Read_EPC32 = 3,
            Read_Timestamp = 4,
            Read_Rssi = 5,
            Read_Xsnr = 6,
            Report_Record_Type = 8,
            Text_Message = 10,
            Report_Record_Num = 12,
            Report_Error = 14,
            Report_ID = 15,
            Report_Data = 16,
        }
        /// <summary>
        /// Instance field initializers run before the constructor body, so the timestamp case can
        /// use this value.
        /// </summary>
        readonly DateTime _1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /*
         * Tags shall be variable length per the content of the s message. 
         * Therefore, tag length shall be specified in a tag size field
         *  associated with each tag. 
         *  The tag size field shall itself be 1 to 4 bytes long as required 
         *  to define the length of the tag. 
         *  If P3 is in its 'big-endian' mode of operation, 
         *  the first most significant size byte will indicate a tag size. 
         *  The tags need not have an end or terminating character since 
         *  the tag size specifies length; consequently, tags may be associated 
         *  with any variable length fields, including a field 
         *  that contains the string that signifies a new line.
         */

    }
}

/*
 * Decodes fixed-layout datagrams from a gate timing host and raises channel, finish, transit,
 * speed and IRM status events on a TimingEvents object. ParseLine reads the command byte from the
 * raw bytes and hands the same line and bytes to ParseRei or ParseRemoteAppControl. Those parsers
 * read text fields from the string and single-byte codes from the array at the same offsets, so
 * each character must line up with one byte. Both parsers reach the same field layout from offset
 * 12 on. A static counter hands out request numbers.
 */
using System;
using System.Text;
using System.Collections.Concurrent;
using System.IO.Ports;
using evdaro.Competition;
using evdaro.Communication;
using evdaro.Communication.Timing;
using System.Net.Sockets;

namespace evdaro.Communication.Timing.Microgate
{
    public class Rei2Protocol
    {
        /// <summary>
        /// Starts at -1 so the first GetSendRequestNr call returns 0; it is static, so every caller
        /// shares one sequence.
        /// </summary>
        public static int RequestSentNr = -1;

        /* http://www.microgate.it/documentation/MANUAL_microWIN_Server_2009-01-02.pdf pag 96 */
        public static int GetSendRequestNr()
        {
            RequestSentNr++;
            // Cycles through 0..999: the call after the one that returned 999 returns 0.
            if (RequestSentNr > 999) RequestSentNr = 0;
            return RequestSentNr;
        }
        public static bool ParseLine(TimingEvents timing, string @line, byte[] bytes)
        {
            // Every field the two parsers read ends before index 40 (the time field is 30–39), so
            // 50 characters cover all reads; shorter lines are rejected before any byte is
            // touched.
            if (line.Length < 50)
                return false;

            /* DATAGRAM HOST --> CLIENT  pag 97 */
            int offset = 0;
            // The command byte is byte 0, so offset is 1 when either parser is called.
            byte cc = bytes[offset++];
            switch (cc)
            {
                case 0x10:
                    //A10 | Remote App Control
                    return ParseRemoteAppControl(line, bytes, offset, timing);

                case 0x12:
                    // A12 | REI
                    /* DATA BODY : B1..B85 (pag. 101-102-103)
                                  B1 //message type
                                  B2 //filler empty
                                  B3 //filler empty
                                  B4 //filler empty
                                  B5 //options
                                 B6..B11 //date
                                 B12..13 //track
                                 B14..16 //MicrowinCPU
                                 B17..19 //CPU
                                 B20..23 //Progr.TR3/TransitionNumber
                                 B24..26//Color
                                 B27..29//Gate
                                 B30..32//Channel
                                 B33..35//Cartellino
                                 B36..38//MicrowinCpu of cartellino
                                 B39..42//Cartellino track
                                 B43 filler empty
                                 B44..46 filler empty
                                 B47..56 //time
                                 B57..60//filler empty
                                 B61..64//start progr number
                                 B65..68//Gates triggered
                                 B69..72//FPGA error
                                 B73..76//EOD counter
                                 B77..80//Transition
                                 B81..85//Speed in Km/h
        */
                    return ParseRei(line, bytes, offset, timing);
                // Any other command code raises no event.
                default:
                    return false;
            }

        }


        private static bool ParseRei(string line, byte[] bytes, int offset, TimingEvents d)
        {
            // These three increments move offset from 1 to 4, so the options byte is read at index
            // 4.
            offset++;
            offset++;
            offset++;
            byte options = bytes[offset++];
            // Only the fixed read mode (0x46) is decoded; any other options byte falls through to
            // return false with no event.
            if (options == 0x46)
            {
                //E F:Fixed read mode
                byte E = bytes[offset++];
                // The mode byte at index 5 matters only when it is 0x5A, which rejects the
                // datagram; E, R and any other value continue.
                if (E == 0x45) // E
                {
                    //none
                }
                else
                {
                    if (E == 0x52) // R
                    {
                        //random
                    }
                    else if (E == 0x5A) // Z
                    {
                        //zero
                        return false;
                    }
                }
                // Skips index 6 and then bytes 7–11, so the card number is read from characters
                // 12–16.
                offset++;
                offset = offset + 5;
                int Cartellino;
                // A blank or non-numeric card field rejects the datagram.
                if (!int.TryParse(line.Substring(offset, 5).Trim(), out Cartellino))
                    return false;
                // Moves to index 23: past the 5-character card field and two 3-character fields.
                offset = offset + 5;
                offset = offset + 3;
                offset = offset + 3;
                string Channel = "";
                string CPU = line.Substring(offset, 3).Trim();
                offset = offset + 3;
                Channel = CPU;
                // The gate text at 26–28 becomes the channel, replacing the CPU text read just
                // before.
                string GateNumber = line.Substring(offset, 3).Trim();
                offset = offset + 3;
                Channel = GateNumber;
                int GateNr;
                // Numeric gates map to names: 0 gives the start box, 1–240 give "Control" plus the
                // number (gate 7 gives "Control7"), and 255 gives the decoder. Other numbers keep
                // the trimmed digits, and non-numeric text is used as it stands.
                if (int.TryParse(GateNumber, out GateNr))
                {
                    if (GateNr == 0)
                        Channel = ProtocolStrings.StartBox;
                    else if (GateNr >= 1 && GateNr <= 240)
                        Channel = $"Control{GateNr}";
                    else if (GateNr == 255)
                        Channel = ProtocolStrings.Decoder;
                }

                // The event type byte is at index 29; the time text follows at 30–39.
                byte type = bytes[offset++];

                string t = line.Substring(offset, 10);
                // Ten characters HHMMSSffff become HH:MM:SS.ffff, so "1230451234" becomes
                // "12:30:45.1234"; any dashes are then turned into colons before parsing.
                t = t.Substring(0, 2) + ":" + t.Substring(2, 2) + ":" + t.Substring(4, 2) + "." + t.Substring(6, 4);
                t = t.Replace("-", ":");
                Time time = new Time(t, true);
                offset = offset + 10;
                // Offset ends at 48 and is not read again.
                offset = offset + 8;
                // Types 0, 1, 2, 4 and a raise their event and return true. A, Q and P raise an
                // IRM status and then leave the switch, so the method returns false for them.
                // Unlisted types raise nothing.
                switch (type)
                {
                    case 0x30: //0: Post only GATE_OK
                        {
                            d.OnChannel(new ChannelEventArgs(line, Cartellino)
                            {
                                Channel = Channel,
                                Time = time,
                                ChannelType = ChannelTypes.Regular,
                            });
                            return true;
                        }
                    case 0x31: //1: BIB_FINISHED
                        {
                            d.OnBibFinished(Cartellino, time);
                            return true;
                        }
                    case 0x32: //2: BIB_TRASITING
                        {
                            d.BibTransiting(Cartellino, time);
                            return true; 
                        }
                    case 0x34: //4: ALL_OK
                        {
                            // The speed comes from the time field: its TotalSeconds is passed as
                            // the km/h value.
                            d.SpeedReceived(new SpeedEventArgs(Cartellino, Channel)
                            {
                                Speed = time.TotalSeconds,
                                Type = SpeedEventArgs.SpeedType.KilometersPerHour,
                            });
                            return true;
                        }
                    case 0x61: //a: Delete
                        {
                            d.OnChannel(new ChannelEventArgs(line, Cartellino)
                            {
                                Channel = Channel,
                                Time = time,
                                ChannelType = ChannelTypes.Deleted,
                            });
                            return true;
                        }
                    case 0x41: //A: Pre and Post GATE_OK
                        d.OnIrmStatus(new IrmStatusEventArgs(Cartellino, false, false, true));
                        break;
                    case 0x51: //Q: Pre only GATE_OK
                        d.OnIrmStatus(new IrmStatusEventArgs(Cartellino, true, false, false));
                        break;
                    case 0x50: //P: Post only GATE_OK
                        d.OnIrmStatus(new IrmStatusEventArgs(Cartellino, false, true, false));
                        break;
                }
            }

            return false;
        }

        private static bool ParseRemoteAppControl(string line, byte[] bytes, int offset, TimingEvents d)
        {
            // Skips four bytes here, so the options byte is at index 5, one later than in
            // ParseRei.
            offset++;
            offset++;
            offset++;
            offset++;
            byte options = bytes[offset++];
            // Accepts 0x4F as well as 0x46. There is no mode byte here, so no datagram is rejected
            // by mode.
            if (options == 0x4F || options == 0x46)
            {
                // Skips bytes 6–11 and lands on the card field at 12, the offset ParseRei also
                // reaches. From here the layout and the type-to-event mapping match ParseRei,
                // including the false returns after IRM status events.
                offset = offset + 6;
                int Cartellino;
                if (!int.TryParse(line.Substring(offset, 5).Trim(), out Cartellino))
                    return false;
                offset = offset + 5;
                offset = offset + 3;
                offset = offset + 3;
                string Channel = "";
                string CPU = line.Substring(offset, 3).Trim();
                offset = offset + 3;
                Channel = CPU;
                string GateNumber = line.Substring(offset, 3).Trim();
                offset = offset + 3;
                Channel = GateNumber;
                int GateNr;
                if (int.TryParse(GateNumber, out GateNr))
                {
                    if (GateNr == 0)
                        Channel = ProtocolStrings.StartBox;
                    else if (GateNr >= 1 && GateNr <= 240)
                        Channel = $"Control{GateNr}";
                    else if (GateNr == 255)
                        Channel = ProtocolStrings.Decoder;
                }

                byte type = bytes[offset++];

                string t = line.Substring(offset, 10);
                t = t.Substring(0, 2) + ":" + t.Substring(2, 2) + ":" + t.Substring(4, 2) + "." + t.Substring(6, 4);
                t = t.Replace("-", ":");
                Time time = new Time(t, true);
                offset = offset + 10;
                offset = offset + 8;
                switch (type)
                {
                    case 0x30:
                        d.OnChannel(new ChannelEventArgs(line, Cartellino)
                        {
                            Channel = Channel,
                            Time = time,
                            ChannelType = ChannelTypes.Regular,
                        });
                        return true;
                    case 0x31:
                        d.OnBibFinished(Cartellino, time);
                        return true;
                    case 0x32:
                        d.BibTransiting(Cartellino, time);
                        return true;
                    case 0x34:
                        d.SpeedReceived(new SpeedEventArgs(Cartellino, Channel)
                        {
                            Speed = time.TotalSeconds,
                            Type = SpeedEventArgs.SpeedType.KilometersPerHour,
                        });
                        return true;
                    case 0x61:
                        d.OnChannel(new ChannelEventArgs(line, Cartellino)
                        {
                            Channel = Channel,
                            Time = time,
                            ChannelType = ChannelTypes.Deleted,
                        });
                        return true;
                    case 0x41:
                        d.OnIrmStatus(new IrmStatusEventArgs(Cartellino, false, false, true));
                        break;
                    case 0x51:
                        d.OnIrmStatus(new IrmStatusEventArgs(Cartellino, true, false, false));
                        break;
                    case 0x50:
                        d.OnIrmStatus(new IrmStatusEventArgs(Cartellino, false, true, false));
                        break;
                }
            }
            return false;
        }


        /// <summary>
        /// Each get builds a new object that callers can change freely: 9600 baud, 8 data bits, no
        /// parity, one stop bit, no handshake, and lines ended by CR LF.
        /// </summary>
        internal static TimingSettings DefaultSerialSettings
        {
            get
            {
                TimingSettings s = new TimingSettings();
                s.Device = Devices.Microgate_Rei2;
                s.Layer= CommunicationSettings.enumLayer.Serial;
                s.SerialSettings.Baudrate = 9600;
                s.SerialSettings.Databits = 8;
                s.SerialSettings.Handshake = Handshake.None;
                s.SerialSettings.Parity = Parity.None;
                s.SerialSettings.Stopbits = StopBits.One;
                s.LineEndDelimiter = new int[] { 0x0D, 0x0A };
                return s;
            }
        }

    }

}

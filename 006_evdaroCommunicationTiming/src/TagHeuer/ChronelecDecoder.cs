using System;
using System.Net.Sockets;

namespace evdaro.Communication.Timing.TagHeuer
{
    // Chronelec D9K decoder. Not a ChronecD9000, so the protocol is different
    // this is a uploading decoder that uploads passings after one second intervals
    // It will send out an ACK the first time, but never after the second upload
    // via telnet, port 2008, it seems to send out the whole of the internal memory, but 
    // that maybe a bug, because who else is sending telnet instigating messages to it
    // Through UDP direct connections, it doesn't do this
    internal class ChronelecDecoder
    {

        #region attributes

        /// <summary>
        /// Only the ends of a line are trimmed, so these control bytes inside a line stay in it and
        /// count toward the 37-character minimum for a passing.
        /// </summary>
        readonly static char[] escapedCharacters =
            new char[] {
            '\x7',  //acknowledge
            '\x00', // END OF INTEGER... seems to arrive in this stream
            '\x0A', //CR...seems to arrive in this stream
            '\x0D', //LF seems to arrive int his stream
            Convert.ToChar(210),  //STX
            Convert.ToChar(240),  //NOP - also if doesn't understand command
            Convert.ToChar(204),  //beep request
            Convert.ToChar(65533)}; //user input request

        /// <summary>
        /// Shared by every decoder connection, because the class is static. A repeat of the same
        /// passing from any connection is dropped until a different line is parsed.
        /// </summary>
        static string lastPassingLine = "";

        #endregion


        #region methods

        public static bool ParseBytes(Timing timing, byte[] bytes)
        {
            //need to check for 7h (FH, 7d), because that's an acknowledgement byte, otherwise, the thing might keep sending 

            for (int b = 0; b < bytes.Length; b++)
            {
                // Each byte 7 in the buffer sends its own request, so a buffer with three of them
                // sends three requests. The method still returns false, so the bytes are never
                // reported as handled.
                if (bytes[b] == 7)
                {
                    RequestLastPassing(timing);
                }
            }
            return false;
        }


        public static bool ParseLine(Timing timing, string line)
        {
            // Both leading and trailing escape characters are stripped before the prefix test, so
            // a line starting with a stray LF or NUL still matches '<' or '['.
            line = line.Trim(escapedCharacters);
            if (line.StartsWith("["))
            {
                return ProcessStatus(timing, line);
            }
            if (line.StartsWith("<"))
            {
                return ProcessPassing(timing, line);
            }
            return false;
        }

        static bool ProcessPassing(Timing timing, string line)
        {
            // Lines shorter than 37 characters are ignored and get no acknowledge, so the decoder
            // receives no reply for them.
            if (line.Length >= 37)
            {
                // A duplicate line returns before the try block, so it is not acknowledged again.
                if (lastPassingLine == line)
                {
                    return false;
                }
                Passing passing = null;
                try
                {
                    passing = Passing.FromLine(line);
                    // The line is stored only after FromLine succeeds. A line that fails to parse
                    // can therefore be tried again and is not treated as a duplicate.
                    lastPassingLine = line;
                    PassingEventArgs pea = new PassingEventArgs(passing.Code)
                        {Channel=passing.InputType.ToString(),
                            Time=passing.Time};
     
                    timing.TimingEvents.OnPassing(pea);
                }
                catch
                (Exception)
                { return false; }
                finally
                {
                    // The acknowledge goes out even when parsing or event handling throws. Without
                    // it the decoder would keep uploading the same passing.
                    SendAcknowledge(timing);
                }
                return true;
            }
            return false;
        }

        static bool ProcessStatus(Timing timing, string line)
        {
            return false;
        }

        #endregion

        #region properties

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings d = new TimingSettings
                {
                    Device = Devices.TagHeuer_ChronelecDecoder,
                    Layer = CommunicationSettings.enumLayer.Serial,
                };
                d.SerialSettings.Baudrate = 19200;
                d.UdpReceiveSettings.ListeningPort = 2008;
                return d;
            }
        }

        #endregion

        #region communication

        public static void SendAcknowledge(Timing timing)
        {
            byte[] bytes = new byte[2] { 27, 17 };
            timing.SendBytes(bytes, null);
        }

        public static void RequestLastPassing(Timing timing)
        {
            byte[] bytes = new byte[2] { 27, 18 };
            timing.SendBytes(bytes, null);
        }

        #endregion
    }
}

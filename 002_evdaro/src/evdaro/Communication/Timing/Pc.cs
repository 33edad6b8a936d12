/*
 * Handles a decoder link for a Timing instance. ParseLine strips framing characters and passes
 * lines starting with DDD to ParseChannel, which builds a Passing from the fixed-width text and
 * raises an interval event. ParseData scans raw bytes for the value 7. Replies go back through
 * SendBytes: sendKey after each handled passing line, and sendSetAccuToNew for each 7 byte.
 */
using System;

namespace evdaro.Communication.Timing
{
    internal class Pc
    {
        private static readonly char[] trimLineEndCharacters = { (char)7, (char)0, (char)10, (char)13, Convert.ToChar(210), Convert.ToChar(240), Convert.ToChar(204), Convert.ToChar(0xFFFD) };
        /// <summary>
        /// Static, so duplicate detection is shared by every Timing instance in the process.
        /// </summary>
        private static string lastDataToProcess = "";

        /// <summary>
        /// Parses the passed Data and sets the passed Timing-Instance's properties accordingly
        /// </summary>
        /// <param name="t">The Timing-Instance to act on</param>
        /// <param name="data">the data received</param>
        /// <returns>true if everything ok</returns>
        public static bool ParseData(Timing t, byte[] data)
        {
            // Each byte equal to 7 sends the sequence once, so a buffer holding two of them sends
            // it twice; other bytes are ignored.
            for (int i = 0; i < data.Length; i++)
            {
                byte b = data[i];
                switch (b)
                {
                    case (byte)7:
                        {
                            sendSetAccuToNew(t);
                        }
                        break;
                    default:break;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses the passed line and sets the passed Timing-Instance's properties accordingly
        /// </summary>
        /// <param name="t">The Timing-Instance to act on</param>
        /// <param name="line">the line received</param>
        /// <returns>true if everything ok</returns>
        public static bool ParseLine(Timing t, string line)
        {
            line = line.Trim(trimLineEndCharacters);

            if (line.StartsWith("#"))
            {
                return ParseIjrsNt(t, line);
            }
            else if (line.StartsWith("DDD"))
            {
                return ParseChannel(t, line);
            }
            return false;
        }

        private static bool ParseChannel(Timing t, string line)
        {
            int l = line.Length;

            // Passing.FromLine reads up to Substring(33, 4), which ends at index 36, so shorter
            // lines are turned away here rather than throwing there.
            if (l >= (37))
            {
                // An exact repeat of the last processed line returns without raising an event or
                // sending the key.
                if (lastDataToProcess == line)
                {
                    return false;
                }
                try
                {
                    TagHeuer.Passing p = null;
                    p = TagHeuer.Passing.FromLine(line);
                    // Set only after FromLine succeeds, so a line that failed to parse is not
                    // later taken for a duplicate.
                    lastDataToProcess = line;

                    PassingEventArgs a = new PassingEventArgs(p.Code);
                    a.Channel = p.InputType.ToString();
                    a.Time = p.Time;
                    t.TimingEvents.OnInterval(a);
                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {
                    // Runs after success and after a parse failure, so the key is sent for every
                    // line that reached the try, but not for short or repeated lines.
                    sendKey(t);
                }
                return true;
            }
            return false;
        }

        private static bool ParseIjrsNt(Timing t, string line)
        {
            return false;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings ts = new TimingSettings();
                ts.Device = Devices.TagHeuer_ChronelecDecoder;
                ts.Layer = CommunicationSettings.enumLayer.Serial;
                ts.SerialSettings.Baudrate = 19200;
                ts.UdpReceiveSettings.ListeningPort = 2008;
                return ts;
            }
        }

        public static void sendKey(Timing t)
        {
            t.SendBytes(new byte[] { (byte)27, (byte)17 }, null);
        }

        public static void sendSetAccuToNew(Timing t)
        {
            t.SendBytes(new byte[] { (byte)27, (byte)18 }, null);
        }
    }
}

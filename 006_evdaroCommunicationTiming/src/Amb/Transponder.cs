/*
 * Parses one fixed-column text line from a decoder into a passing and raises it on the given
 * TimingEvents; the static fields hold the column offsets, so a line passes only if it is long
 * enough, has 'M' at index 3 and has a numeric bib.
 */
using System.IO.Ports;

namespace evdaro.Communication.Timing.Amb
{
    internal class Transponder
    {
        #region attributes

        static int posBib = 5;
        static int lenBib = 4;
        static int posTime = 9;
        static int posChannel = 2;

        #endregion

        #region methods

        public static bool ParseLine(TimingEvents timing, string line)
        {
            // posTime + 8 is 17, so the line needs at least 17 characters; the second test is the
            // one that limits.
            if (line.Length < 14 || line.Length < posTime + 8) { return false; }
            if (line.Substring(3,1) != "M") { return false; }
            int bib; if (!int.TryParse(line.Substring(posBib,lenBib), out bib)) { return false; }
            // Eight digits starting at index 9, such as "12345678", become "12:34:56.78".
            string timestring = line.Substring(posTime, 2) + ":" + line.Substring(posTime + 2, 2) + ":" + line.Substring(posTime + 4, 2) + "." + line.Substring(posTime + 6, 2);
            ChannelEventArgs cea = new ChannelEventArgs(line, bib) {Channel=line.Substring(posChannel,1), 
                                Time = new Competition.Time(timestring,true), ChannelType=ChannelTypes.Regular}; 
            // The bib, channel, time and channel type are copied from the ChannelEventArgs into
            // the PassingEventArgs that is raised.
            timing.OnPassing(new PassingEventArgs(cea.Bib) { ChannelType = cea.ChannelType, Channel = cea.Channel, Time = cea.Time });
            return true;
        }

        #endregion
    }
}

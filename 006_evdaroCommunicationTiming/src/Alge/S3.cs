/*
 * Reads fixed-position fields from one line. SC or V1 at offset 5 raise a channel event with a
 * time-of-day time taken from offset 9. TA or YC at offset 1 raise a bib-finished event for lap 0,
 * using a trimmed time from offset 8. Every path returns false, including those that raised
 * events.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    public class S3
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Substring(5, 2) == "SC")
            {
                timing.OnChannel(new ChannelEventArgs(line, 0) { Channel = "!-i1", Time = new Time(line.Substring(9, 12), true), ChannelType = ChannelTypes.Regular });
            }
            if (line.Substring(5, 2) == "V1")
            {
                timing.OnChannel(new ChannelEventArgs(line, 0) { Channel = "i1", Time = new Time(line.Substring(9, 12), true), ChannelType = ChannelTypes.Regular });
            }

            if (line.Substring(1, 2) == "TA" || line.Substring(1, 2) == "YC")
            {
                timing.OnBibFinished(0, new Time(line.Substring(8, 11).Trim(), false));
            }

            return false;
        }
    }
}

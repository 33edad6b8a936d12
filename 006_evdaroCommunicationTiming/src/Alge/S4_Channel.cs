/*
 * Classifies one trimmed line by character codes at offset 5, or by its first character, and
 * returns true when a branch matched. Each channel branch reads the lap from the first four
 * characters and the time from the 12 characters at offset 9. It then raises two channel events
 * carrying the same time under two different channel names.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    public class S4_Channel
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Trim();

            if (line.Substring(5, 2) == "VC")
            {
                int channelLap = 0;
                // A non-numeric lap field leaves channelLap at 0 instead of rejecting the line.
                int.TryParse(line.Substring(0, 4), out channelLap);

                timing.OnChannel(new ChannelEventArgs(line, channelLap) { Channel = "VC", Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                timing.OnChannel(new ChannelEventArgs(line, channelLap) { Channel = "VSC", Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                return true;
            }

            if (line.Substring(5, 1) == "I")
            {
                int channelLap = 0;
                int.TryParse(line.Substring(0, 4), out channelLap);

                timing.OnChannel(new ChannelEventArgs(line, channelLap) { Channel = line.Substring(5, 3), Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                // The second name comes from the two digits after I, so I01 gives the channels I01
                // and !-i1. int.Parse throws if those two characters are not a number.
                timing.OnChannel(new ChannelEventArgs(line, channelLap) { Channel = "!-i" + int.Parse(line.Substring(6, 2)).ToString(), Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                return true;
            }

            if (line.Substring(5, 2) == "VM")
            {
                int channelLap = 0;
                int.TryParse(line.Substring(0, 4), out channelLap);

                timing.OnChannel(new ChannelEventArgs(line, channelLap) { Channel = "VM", Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                timing.OnChannel(new ChannelEventArgs(line, channelLap) { Channel = "V2", Time = new Time(line.Substring(9, 12), false), ChannelType = ChannelTypes.Regular });
                return true;
            }

            if (line.Substring(0, 1) == "S")
            {
                timing.OnBibFinished(0, new Time(line.Substring(2, 12), false));
                return true;
            }

            return false;
        }
    }
}

/*
 * Decodes one fixed-column stopwatch line into a channel event, returning false for short lines,
 * bad bibs or unknown channel letters. Columns differ from CometMemotimer: the bib is in chars
 * 0-2, the channel letter at char 3 and the time in chars 8-19.
 */
using System;
using evdaro.Communication;
using evdaro.Communication.Timing.AlgeChannel;
using evdaro.Competition;


namespace evdaro.Communication.Timing.Alge
{
    public class CometStopwatch
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 20)
            {
                return false;
            }
            int nr;
            // An N at char 5 means the line has no bib; it is then sent with bib 0.
            if (line.Substring(5, 1) == "N")
            {
                nr = 0;
            }
            else if (!int.TryParse(line.Substring(0, 3).Trim(), out nr))
            {
                return false;
            }

            string channel = null;
            switch (line.Substring(3, 1))
            {
                case "A":
                case "B":
                    channel = AlgeChannels.Ziel;
                    break;
                case "C":
                // G is also treated as an intermediate time here.
                case "G":
                case "D":
                    channel = AlgeChannels.Zwischenzeiten;
                    break;
                default:
                    return false;
            }
            timing.OnChannel(new ChannelEventArgs(line, nr) { Channel = channel, Time = new Time(line.Substring(8, 12).Trim(), false), ChannelType = ChannelTypes.Regular });
            return true;
        }
    }
}

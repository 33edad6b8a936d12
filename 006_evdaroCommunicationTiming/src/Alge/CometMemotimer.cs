/*
 * Decodes one fixed-column line from a timing device into a single channel event, returning false
 * for short lines, bad bibs or unknown channel letters. The channel letter picks finish (A or B)
 * or intermediate time (C or D), and the time is read from chars 9-20.
 */
using System;
using evdaro.Communication;
using evdaro.Communication.Timing.AlgeChannel;
using evdaro.Competition;


namespace evdaro.Communication.Timing.Alge
{
    public class CometMemotimer
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 21)
            {
                return false;
            }
            int nr;
            // An N at char 4 marks a line with no bib, so bib 0 is used and chars 0-3 are not
            // parsed.
            if (line.Substring(4, 1) == "N")
            {
                nr = 0;
            }
            else if (!int.TryParse(line.Substring(0, 4).Trim(), out nr))
            {
                return false;
            }

            string channel;
            switch (line.Substring(7, 1))
            {
                case "A":
                case "B":
                    channel = AlgeChannels.Ziel;
                    break;
                case "C":
                case "D":
                    channel = AlgeChannels.Zwischenzeiten;
                    break;
                default:
                    return false;
            }
            // Needs the 21 characters checked above, since the time field ends at char 20.
            timing.OnChannel(new ChannelEventArgs(line, nr) { Channel = channel, Time = new Time(line.Substring(9, 12).Trim(), false), ChannelType = ChannelTypes.Regular });
            return true;
        }
    }
}

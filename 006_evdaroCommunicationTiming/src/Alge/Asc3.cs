/*
 * Decodes text lines from a timing device into finish and intermediate-time events on the
 * TimingEvents object, returning true when a line was recognised. Lines of the DS form carry both
 * the bib and its times, while CD lines carry a finish time and are followed by separate lines
 * holding only a time difference. Those following lines have no bib of their own, so the bib from
 * the last CD line is held in static state and reused. Lines from one device must therefore arrive
 * in order, and the state is shared by every caller of ParseLine.
 */
using System;
using evdaro.Communication;
using evdaro.Competition;

using evdaro.Communication.Timing.AlgeChannel;

namespace evdaro.Communication.Timing.Alge
{
    public class Asc3
    {
        /// <summary>
        /// Bib taken from the most recent CD line, given to later difference-only lines; it starts
        /// at 0 and is shared across all devices using this class.
        /// </summary>
        private static int lastStartnr;
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 14)
            {
                return false;
            }

            // A leading NUL character is dropped so the fixed column offsets below line up.
            if (line.StartsWith("\x0"))
            {
                line = line.Substring(1);
            }

            if (line.Substring(0, 2) == "DS")
            {
                //Time Channel 1
                int nr = 0;
                // Chars 2-5 hold the bib; a blank or non-numeric field gives bib 0 instead of
                // rejecting the line.
                if (!int.TryParse(line.Substring(2, 4).Trim(), out nr))
                {
                    nr = 0;
                }
                Time time = Timy.ParseTimeOfDay(line.Substring(10, 13).TrimEnd());                
                timing.OnChannel(new ChannelEventArgs(line, nr) { Channel = AlgeChannels.Ziel, Time = time, ChannelType = ChannelTypes.Regular, Flanke = false });

                //Time Channel 2
                if (line.Contains("WD"))
                {
                    // The second time sits at chars 27-33; a TD marker makes it negative,
                    // otherwise it stays positive.
                    Time time2 = Timy.ParseTimeOfDay(line.Substring(27, 7).TrimEnd());
                    if(line.Contains("TD"))
                    {
                        time2 = new Time(time2.Value * -1, evdaro.Competition.Precision.Hundreds);
                    }
                    timing.OnChannel(new ChannelEventArgs(line, nr) { Channel = AlgeChannels.Zwischenzeiten, Time = time2, ChannelType = ChannelTypes.Regular, Flanke = false });
                }
                return true;

            }
            else if (line.Substring(5, 2) == "CD")
            {

                //Time Channel 1
                int nr = 0;
                // On CD lines the bib is in chars 0-3 and the time runs from char 8 to the end.
                if (!int.TryParse(line.Substring(0, 4).Trim(), out nr))
                {
                    nr = 0;
                }
                Time time = Timy.ParseTimeOfDay(line.Substring(8).TrimEnd());
                timing.OnChannel(new ChannelEventArgs(line, nr) { Channel = AlgeChannels.Ziel, Time = time, ChannelType = ChannelTypes.Regular, Flanke = false });

                lastStartnr = nr;
                return true;
            }
            else
            {
                //Time Channel 2
                bool isPlus = line.Contains("TD");
                // Difference lines are negative unless they contain TD; the TD and WD markers are
                // stripped before the time is parsed.
                Time time2 = Timy.ParseTimeOfDay(line.Substring(8).Replace("TD", "").Replace("WD", "").TrimEnd());
                if(!isPlus)
                {
                    time2 = new Time(time2.Value * -1, evdaro.Competition.Precision.Hundreds);
                }
                timing.OnChannel(new ChannelEventArgs(line, lastStartnr) { Channel = AlgeChannels.Zwischenzeiten, Time = time2, ChannelType = ChannelTypes.Regular, Flanke = false });
                return true;
            }

        }
    }
}

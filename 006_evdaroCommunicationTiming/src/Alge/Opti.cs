/*
 * Turns one tab-separated result line into a channel event and two bib-finished events for a bib,
 * a lap and a time. Two field layouts are accepted, told apart by whether the second field looks
 * like a time. The static TimesAreTimeOfDays flag is passed to every Time built here, so it
 * affects every parse in the process.
 */
using System;
using System.Linq;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    public class Opti
    {
        public static bool TimesAreTimeOfDays;
        public static bool ParseLine(TimingEvents timing, string line)
        {
            //1211	1	6.0	48.74	340	26.57	0.30	1/14:03:54.44 3/14:03:54.44 1/14:03:55.18 3/14:03:55.18 1/1
            int bib = 0;
            int lap = 0;
            evdaro.Competition.Time time = new evdaro.Competition.Time();
            string[] splitLine = line.Split(new string[] { "\t" }, StringSplitOptions.None);
            if (splitLine.Length < 3)
                return false;
            if (!int.TryParse(splitLine[0], out bib))
                return false;
            // A slash or dot in field 1 means the order is bib, time, lap. Otherwise field 1 is
            // the lap and the time is field 7, so eight fields are needed. For the sample line,
            // the bib is 1211 and the lap is 1. The time is field 7, the whole space-separated
            // tail starting 1/14:03:54.44.
            if (splitLine[1].Contains("/") || splitLine[1].Contains("."))
            {
                time = new evdaro.Competition.Time(splitLine[1], TimesAreTimeOfDays);
                if (!int.TryParse(splitLine[2], out lap))
                    return false;
            }
            else
            {
                if (!int.TryParse(splitLine[1], out lap))
                    return false;
                if (splitLine.Length < 8)
                    return false;
                time = new evdaro.Competition.Time(splitLine[7], TimesAreTimeOfDays);
            }
            // Raises the channel event first, then both bib-finished overloads, with and without
            // the bib. Returns true only once all three have been raised.
            timing.OnChannel(new ChannelEventArgs(line, lap) { Channel="Chronometer", Time = time, ChannelType = ChannelTypes.Regular });
            timing.OnBibFinished(lap, bib, time);
            timing.OnBibFinished(lap, time);
            return true;
        }
    }
}

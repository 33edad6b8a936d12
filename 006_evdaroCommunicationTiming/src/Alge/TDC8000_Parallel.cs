using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    /// <summary>
    /// The minimum length is 20; the default path reads up to index 22, or to the end of a shorter
    /// line.
    /// </summary>
    public class Tdc8000_Parallel
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\r", "");
            if (line.Length < 20) return false;

            if (line.Length < 5) return false;

            int bib = 0;
            // A non-numeric bib field gives bib 0, and the line is still processed.
            if (!int.TryParse(line.Substring(1, 4), out bib))
            {
                bib = 0;
            }

            if (line.Substring(0, 1) == "S")
            {
                if (line.Length > 5)
                {
                    switch (line.Substring(5, 1))  // Right channel
                    {
                        case "I":
                            timing.OnBibFinished(bib, Courses.Red, StageTypes.Finish);
                            break;
                        case "b":
                            timing.OnBibFinished(bib, Courses.Blue, StageTypes.Finish);
                            break;
                        case "l":
                            timing.OnBibFinished(bib, Courses.Left, StageTypes.Finish);
                            break;
                        default:
                            timing.OnBibFinished(bib, StageTypes.Finish);
                            break;
                    }
                }
                else
                    timing.OnBibFinished(bib, StageTypes.Finish);
                return true;
            }

            if (line.Substring(0, 1) == "s")
            {
                timing.OnBibFinished(bib, StageTypes.Start);
                return true;
            }

            if (line.Substring(0, 1) == ")")
                bib = 0;

            // Memory, manual, deleted, duplicated and blocked records are picked by the first
            // character. Any other character, including I, l and B, stays Regular.
            ChannelTypes channelType = ChannelTypes.Regular;
            switch (line.Substring(0, 1))
            {
                case "I":
                case "l":
                case "B":
                    channelType = ChannelTypes.Regular;
                    break;
                case ")":
                    channelType = ChannelTypes.Memory;
                    break;
                case "i":
                    channelType = ChannelTypes.Manually;
                    break;
                case "0":
                case "o":
                    channelType = ChannelTypes.Deleted;
                    break;
                case "d":
                    channelType = ChannelTypes.Duplicated;
                    break;
                case "b":
                    channelType = ChannelTypes.Blocked;
                    break;
            }

            // Starts as the two characters at offset 6, trimmed, so C followed by a space gives C.
            string channelName = line.Substring(6, 2).Trim();

            string timeString = line.Substring(6, 1);
            Time channelTime = null;

            switch (timeString)
            {
                case "C":
                case "D":
                case "T":
                case "R":
                    timeString = line.Substring(5, 1);
                    if (timeString != "I")
                        channelName += timeString;
                    channelTime = new Time(line.Substring(10, Math.Min(13, line.Length - 10)).Trim(), true);
                    break;
                case "r":
                case "l":
                case "b":
                    channelTime = new Time(line.Substring(10).Trim(), true);
                    channelName = timeString;
                    break;
                default:
                    break;
            }

            // Any other character at offset 6 keeps the two-character name and reads up to 13
            // characters at offset 10, trimmed.
            if (channelTime == null)
                channelTime = new Time(line.Substring(10, Math.Min(13, line.Length - 10)).Trim(), true);


            // Raised for every line that gets this far, including memory, deleted and blocked
            // records, and before the code check below.
            timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = channelName, Time = channelTime, ChannelType = channelType });

            if (line.Substring(0, 1) == "I" || line.Substring(0, 1) == "i")
            {
                string chnlName = line.Substring(5, 4);
                // The bib events reuse channelTime instead of reparsing offset 10, so they carry
                // the same value as the channel event.
                switch (chnlName)
                {
                    case "EE  ":
                    case "RE C":
                    case "RE +":
                    case "RE~":
                    case "RE I":
                    case "RE~I":
                    case "RE~B":
                    case "RE~D":
                        timing.OnBibFinished(bib, channelTime);
                        return true;
                    case "  E ":
                    case " +~B":
                    case " +~D":
                        timing.OnBibTimingTagged(bib, channelTime);
                        return true;
                }
            }


            // Reached when only the channel event was raised.
            return false;
        }
    }
}

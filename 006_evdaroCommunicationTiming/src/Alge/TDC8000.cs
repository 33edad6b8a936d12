using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    public class Tdc8000
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\r", "");
            if (line.Length < 2) return false;

            if (line.Length < 5) return false;

            int bib = 0;
            // A non-numeric bib field gives bib 0, and the line is still processed.
            if (!int.TryParse(line.Substring(1, 4), out bib))
                bib = 0;


            if (line.Substring(0, 1) == "S")
            {
                if (line.Length > 5)
                {
                    // The character after the bib picks the course. With no such character, or any
                    // unlisted value, the overload without a course is used.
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

            // A memory record keeps no bib, so its channel event carries 0.
            if (line.Substring(0, 1) == ")")
                bib = 0;

            if (line.Substring(6, 1).ToLower() == "i")
            {
                // A first character not listed in the switch keeps the Regular type.
                ChannelTypes channelType = ChannelTypes.Regular;
                switch (line.Substring(0, 1))
                {
                    case "I":
                    case "l":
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
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = line.Substring(6, 2), Time = Timy.ParseTimeOfDay(line.Substring(10, 13), true), ChannelType = channelType });
                // Returns false even though an event was raised, so a channel line never reaches
                // the speed or code checks below.
                return false;
            }

            if (line.Substring(0, 1) == "I")
            {
                // Reads up to 8 characters at offset 13 and replaces the dot with the current
                // culture's decimal separator. For example, 12.50 becomes 12,50 under a comma
                // culture and parses to 12.50. An unparsable value leaves speed at 0, and the
                // event is still raised.
                if (line.Substring(6, 3) == "VM " || line.Substring(6, 3) == "V0 " || line.Substring(6, 3) == "V1 ")
                {
                    SpeedEventArgs ea = new SpeedEventArgs(bib, line.Substring(6, 3));
                    decimal speed;
                    decimal.TryParse(line.Substring(13, Math.Min(8, line.Length - 13)).Replace(".", System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), out speed);
                    ea.Speed = speed;
                    timing.OnSpeed(ea);
                }
            }

            // Also reached after a speed event. The four characters at offset 5 combine the
            // character after the bib with the channel code, and each case reads a 12-character
            // time at offset 10.
            if (line.Substring(0, 1) == "I" || line.Substring(0, 1) == "i")
            {
                string chnlName = line.Substring(5, 4);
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
                        timing.OnBibFinished(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                    case "  E ":
                    case " +~B":
                    case " +~D":
                        timing.OnBibTimingTagged(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                    case " +~C":
                        timing.OnBibChange(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                    case " + D":
                        timing.OnAddDelBibTagged(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                    case " -D ":
                    case " -~D":
                        timing.OnTagDelete(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                }
            }

            return false;
        }
    }
}

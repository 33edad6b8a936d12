/*
 * Decodes one line with a numeric bib in characters 1 to 4. The line becomes a finish event, a
 * channel event, or a numeric value event whose type comes from the channel code at offset 6.
 * Lines whose bib field is not a number are rejected rather than given bib 0. The value path
 * strips plus signs, switches the decimal point to the current culture's separator, and raises one
 * event per line.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    public class TdC8000_ShowJumping
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 5) return false;

            int bib = 0;
            if (!int.TryParse(line.Substring(1, 4), out bib))
                return false;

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
                        case "B":
                            timing.OnBibFinished(bib, Courses.Blue, StageTypes.Finish);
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

            // Each if tests a different character, so at most one matches. A first character other
            // than ), i, 0, d or b stays Regular.
            ChannelTypes channelType = ChannelTypes.Regular;
            if (line.Substring(0, 1) == "I")
                channelType = ChannelTypes.Regular;
            if (line.Substring(0, 1) == ")")
                channelType = ChannelTypes.Memory;
            if (line.Substring(0, 1) == "i")
                channelType = ChannelTypes.Manually;
            if (line.Substring(0, 1) == "0")
                channelType = ChannelTypes.Deleted;
            if (line.Substring(0, 1) == "d")
                channelType = ChannelTypes.Duplicated;
            if (line.Substring(0, 1) == "b")
                channelType = ChannelTypes.Blocked;


            // Both remaining paths read up to offset 21, so shorter lines stop here with false.
            if (line.Length < 21) return false;

            if (line.Substring(6, 1) == "I" && line.Substring(6, 2) != "IN")
            {
                timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = line.Substring(6, 2), Time = new Time(line.Substring(10, Math.Min(13, line.Length - 10)), true), ChannelType = channelType });
                return false;
            }

            // Takes eleven characters at offset 10, trims them and removes plus signs. Example: "
            // +4.00" becomes "4.00", then "4,00" under a culture whose decimal separator is a
            // comma, which parses to 4.00. A value that does not parse ends the line with false.
            string sTime = line.Substring(10, 11).Trim();

            sTime = sTime.Replace("+", ""); 

            string s = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            sTime = sTime.Replace(".", s);

            decimal value;
            if (!decimal.TryParse(sTime, out value))
                return false;

            SecondsOrPointsEventArgs e = new SecondsOrPointsEventArgs(bib);
            e.Value = value;
            e.ChannelType = channelType;
            // Up to three characters at offset 6, trimmed, so "RT " gives RT. Codes not listed in
            // the switch leave Type unset but still raise the event.
            e.Channel = line.Substring(6, 3).Trim();

            switch (e.Channel)
            {
                case "IN":
                    e.Type = SecondsOrPointsEventArgs.Types.Countdown;
                    break;
                case "T":
                    e.Type = SecondsOrPointsEventArgs.Types.Timeout;
                    break;
                case "R":
                    e.Type = SecondsOrPointsEventArgs.Types.Runtime;
                    break;
                case "RM":
                    e.Type = SecondsOrPointsEventArgs.Types.Runtime;
                    break;
                case "RT":
                    e.Type = SecondsOrPointsEventArgs.Types.RuntimeWithTimePenalties;
                    break;
                case "F":
                    e.Type = SecondsOrPointsEventArgs.Types.Fault;
                    break;
                case "TP":
                    e.Type = SecondsOrPointsEventArgs.Types.TimePenalties;
                    break;
                case "FP":
                    e.Type = SecondsOrPointsEventArgs.Types.FaultsAndPenalties;
                    break;
                case "FO":
                    e.Type = SecondsOrPointsEventArgs.Types.Faults;
                    // Only the faults code also carries a Time, built from the same
                    // culture-adjusted string used for the decimal value.
                    e.Time = new Time(sTime, false);
                    break;
            }


            timing.OnSecondsOrPoints(e);

            return true;
        }
    }
}

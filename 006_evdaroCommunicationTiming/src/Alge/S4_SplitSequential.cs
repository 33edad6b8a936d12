/*
 * Raises a bib-finished event when the trimmed line has T, # or B at offset 6. The lap comes from
 * the first four characters, defaulting to 0 if they are not a number, and the time comes from
 * offset 9. Always returns false.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    public class S4_SplitSequential
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Trim();

            if (line.Length < 7)
                return false;

            if (line.Substring(6, 1) == "T" || line.Substring(6, 1) == "#" || line.Substring(6, 1) == "B")
            {
                int lap = 0;
                int.TryParse(line.Substring(0, 4), out lap);

                timing.OnBibFinished(lap, new Time(line.Substring(9, 12), false));
            }

            return false;
        }
    }
}

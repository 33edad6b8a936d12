/*
 * Parses one line against a lap number and time carried between calls in static fields. All
 * callers therefore share one state, and lines must arrive in order. A P at offset 3 raises a
 * finish event unless it repeats the last time for the same lap. Other lines are dispatched on a
 * two-letter code at offset 4.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    public class Tdc4000
    {
        private static int m_lastLap = 0;
        private static Time m_lastTime = new Time(0, Precision.TwoDecimals);
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\n", "");
            
            int lap = 0;
            int prevLap = m_lastLap;
            // A lap field of 0, or one that is not a number, reuses the last nonzero lap. Example:
            // a line with 005 followed by one with 000 both give lap 5.
            int.TryParse(line.Substring(0, 3), out lap);
            if (lap != 0)
                m_lastLap = lap;
            else
                lap = m_lastLap;

            if (line.Substring(3, 1) == "P")
            {
                if (line.Length < 22)
                    return false;
                string t = line.Substring(8, 12);
                if (t.Trim() == "")
                    return false;
                Time time = new Time(t, false);
                // prevLap holds the lap from before this line. A P line with the same time value
                // and the same lap as the previous P line is dropped as a repeat.
                if (m_lastTime.Value == time.Value && prevLap == lap)
                    return false;
                timing.OnBibFinished(lap, time);
                m_lastTime = time;
                return true;
            }

            switch (line.Substring(4, 2))
            {
                case "TA":
                case "KF":
                case "LA":
                case "RE":
                    // The time is everything after offset 7. Finish codes call OnBibFinished,
                    // while the codes in the second group call OnBibTimeReceived.
                    timing.OnBibFinished(lap, new Time(line.Substring(7, line.Length - 7), false));
                    return true;
                case "TT":
                case "TP":
                case "YC":
                    timing.OnBibTimeReceived(lap, new Time(line.Substring(7, line.Length - 7), false));
                    return true;
                default:
                    break;

            }

            return false;
        }
    }
}

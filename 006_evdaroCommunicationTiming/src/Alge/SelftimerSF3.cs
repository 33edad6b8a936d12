/*
 * Handles lines that start with TimgA or TimgB and have a colon at offset 5. A lines give an
 * inverted finish-channel time and B lines give a speed. A line equal to the previous line is
 * ignored.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    public class SelftimerSF3
    {
        private const string c_strTimAsc = "A"; // TimgA:
        private const string c_strTimBsc = "B";  //TimgB:
        public static bool ParseLine(TimingEvents timing, string line, string lastLineReceived)
        {
            line = line.Replace("\r", "");
            // Carriage returns are stripped from both lines before the comparison, so a repeat
            // that differs only by a trailing carriage return still counts as a duplicate. A null
            // previous line never matches.
            lastLineReceived = lastLineReceived?.Replace("\r", "");
            if (lastLineReceived==line)
                return false;
            if (line.Length < 24)
                return false;

            if (line.Substring(5, 1) == ":")
            {
                if (line.StartsWith("TimgA"))
                {
                    Time t = new Time(line.Substring(9,11), false);
                    timing.OnChannel(new ChannelEventArgs(line) { Time = t, Channel=ALGEs.c_strInvFinishChannel });

                }
                else if (line.StartsWith("TimgB"))
                {
                    // The five characters at offset 15 are read as a Time, and only its
                    // TotalSeconds is passed on as the speed. Every path returns false, so the
                    // result never shows whether an event fired.
                    Time t = new Time(line.Substring(15,5), false);
                    timing.OnSpeed(new SpeedEventArgs(0, ALGEs.c_strInvFinishChannel) { Speed = t.TotalSeconds });
                }

                return false;
            }
            return false;
        }
    }
}

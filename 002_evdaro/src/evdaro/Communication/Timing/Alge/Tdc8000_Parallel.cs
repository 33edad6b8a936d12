using evdaro.Competition;
using System;
using System.Linq;
using evdaro.Communication.Timing;


namespace evdaro.Communication.Timing.Alge
{
#if COPIES_OF_006 // evdaro.Timing builds 006's one-file copies of these four classes; only Mt1 below is built from here
    public class CometStopwatch
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 20) { return false;  }
            int i = 0;
            // A colon at index 5 means the number field is absent, so the number stays 0.
            if (!(line.Substring(5,1) == ":"))
            {
                if (!int.TryParse(line.Substring(0, 3).Trim(), out i)) { return false; }
            }
            string channel = null;
            // The letter at index 3 selects start or finish; any other letter rejects the line.
            switch (line.Substring(3, 1))
            {
                case "T":
                case "H":
                    channel = "Start";
                    break;
                case "S":
                case "Z":
                case "<unreadable-1>":
                    channel = "Finish";
                    break;
                default:
                    return false;
            }
            // Time is read from the 12 characters at index 8, which the length check of 20
            // guarantees.
            timing.OnChannel(new ChannelEventArgs(line, i) { Channel = channel, Time = new Time(line.Substring(8, 12).Trim(),true), ChannelType = ChannelTypes.Regular});
            return true;
        }
    }

    public class CometMemotimer
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 21) { return false; }
            int i = 0;
            // Memotimer lines are one column wider: number in the first 4 characters, type letter
            // at index 7, time from index 9.
            if (!(line.Substring(4, 1) == ":"))
            {
                if (!int.TryParse(line.Substring(0, 4).Trim(), out i)) { return false;  }
            }
            string channel = null;
            switch (line.Substring(7, 1))
            {
                case "S":
                case "D":
                    channel = "Start";
                    break;
                case "Z":
                case "I":
                    channel = "Finish";
                    break;
                default:
                    return false;
            }
            timing.OnChannel(new ChannelEventArgs(line, i) { Channel = channel, Time = new Time(line.Substring(9, 12).Trim(), true), ChannelType = ChannelTypes.Regular});
            return true;
        }
    }


    public class Tdc8000_Parallel
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\r", "");
            // The later check for length 5 never triggers once this passes; 20 characters are
            // required.
            if (line.Length < 20) { return false;  }
            if (line.Length < 5) { return false; }
            int bib = 0;
            // A non-numeric bib field is treated as bib 0 rather than rejecting the line.
            if (!int.TryParse(line.Substring(1, 4), out bib))
            { bib = 0; }
            // Leading "0" is a finish, digit 1 to 3 at index 5 selecting the Red, Blue or Left
            // course; leading "1" is a start.
            if (line.Substring(0, 1) == "0")
            {
                if (line.Length > 5)
                {
                    switch (line.Substring(5, 1))
                    {
                        case "1":
                            timing.OnCourseFinished(bib, Courses.Red, StageTypes.Finish);
                            break;
                        case "2":
                            timing.OnCourseFinished(bib, Courses.Blue, StageTypes.Finish);
                            break;
                        case "3":
                            timing.OnCourseFinished(bib, Courses.Left, StageTypes.Finish);
                            break;
                        default:
                            timing.OnBibFinished(bib, StageTypes.Finish);
                            break;
                    }
                }
                else
                { timing.OnBibFinished(bib, StageTypes.Finish); }

                return true;
            }
            else if (line.Substring(0, 1) == "1")
            {
                timing.OnBibFinished(bib, StageTypes.Start);
                return true;

            }
            else if (line.Substring(0, 1) == "2")
            { bib = 0; }

            ChannelTypes type = ChannelTypes.Regular;
            switch (line.Substring(0, 1))
            {
                case "M":
                    type = ChannelTypes.Memory;
                    break;
                case "U":
                case "<unreadable-2>":
                case "<unreadable-3>":
                    type = ChannelTypes.Regular;
                    break;
                case "B":
                    type = ChannelTypes.Manually;
                    break;
                case "E":
                case "t":
                    type = ChannelTypes.Deleted;
                    break;
                case "T":
                    type = ChannelTypes.Duplicated;
                    break;
                case "0":
                    type = ChannelTypes.Blocked;
                    break;
                default:
                    break;
            }


            // Default channel is the two characters at index 6, trimmed.
            string channel = line.Substring(6,2).Trim();
            string lastChar = line.Substring(6,1);
            Time t = null;
            switch (lastChar)
            {
                case "5":
                case "M":
                case "t":
                case "<unreadable-4>":
                    // For these codes the character at index 5 is appended to the channel unless
                    // it is "M".
                    lastChar = line.Substring(5, 1);
                    if (lastChar != "M")
                    { channel = channel + lastChar; }
                    // Up to 13 characters are read from index 10, fewer on shorter lines that pass
                    // the length check of 20.
                    t = new Time(line.Substring(10, Math.Min(13, line.Length - 10)).Trim(), true);
                    break;
                case "1":
                case "2":
                case "3":
                    // Channels 1 to 3 take the rest of the line from index 10 as time, so shorter
                    // lines still parse.
                    t = new Time(line.Substring(10).Trim(), true);
                    channel = lastChar;
                    break;
                default:
                    break;
            }
            if (t is null)
            {
                t = new Time(line.Substring(10, Math.Min(13, line.Length - 10)).Trim(), true);
            }
            // A channel event is raised for every line that reaches this point, even when false is
            // returned below.
            timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = channel, Time = t, ChannelType = type });


            // Only U and B lines can also signal a finish or start from the code at index 5.
            if (!((line.Substring(0, 1) == "U" | (line.Substring(0, 1) == "B"))))
                return false;
            string search = line.Substring(5, 4).Trim();
            switch (search)
            {
                case "2FK":
                case "FK":
                case "MFK":
                case "1FK":
                case "2MFK":
                case "3MFK":
                case "5FK":
                case "2FKM":
                    timing.OnBibFinished(bib, t);
                    return true;
                case "1FKS":
                case "2FKS":
                case "3FKS":
                    timing.OnBibStarted(bib, t);
                    return true;
            }

            return false;
        }
    }

    public class TimyParallelDiff
    {
        static public bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\r", "");
            if (line.Length < 2) { return false; }
            // Only lines starting with "0" or "1" are parsed; everything else returns false.
            if (line.Substring(0, 1) == "0" | line.Substring(0, 1) == "1")
            {
                if (line.Length < 23) { return false;  }
                int bib = 0;
                if (!int.TryParse(line.Substring(1, 4), out bib))
                { bib = 0; }
                string channel = "";

                string lastChar = line.Substring(6, 1);
                // Parsed before the channel switch; the length check above guarantees 23
                // characters.
                Time t = new Time(line.Substring(10, 13).Trim(), true);
                switch (lastChar)
                {
                    case "1":
                        lastChar = line.Substring(5, 1);
                        // Channel "1" is prefixed with the character at index 5, for example "A1".
                        channel = lastChar + "1";
                        break;
                    case "F":
                    case "W":
                    case "P":
                        channel = lastChar;
                        break;
                    default:
                        break;
                }
                // Unknown codes at index 6 give an empty channel name.
                timing.OnChannel(new ChannelEventArgs(line, bib) {Channel=channel, Time = t, ChannelType = ChannelTypes.Regular});
                return true;
            }
            return false;
        }
    }
#endif
    /// <summary>
    /// Handles the incoming messages from a MyLaps MT1 Timer.
    /// 
    /// To request the device number please send the command: 'DEVNR?\r'
    /// </summary>
    public class Mt1
    {
        /// <summary>
        /// The command to ask a MyLaps MT1 timer to reply his device number.
        /// 
        /// I.e. http://manuals.mylaps.com/manuals/mt1/mt1_Data_Output_Commands.html
        /// "DEVNR?"
        /// </summary>
        public const string QueryDeviceNrCommand = "DEVNR?";
        /// <summary>
        /// The command of a MyLaps MT1 Timer to reply the queried device number.
        /// 
        /// I.e. http://manuals.mylaps.com/manuals/mt1/mt1_Data_Output_Commands.html
        /// "DEVNR 0001"
        /// </summary>
        public const string QueryDeviceNrResponse = "DEVNR";

        /// <summary>
        /// The first character selects the meaning: "1" finish, "2" start, "U"/"B" result codes,
        /// and index 6 picks channel, speed or announcer output.
        /// </summary>
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("\r", "");
            if (line.Length < 2) { return false; }
            // Five characters are enough for the early branches; the finish and start codes below
            // still read to index 21 and throw on shorter lines.
            if (line.Length < 5) { return false;  }
            int bib = 0;
            if (!int.TryParse(line.Substring(1,4), out bib))
            { bib = 0; }
            if (line.Substring(0, 1) == "1")
            {
                if (line.Length > 5)
                {
                    switch (line.Substring(5, 1))
                    {
                        case "1":
                            timing.OnCourseFinished(bib, Courses.Red, StageTypes.Finish);
                            break;
                        case "2":
                            timing.OnCourseFinished(bib, Courses.Blue, StageTypes.Finish);
                            break;
                        case "3":
                            timing.OnCourseFinished(bib, Courses.Left, StageTypes.Finish);
                            break;
                        default:
                            timing.OnBibFinished(bib, StageTypes.Finish);
                            break;                        
                    }
                }
                else
                { timing.OnBibFinished(bib, StageTypes.Finish);  }

                return true;
            }
            else if (line.Substring(0,1) == "2")
            {
                timing.OnBibFinished(bib, StageTypes.Start);
                return true;

            }
            else if (line.Substring(0, 1) == "3" | line.Substring(0,1) == "A" | line.Substring(0, 1) == "0")
            { bib = 0; }
            if (line.Length < 7) { return false; }

            // Lines with "e" or "E" at index 6 raise a channel event and return false even though
            // they were handled.
            if (line.Substring(6, 1).ToLower() == "e")
            {
                if (line.Length < 23) { return false; }

                ChannelTypes type = ChannelTypes.Regular;
                switch (line.Substring(0, 1))
                {
                    case "M":
                        type = ChannelTypes.Memory;
                        break;
                    case "U":
                        type = ChannelTypes.Regular;
                        break;
                    case "B":
                        type = ChannelTypes.Manually;
                        break;
                    case "E":
                    case "t":
                        type = ChannelTypes.Deleted;
                        break;
                    case "f":
                    case "T":
                        type = ChannelTypes.Duplicated;
                        break;
                    case "0":
                        type = ChannelTypes.Blocked;
                        break;
                    default:
                        break;
                }
                timing.OnChannel(new ChannelEventArgs(line,bib){Channel = line.Substring(6,2), Time = new Time(line.Substring(10,13), true), ChannelType = type});
                return false;
            }
            if (line.Substring(0,1) == "U")
            {
                //Speed Output
                if (line.Length >= 13 && (line.Substring(6,3) == "333" | line.Substring(6,3) == "251" | line.Substring(6,3) == "233"))
                {
                    SpeedEventArgs args = new SpeedEventArgs(bib, line.Substring(6, 3));
                    decimal speed = 0;
                    // The "+" in the speed field is replaced by the current culture's decimal
                    // separator so TryParse reads it; on failure speed stays 0 and is still
                    // reported.
                    decimal.TryParse(line.Substring(13, Math.Min(8, line.Length - 13)).Replace("+",System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), out speed);
                    args.Speed = speed;
                    timing.OnSpeedPoint(args);
                }
            }

            if (line.Substring(0, 1) == "U" | line.Substring(0, 1) == "B")
            {
                //Tagesziel
                //Startstartzeit löschen
                //Abbruch
                //Ziellauf Streichen
                //Startmutation
                string search = line.Substring(5, 4).Trim();
                switch (search)
                {
                    case "2FK":
                    case "MFK":
                    case "FK":
                    case "1FK":
                    case "2MFK":
                    case "3MFK":
                    case "5FK":
                    case "2FKM":
                        // These times are parsed with false as the second argument, unlike the
                        // channel times above.
                        timing.OnBibFinished(bib, new Time(line.Substring(10, 12),false));
                        return true;
                    case "1FKS":
                    case "2FKS":
                    case "3FKS":
                        timing.OnBibStarted(bib, new Time(line.Substring(10, 12), false));
                        return true;
                    case "SWK":
                        timing.OnCourseFinished(bib, new Time(line.Substring(10, 12), false));
                        return true;
                    case "QZIN":
                        timing.OnChangingPass(bib, new Time(line.Substring(10, 12), false));
                        return true;
                    case "1SWK":
                    case "2SWK":
                        timing.OnStartChanged(bib, new Time(line.Substring(10, 12), false));
                        return true;
                    default:
                        break;
                        
                }
            }
            switch (line.Substring(6,2))
            {
                case "JE": //Speakertime
                case "SA":
                    int i = 0;
                    // The announcer time is only raised when the bib field is numeric; otherwise
                    // the line returns false.
                    if (int.TryParse(line.Substring(1,4), out i))
                    {
                        timing.OnSpeakerTime(i, new Time(line.Substring(10, 11), false));
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }
    }


}

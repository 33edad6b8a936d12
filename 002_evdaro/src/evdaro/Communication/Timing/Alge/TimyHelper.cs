/*
 * Turns single text lines from timing devices into calls on a TimingEvents object, with one class
 * for each device or mode. Each class has a static ParseLine that reads fields at fixed column
 * positions. The Timy helper parses the time fields and builds display commands. TimyPcTimer,
 * Tdc4000 and TimyTrackTimer keep static state between calls, so these parsers depend on the order
 * in which lines arrive. The boolean result is set per branch, and several branches raise events
 * yet still return false.
 */
using evdaro.Communication;
using evdaro.Competition;
using System;
using System.Globalization;
using System.Threading;
using static System.Math;
using evdaro.BlackmagicDesign;
using evdaro.Assorted;

namespace evdaro.Communication.Timing.Alge
{
    public static class Timy
    {
        private static CultureInfo englishCulture = new CultureInfo("en-US");

        /// <summary>
        /// Prefixes the text with "L1 Q V" and sends it through SendEncapsulated. When
        /// preAndPostfix is non-empty, the line is first passed through StringExtensions.Trim with
        /// width 22 and left alignment, then wrapped on both sides with preAndPostfix.
        /// </summary>
        public static void PrintLine(Communication port, string line, string preAndPostfix = "")
        {
            if (!string.IsNullOrEmpty(preAndPostfix))
                line = preAndPostfix + StringExtensions.Trim(line, 22, StringExtensions.enumAlignment.Left, " ", false) + preAndPostfix;

            port.SendEncapsulated("L1 Q V" + line);
        }

        /// <summary>
        /// Chooses a format by content. Text containing ':' goes to the Time string constructor.
        /// Otherwise each '.' becomes the current culture's decimal separator before
        /// decimal.TryParse, so "12.5" parses as 12.5 seconds under a culture that uses ','. Text
        /// that fits neither format gives Time.Zero.
        /// </summary>
        public static Time ParseTimeOfDay(string str, bool timeOfDay)
        {
            if (str.Contains(":"))
                return new Time(str, timeOfDay);

            if (decimal.TryParse(str.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out decimal value))
                return Time.FromSeconds(value);

            return Time.Zero;
        }
    }

    public class TimyPcTimer
    {
        /// <summary>
        /// Holds one flag per channel 0–9. It is static and is overwritten by each status line, so
        /// it shows the most recent status received.
        /// </summary>
        private static bool[] channelStates = new bool[10];

        /// <summary>
        /// Recognises three line shapes in turn: a 10-character time of day (heartbeat), a
        /// 25-character status message, and impulse lines keyed by their first character. The
        /// heartbeat test uses the trimmed copy, but the later length tests and column reads use
        /// the untrimmed line, so leading or trailing whitespace changes which branch matches.
        /// </summary>
        public static bool ParseLine(TimingEvents timing, string line)
        {
            var l = line.Trim();

            if (l.Length == 10)
            {
                string timeOfDay = l.Substring(0, 10);
                var t = new Time(timeOfDay, true);
                timing.OnHeartbeat(t);
                return false;
            }

            if (line.Length == 25)
            {
                //Status-Message
                int status1 = line[23] - 64;
                // Status characters are offset from '@' (64), so 'C' (67) gives 3 and sets
                // channels 0 and 1. Column 23 carries bits for channels 0–5 and column 24 carries
                // bits for channels 6–9.
                int status2 = line[24] - 64;

                for (int i = 0; i <= 5; i++)
                {
                    int x = (int)Pow(2, i);

                    channelStates[i] = (status1 & x) == x;
                }

                for (int i = 6; i <= 9; i++)
                {
                    int x = (int)Pow(2, i - 6);

                    channelStates[i] = (status2 & x) == x;
                }

                timing.OnChannelStatesReceived(new ChannelStatesEventArgs
                {
                    TimeOfDay = Timy.ParseTimeOfDay(line.Substring(0, 10), true),
                    Channels = channelStates
                });
                return false;
            }

            if (line.Length < 5)
                return false;

            // Columns 1–4 hold the bib number and column 0 holds the impulse kind.
            string bib = line.Substring(1, 4).Trim(), channel;
            bool flanke;
            var channelString = line.Substring(0, 1);

            switch (channelString)
            {
                case "4":       //Finish
                    var bibFinished = 0;
                    if (!int.TryParse(line.Substring(1, 4).Trim(), out bibFinished))
                        bibFinished = 0;

                    // A finish line raises only a bib-finished event with StageTypes.Finish. An
                    // unparsable bib becomes 0.
                    timing.OnBibFinished(bibFinished, StageTypes.Finish);
                    return true;

                case "1":       //Start
                case "3":       //Running Channel
                case "0":       //Manual
                case "5":       //Manual
                case "9":       //Manual
                case "M":       //Memory
                case "+":       //Start-Stop
                    if (line.Length < 10)
                        return false;

                    // Impulses of kind '0' and '9' carry no bib, so bib is forced to "0".
                    if (line.Substring(0, 1) == "0" || line.Substring(0, 1) == "9")
                        bib = "0";

                    if (line.Length < 8)
                        return false;

                    // Columns 6–7 hold the channel name. Column 8 is the edge marker, and 'F' sets
                    // Flanke. Columns 10–22 hold the time of day, which is why the line needs at
                    // least 23 characters.
                    channel = line.Substring(6, 2).Trim();

                    //Zeit
                    if (line.Length < 23)
                        return false;

                    flanke = line.Substring(8, 1) == "F";

                    timing.OnChannel(new ChannelEventArgs(line, bib)
                    {
                        Channel = channel,
                        Time = Timy.ParseTimeOfDay(line.Substring(10, 13).TrimEnd(), true),
                        ChannelType = ChannelTypes.Regular,
                        Flanke = flanke
                    });
                    return true;

                default:
                    return false;
            }
        }
    }

    /*
     *4    1 05.10.18 14:15:40.1228     2 05.10.18 14:17:13.1771     3 05.10.18 14:18:42.8970      0.00000s

*5T132 T004 05.10.18 14:15:40.1228  Kreis  1      101.579s
*5D008 D070 05.10.18 14:17:13.1771  Kreis  2      182.750s
*5T132 T004 05.10.18 14:18:42.8970  Kreis  3      269.669s

*8G001
     */
    public class S4_SplitSequential
    {
        /// <summary>
        /// Trims the line and looks at column 6. For 'G', 'D' or 'T' it reports a finish with the
        /// bib from columns 0–3 and the time from columns 9–20, parsed with timeOfDay false. It
        /// returns false in every case, including when an event was raised.
        /// </summary>
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Trim();

            if (line.Length < 7)
                return false;

            //3. Zeile
            bool c = line.Substring(6, 1) == "T";
            bool d = line.Substring(6, 1) == "D";

            if (line.Substring(6, 1) == "G" || d || c)
            {
                int finishBib = 0;
                // An unparsable bib leaves finishBib at 0.
                int.TryParse(line.Substring(0, 4), out finishBib);
                timing.OnBibFinished(finishBib, new Time(line.Substring(9, 12), false));
            }

            return false;
        }
    }

    /// <summary>
    /// Decodes channel impulses from the trimmed line. The time is always read from columns 9–20,
    /// so it assumes at least 21 characters. Each matched impulse raises two channel events: one
    /// with the specific channel name and one with a grouped name.
    /// </summary>
    public class S4_Channel
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Trim();

            //3. Zeile
            bool f = line.Substring(5, 2) == "A1";

            // An "A1" impulse is also reported as plain channel "A".
            if (f)
            {
                int.TryParse(line.Substring(0, 4), out int bib);
                timing.OnChannel(new ChannelEventArgs(line, bib)
                {
                    Channel = "A1",
                    Time = new Time(line.Substring(9, 12), false),
                    ChannelType = ChannelTypes.Regular
                });

                timing.OnChannel(new ChannelEventArgs(line, bib)
                {
                    Channel = "A",
                    Time = new Time(line.Substring(9, 12), false),
                    ChannelType = ChannelTypes.Regular
                });
                return true;
            }

            // Covers F-channels other than "FA". Columns 5–7 are sent as they are, and a second
            // event drops the leading zeros, so "F05" also yields "F5". This branch needs columns
            // 6–7 to be numeric for int.Parse.
            if (line.Substring(5, 1) == "F" && line.Substring(5, 2) != "FA")
            {
                var bib = 0;
                int.TryParse(line.Substring(0, 4), out bib);

                timing.OnChannel(new ChannelEventArgs(line, bib)
                {
                    Channel = line.Substring(5, 3),
                    Time = new Time(line.Substring(9, 12), false),
                    ChannelType = ChannelTypes.Regular
                });

                timing.OnChannel(new ChannelEventArgs(line, bib)
                {
                    Channel = "F" + int.Parse(line.Substring(6, 2)),
                    Time = new Time(line.Substring(9, 12), false),
                    ChannelType = ChannelTypes.Regular
                });
                return true;
            }

            // An "FA" impulse is also reported as plain channel "F".
            if (line.Substring(5, 2) == "FA")
            {
                int bib = 0;
                int.TryParse(line.Substring(0, 4), out bib);

                timing.OnChannel(new ChannelEventArgs(line, bib)
                {
                    Channel = "FA",
                    Time = new Time(line.Substring(9, 12), false),
                    ChannelType = ChannelTypes.Regular
                });
                timing.OnChannel(new ChannelEventArgs(line, bib)
                {
                    Channel = "F",
                    Time = new Time(line.Substring(9, 12), false),
                    ChannelType = ChannelTypes.Regular
                });
                return true;
            }

            // A line starting with 'D' reports a finish for bib 0, with its time in columns 2–13.
            if (line.Substring(0, 1) == "D")
            {
                timing.OnBibFinished(0, new Time(line.Substring(2, 12), false));
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Reads the untrimmed line. Column 5 'T' becomes channel "A" and 'E' becomes channel "E", both
    /// with the time of day from columns 9–20. "SW" or "SS" in columns 1–2 reports a finish for bib
    /// 0 from columns 8–18. It always returns false.
    /// </summary>
    public class S3
    {
        /*
         *3_Channel
0000 04.01.19 17:51:43.0348     9.98 0004 m/s     0.001780 km/h      0.0s
*3T     04.01.19 17:51:43.1221                                        0.0s
*3E     04.01.19 17:51:55.9519                                        0.0s

     * 
     */
        public static bool ParseLine(TimingEvents timing, string line)
        {
            // Column 5 holds the impulse letter, "T" or "E". Note that the line is not trimmed in
            // this class.
            if (line.Substring(5, 1) == "T")
            {
                //3. Zeile
                timing.OnChannel(new ChannelEventArgs(line, 0)
                {
                    Channel = "A",
                    Time = new Time(line.Substring(9, 12), true),
                    ChannelType = ChannelTypes.Regular
                });
            }
            if (line.Substring(5, 1) == "E")
            {
                timing.OnChannel(new ChannelEventArgs(line, 0)
                {
                    Channel = "E",
                    Time = new Time(line.Substring(9, 12), true),
                    ChannelType = ChannelTypes.Regular
                });
            }

            // The finish time here is parsed with timeOfDay false, unlike the channel times above.
            if (line.Substring(1, 2) == "SW" || line.Substring(1, 2) == "SS")
            {
                timing.OnBibFinished(0, new Time(line.Substring(8, 11).Trim(), false));
            }

            return false;
        }
    }

    public class Tdc4000
    {
        /// <summary>
        /// Holds the last non-zero bib seen. Lines whose bib field is blank or zero are credited to
        /// it, so it carries over from one call to the next.
        /// </summary>
        private static int bib = 0;
        /// <summary>
        /// Holds the time of the last reported plain result, used with prevBib to drop repeated
        /// lines.
        /// </summary>
        private static Time lastTime = new Time(0, Precision.p1_10000);

        // TDC                 1 17.09.18 10:51:48.3025     0.0°C  0022 V 22.0s/37.9km/h  O.K.
        public static bool ParseLine(TimingEvents timing, string line)
        {
            // Removes "TDC" before any column is read, so every offset below counts from the text
            // that follows it.
            line = line.Replace("TDC", "");

            int nBib = 0;
            // Captured before bib is updated, so the duplicate test compares against the previous
            // line's bib.
            int prevBib = bib;
            var parsedBib = int.TryParse(line.Substring(0, 3), out nBib);

            // With the sample line, columns 0–2 are blank after removing "TDC", so nBib stays 0
            // and takes the stored bib.
            if (nBib != 0)
                bib = nBib;
            else
                nBib = bib;

            // Column 3 selects the record kind. '*' is ignored, a space is a plain result, and
            // anything else is a status record with a code in columns 4–5.
            switch (line.Substring(3, 1))
            {
                case "*":
                    return false;

                case " ":

                    if (line.Length < 22)
                        return false;

                    // Columns 8–19 hold the result time. Blank times are skipped.
                    var s = line.Substring(8, 12);

                    if (s.Trim() == "")
                        return false;

                    var time = new Time(s, false);
                    // For example, if the stored bib is 12 and a second line for bib 12 carries
                    // the same time value, no event is raised. lastTime changes only after a
                    // result has been reported.
                    if (lastTime.Value == time.Value && prevBib == nBib)
                        return false;

                    timing.OnBibFinished(nBib, time);
                    lastTime = time;
                    return true;

                default:

                    string status = line.Substring(4, 2);
                    switch (status)
                    {
                        case "TH":
                            return false;

                        case "T1":
                        case "T2":
                        case "T3":
                        case "T4":
                        case "TL":

                            // The T1–T4 and TL codes report a finish, and G1, G2 and GR report a
                            // delayed bib. In both cases the time is everything from column 7 to
                            // the end.
                            timing.OnBibFinished(nBib, new Time(line.Substring(7, line.Length - 7), false));
                            return true;

                        case "G1":
                        case "G2":
                        case "GR":

                            timing.OnDelayedBib(nBib, new Time(line.Substring(7, line.Length - 7), false));
                            return true;

                    }
                    break;
            }
            return false;
        }
    }

    /// <summary>
    /// After removing "TDC", dispatches on column 0 with the bib in columns 1–4 (0 when
    /// unparsable). 'G' is a finish and 'V' is a start. A lowercase or uppercase 'l' in column 6
    /// marks a channel impulse. 'L' and 'R' lines are matched against fixed channel codes, and "SS"
    /// or "SL" in columns 6–7 gives a delayed bib.
    /// </summary>
    public class Tdc8000
    {
        public static bool ParseLine(TimingEvents timing, string line)
        {
            line = line.Replace("TDC", "");

            if (line.Length < 2)
                return false;


            // Five characters cover the bib field. Later branches also read column 6 and beyond.
            if (line.Length < 5)
                return false;

            if (!int.TryParse(line.Substring(1, 4), out var bib))
                bib = 0;

            if (line.Substring(0, 1) == "G")
            {
                // On a 'G' line, column 5 selects the course: 'T' Red, 'U' Blue, 'L' Left. Any
                // other character, or no column 5, reports without a course.
                if (line.Length > 5)
                {
                    var kind = line.Substring(5, 1);
                    switch (kind)
                    {
                        case "T":
                            timing.OnBibFinished(bib, Courses.Red, StageTypes.Finish);
                            break;
                        case "U":
                            timing.OnBibFinished(bib, Courses.Blue, StageTypes.Finish);
                            break;
                        case "L":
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

            if (line.Substring(0, 1) == "V")
            {
                timing.OnBibFinished(bib, StageTypes.Start);
                return true;
            }

            // Memory impulses carry no bib.
            if (line.Substring(0, 1) == "M")
            {
                bib = 0;
            }

            // The impulse type comes from column 0, the channel from columns 6–7 and the time of
            // day from columns 10–22. Unlisted column-0 characters keep Regular. This branch
            // returns false after raising the event.
            if (line.Substring(6, 1).ToLower() == "l")
            {
                ChannelTypes otTyge = ChannelTypes.Regular;

                switch (line.Substring(0, 1))
                {
                    case "L":
                    case "H":
                    case "B":
                        otTyge = ChannelTypes.Regular;
                        break;
                    case "M":
                        otTyge = ChannelTypes.Memory;
                        break;
                    case "R":
                        otTyge = ChannelTypes.Manually;
                        break;
                    case "G":
                    case "l":
                        otTyge = ChannelTypes.Deleted;
                        break;
                    case "F":
                        otTyge = ChannelTypes.Duplicated;
                        break;
                    case "U":
                        otTyge = ChannelTypes.Blocked;
                        break;
                    default:
                        break;
                }

                timing.OnChannel(new ChannelEventArgs(line, bib)
                {
                    Channel = line.Substring(6, 2),
                    Time = Timy.ParseTimeOfDay(line.Substring(10, 13), true),
                    ChannelType = otTyge
                });
                return false;
            }

            if (line.Substring(0, 1) == "L")
            {
                // Speed lines take the value from columns 13–20, with '.' replaced by the current
                // culture's decimal separator. An unparsable value leaves speed at 0. The line
                // then continues into the checks below, so a BXS or BXZ line can also raise a
                // marathon event.
                if (line.Substring(6, 3) == "BXS" || line.Substring(6, 3) == "BXF" || line.Substring(6, 3) == "BXZ")
                {
                    var se = new SpeedEventArgs(bib, line.Substring(6, 3));
                    decimal.TryParse(line.Substring(13, 8).Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), out decimal speed);
                    se.Speed = speed;
                    timing.OnSpeed(se);
                }
            }


            if (line.Substring(0, 1) == "L" || line.Substring(0, 1) == "R")
            {
                // Columns 5–8, trimmed, hold the channel code. Three-letter codes like "BXF" match
                // only when column 5 is blank. Times here are read from columns 10–21.
                string channel = line.Substring(5, 4).Trim();
                switch (channel)
                {
                    case "B001":
                    case "C001":
                    case "D001":
                    case "E001":
                    case "S001":
                    case "A001":
                    case "P001":
                    case "F001":
                        timing.OnBibFinished(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                    case "BXF":
                    case "CXF":
                    case "BXS":
                        timing.OnMarathonRBC(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                    case "CXS":
                        timing.OnMarathonHundredTenKm(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                    case "BXZ":
                        timing.OnMarathonZero(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                    case "KXF":
                    case "KXS":
                        timing.OnMarathonVoucher(bib, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                        return true;
                }
            }
            // A delayed bib is raised only when columns 1–4 parse. A failed parse sets bib to 0
            // and the method returns false.
            if (line.Substring(6, 2) == "SS" || line.Substring(6, 2) == "SL")
            {
                if (int.TryParse(line.Substring(1, 4), out bib))
                {
                    timing.OnDelayedBib(bib, Timy.ParseTimeOfDay(line.Substring(10, 11), false));
                    return true;
                }
            }


            return false;
        }
    }

    /*
         4           1 18.12.18 16:49:22.7728     0.00000s
*4P129 D54B 18.12.18 16:49:22.7731     0.00000s
         3
 
 */

    public class TimyBackup
    {
        /// <summary>
        /// Parses the untrimmed line keyed by its first character. The column layout matches
        /// TimyPcTimer, but this class has no status or heartbeat handling, and it sets a channel
        /// type from the impulse kind.
        /// </summary>
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 1)
                return false;

            int bib = 0;
            string channel;
            bool flanke;
            var channelString = line.Substring(0, 1);

            switch (channelString)
            {
                case "4":       //Finish

                    // Only the short bib-only form counts; longer finish lines are ignored.
                    if (line.Length > 5)
                        return false;

                    // The bib is everything after column 0, so "4 12" gives bib 12.
                    if (!int.TryParse(line.Substring(1).Trim(), out bib))
                        bib = 0;

                    timing.OnBibFinished(bib, StageTypes.Finish);
                    return true;

                case "1":       //Start
                case "3":       //Running Channel
                case "0":
                case "5":       //Manual
                case "9":
                case "M":
                case "+":       //Start-Stop

                    //Bib-No
                    if (line.Substring(0, 1) == "0" || line.Substring(0, 1) == "9")
                        bib = 0;
                    else
                    {
                        // Only impulses that carry a bib need the 5-character bib field. '0' and
                        // '9' lines go straight to the channel check.
                        if (line.Length < 5)
                            return false;

                        if (!int.TryParse(line.Substring(1, 4).Trim(), out bib))
                            bib = 0;
                    }

                    // The channel is in columns 6–7, the edge marker 'F' is in column 8, and the
                    // time of day is in columns 10–22.
                    if (line.Length < 8)
                        return false;

                    //Kanal
                    channel = line.Substring(6, 2).Trim();

                    //Zeit
                    if (line.Length < 23)
                        return false;

                    ChannelTypes channelTyp;
                    // '1' is Regular, '5' is Manually and '9' is Memory. The remaining kinds ('3',
                    // '0', 'M', '+') are all marked Duplicated.
                    switch (line.Substring(0, 1))
                    {
                        case "1":
                            channelTyp = ChannelTypes.Regular;
                            break;
                        case "5":
                            channelTyp = ChannelTypes.Manually;
                            break;
                        case "9":
                            channelTyp = ChannelTypes.Memory;
                            break;
                        default:
                            channelTyp = ChannelTypes.Duplicated;
                            break;
                    }
                    flanke = (line.Substring(8, 1) == "F");

                    timing.OnChannel(new ChannelEventArgs(line, bib)
                    {
                        Channel = channel,
                        Time = Timy.ParseTimeOfDay(line.Substring(10, 13).TrimEnd(), true),
                        ChannelType = channelTyp,
                        Flanke = flanke
                    });
                    return true;

                default:
                    return false;
            }
        }
    }



    /*
     01/JIM 1 11.10.18 08:42:17.9216     1.0000s
112+129      11.10.18 08:42:18.0480     1.1264s
     */
    public class TimyStopwatch
    {
        /// <summary>
        /// Handles several line shapes in sequence. A line starting with '4' is a finish and one
        /// starting with "Z0+" is a start. Channel-style lines whose code starts with 'c' or is
        /// ZEI, ERR or M5 become channel events. The CS/CF, DF and DS codes in columns 6–7 become
        /// finish and marathon events.
        /// </summary>
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 5)
                return false;

            //2. Zeile
            var parsedBibfinished = int.TryParse(line.Substring(1, 4).Trim(), out var bibFinished);

            // bibFinished is parsed from columns 1–4 for every line and is reused by all of the
            // event branches below.
            if (!parsedBibfinished)
                bibFinished = 0;

            if (line.StartsWith("4"))
            {
                timing.OnBibFinished(bibFinished, StageTypes.Finish);
                return true;
            }
            if (line.StartsWith("Z0+"))
            {
                timing.OnBibFinished(bibFinished, StageTypes.Start);
                return true;
            }

            //3. Zeile
            if (line.Length < 10)
                return false;

            var cl = line.Substring(6, 2);
            var cl2 = line.Substring(6, 3);
            // ZEI, ERR and M5 codes are widened to three characters, so "M5" becomes the
            // three-character value from columns 6–8.
            if (cl2 == "ZEI" || cl2 == "ERR" || cl == "M5")
                cl = cl2;

            // CS and CF also start with 'C', so they pass this test. When column 0 is one of the
            // listed characters the method returns here, and it reaches the CS/CF finish check
            // below only for other column-0 characters.
            if (cl.Substring(0, 1).ToLower() == "c" || cl == "ZEI" || cl == "ERR" || cl.Substring(0, 2) == "M5")
            {
                var bib = line.Substring(0, 1);

                switch (bib)
                {
                    case "4":
                    case "9":
                    case "5":
                    case "c":
                    case "3":
                    case "0":
                    case "M":
                    case "+":
                        if (!int.TryParse(line.Substring(1, 4).Trim(), out var bibNo))
                            bibNo = 0;

                        // Memory impulses carry no bib.
                        if (line.Substring(0, 1) == "9")
                            bibNo = 0;

                        var channelTyp = ChannelTypes.Regular;
                        var bibs = line.Substring(0, 1);
                        switch (bibs)
                        {
                            case "0":
                            case "M":
                            case "+":
                                channelTyp = ChannelTypes.Regular;
                                break;
                            case "9":
                                channelTyp = ChannelTypes.Memory;
                                break;
                            case "5":
                                channelTyp = ChannelTypes.Manually;
                                break;
                            case "c":
                                channelTyp = ChannelTypes.Deleted;
                                break;
                            case "3":
                                channelTyp = ChannelTypes.Duplicated;
                                break;
                            default:
                                break;
                        }

                        // The time is read from column 10, at most 13 characters, and shorter when
                        // the line ends first. This branch returns false after raising the event.
                        timing.OnChannel(new ChannelEventArgs(line, bibNo)
                        {
                            Channel = cl,
                            Time = Timy.ParseTimeOfDay(line.Substring(10, Math.Min(13, line.Length - 10)), true),
                            ChannelType = channelTyp
                        });
                        return false;
                }
            }

            if (line.Length < 23)
                return false;

            // Lines whose column 0 is 'c' or '3' are excluded from the finish and marathon events.
            if (line.Substring(6, 2) == "CS" || line.Substring(6, 2) == "CF")
            {
                if (line.Substring(0, 1) != "c" && line.Substring(0, 1) != "3")
                {
                    timing.OnBibFinished(bibFinished, Timy.ParseTimeOfDay(line.Substring(10, 13), false));
                }
            }

            if (line.Substring(6, 2) == "DF" && line.Substring(0, 1) != "c" && line.Substring(0, 1) != "3")
                timing.OnMarathonHundredTenKm(bibFinished, Timy.ParseTimeOfDay(line.Substring(10, 13), false));

            if (line.Substring(6, 2) == "DS" && line.Substring(0, 1) != "c" && line.Substring(0, 1) != "3")
                timing.OnMarathonZero(bibFinished, Timy.ParseTimeOfDay(line.Substring(10, 13), false));


            // DF raises a delayed bib whatever column 0 is, so a DF line can raise both this event
            // and the hundred-ten-km event above.
            if (line.Substring(6, 2) == "DF")
                timing.OnDelayedBib(bibFinished, Timy.ParseTimeOfDay(line.Substring(10, 13), false));

            return false;
        }
    }

    /*
         1 TT  0.10
 1 1 17:55:30.47 LE2               0.12
*/
    public class TimyTrackTimer
    {
        /// <summary>
        /// Holds the time of the most recent "LC" line. It is public and static, so it stays until
        /// the next LC line. Lines before any LC line are offset by a default Time.
        /// </summary>
        public static Time currentStart = new Time();

        /// <summary>
        /// Handles only lines longer than 25 characters whose column 0 is '1' or '3'. It reads the
        /// bib from columns 1–4, the channel from columns 6–7, the time from columns 10–22 and the
        /// group from columns 24–25.
        /// </summary>
        public static bool ParseLine(TimingEvents timing, string line)
        {
            var li = line.Length;

            if (li <= 25)
                return false;

            //2. Zeile
            if (line.Substring(0, 1) == "1" || line.Substring(0, 1) == "3")
            {
                // int.Parse is used here, so columns 1–4 must be numeric for this branch.
                int bibNo = int.Parse(line.Substring(1, 4));
                string num = line.Substring(6, 2);
                Time mainTime = Timy.ParseTimeOfDay(line.Substring(10, 13).TrimEnd(), true);
                int groupNumber = 0;
                // An unparsable group leaves groupNumber at 0.
                int.TryParse(line.Substring(24, 2), out groupNumber);

                var time = mainTime;

                // An "LC" line resets the reference start. It raises only the uppercase event,
                // with its own time.
                if (line.Substring(6, 2) == "LC")
                {
                    currentStart = mainTime;
                }
                else
                {
                    // Other channels first raise a lowercase event with the raw time. They then
                    // raise an uppercase event whose time is the raw time combined with
                    // currentStart through Time's + operator. Runtime keeps the raw time in both
                    // events.
                    timing.OnChannel(new ChannelEventArgs(line, bibNo)
                    {
                        Channel = num.ToLower(),
                        Time = mainTime,
                        Group = groupNumber,
                        Runtime = mainTime,
                        ChannelType = ChannelTypes.Regular
                    });

                    time = time + currentStart;
                }

                timing.OnChannel(new ChannelEventArgs(line, bibNo)
                {
                    Channel = num.ToUpper(),
                    Time = time,
                    Group = groupNumber,
                    Runtime = mainTime,
                    ChannelType = ChannelTypes.Regular
                });

                return true;
            }

            return false;
        }
    }
}

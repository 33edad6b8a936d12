/*
 * Decodes one line from a timing device into stage, course, channel, speed, status and video
 * events on TimingEvents. The first character selects the record kind and chars 1-4 usually hold
 * the bib; some kinds end parsing early, while others fall through several checks, so one S line
 * can raise both a speed event and a status event. Status codes are compared against lookup tables
 * built once from StringResources. The return value is true only when a T, Z, status or video
 * branch handled the line.
 */
using System;
using evdaro.Communication;
using evdaro.Communication.Timing.AlgeChannel;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
    public class Mt1
    {
        public const string QueryDeviceNrCommand = "DEVNR?";
        public const string QueryDeviceNrResponse = "DEVNR";

        /// <summary>
        /// Codes compared with chars 5-8 of S and Q lines; any match raises OnBibFinished.
        /// </summary>
        private static readonly string[] finishCodes = new string[]
        {
            StringResources.LookupString(39921),
            StringResources.LookupString(39926),
            StringResources.LookupString(39931),
            StringResources.LookupString(39904),
            StringResources.LookupString(39954),
            StringResources.LookupString(39962),
            StringResources.LookupString(39938),
            StringResources.LookupString(39943)
        };
        /// <summary>
        /// Codes at chars 5-8 that raise OnCheckpoint instead.
        /// </summary>
        private static readonly string[] checkpointCodes = new string[]
        {
            StringResources.LookupString(39948),
            StringResources.LookupString(39985),
            StringResources.LookupString(39990)
        };
        /// <summary>
        /// Codes at chars 5-8 that raise OnFalseStart.
        /// </summary>
        private static readonly string[] falseStartCodes = new string[]
        {
            StringResources.LookupString(40303),
            StringResources.LookupString(40340)
        };

        public static bool ParseLine(TimingEvents timing, string line)
        {
            // Carriage returns are removed first so length checks and column offsets ignore the
            // line end.
            line = line.Replace("\x0D", "");
            if (line.Length < 2)
            {
                return false;
            }
            int nr;

     

            if(line.Length < 5)
            {
                return false;
            }

            // A non-numeric bib field gives bib 0 rather than rejecting the line, since T and Z
            // records still need handling.
            if (!int.TryParse(line.Substring(1, 4), out nr))
            {
                nr = 0;
            }
            if (line.Substring(0, 1) == "T")
            {
                if (line.Length > 5)
                {
                    // The sixth character selects a course (r red, b blue, d left); any other
                    // letter raises a plain finish stage event.
                    var subCh = line.Substring(5, 1);
                    switch (subCh)
                    {
                        case "r":
                            timing.OnChannelCourse(nr, Courses.Red, evdaro.Communication.Timing.AlgeChannel.StageTypes.Finish);
                            break;
                        case "b":
                            timing.OnChannelCourse(nr, Courses.Blue, evdaro.Communication.Timing.AlgeChannel.StageTypes.Finish);
                            break;
                        case "d":
                            timing.OnChannelCourse(nr, Courses.Left, evdaro.Communication.Timing.AlgeChannel.StageTypes.Finish);
                            break;
                        default:
                            timing.OnChannelStage(nr, evdaro.Communication.Timing.AlgeChannel.StageTypes.Finish);
                            break;
                    }
                }
                else
                {
                    timing.OnChannelStage(nr, evdaro.Communication.Timing.AlgeChannel.StageTypes.Finish);
                }
                return true;
            }
            else if (line.Substring(0, 1) == "Z")
            {
                timing.OnChannelStage(nr, evdaro.Communication.Timing.AlgeChannel.StageTypes.Start);
                return true;
            }
            else if (line.Substring(0, 1) == "A" || line.Substring(0, 1) == "S" ||line.Substring(0, 1) == "d")
            {
                // A, S and d records get bib 0 from here on, so speed and status events from S
                // lines carry 0; the video check below parses chars 1-4 again.
                nr = 0;
            }

            if (line.Length < 7)
            {
                return false;
            }

            if (line.Substring(6, 1).ToLower() == "r")
            {
                // Channel records need 23 characters because the time field is chars 10-22.
                if (line.Length < 23) return false;
                ChannelTypes et = ChannelTypes.Regular;
                // The first character sets the channel type; a letter not listed leaves it
                // Regular.
                switch (line.Substring(0, 1))
                {
                    case "r":
                        et = ChannelTypes.Regular;
                        break;
                    case "A":
                        et = ChannelTypes.Memory;
                        break;
                    case "Q":
                        et = ChannelTypes.Manually;
                        break;
                    case "O":
                    case "E":
                        et = ChannelTypes.Deleted;
                        break;
                    case "W":
                    case "S":
                        et = ChannelTypes.Duplicated;
                        break;
                    case "d":
                        et = ChannelTypes.Blocked;
                        break;

                }


                // Channel is the two characters at 6-7, for example r followed by a digit.
                timing.OnChannel(new ChannelEventArgs(line, nr) { Channel = line.Substring(6, 2), Time = new Time(line.Substring(10, 13)), ChannelType = et });

                // This path returns false even though OnChannel has already fired.
                return false;
            }
            else if (line.Substring(0, 1) == "S")
            {

                // Speed lines name a unit at chars 6-8; the value starts at char 13 and is at most
                // 8 characters long.
                if (line.Length >= 13 && (line.Substring(6, 3) == "m/s" || line.Substring(6, 3) == "km/" || line.Substring(6, 3) == "mph"))
                {
                    SpeedEventArgs e = new SpeedEventArgs(nr, line.Substring(6, 3));
                    decimal tmp;
                    tmp = 0;
                    // The dot is swapped for the current culture's decimal separator because
                    // TryParse uses the current culture; on failure the speed is 0, for example
                    // "12.5" reads as 12,5 under a comma culture.
                    decimal.TryParse(line.Substring(13, Math.Min(8, line.Length - 13)).Replace(".", System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), out tmp);
                    e.Speed = tmp;
                    timing.OnSpeed(e);
                }
            }
            // No return above, so an S line that already raised a speed event is still checked
            // against the status codes.
            if (line.Substring(0, 1) == "S" || line.Substring(0, 1) == "Q")
            {
                string str = line.Substring(5, 4);
                if (Array.IndexOf(finishCodes, str) >= 0)
                {
                    timing.OnBibFinished(nr, new Time(line.Substring(10, 12), false)); return true;
                }
                if (Array.IndexOf(checkpointCodes, str) >= 0)
                {
                    timing.OnCheckpoint(nr, new Time(line.Substring(10, 12), false)); return true;
                }
                if (str == StringResources.LookupString(39970))
                {
                    timing.OnError(nr, new Time(line.Substring(10, 12), false)); return true;
                }
                if (str == StringResources.LookupString(40221))
                {
                    timing.OnFault(nr, new Time(line.Substring(10, 12), false)); return true;
                }
                if (Array.IndexOf(falseStartCodes, str) >= 0)
                {
                    timing.OnFalseStart(nr, new Time(line.Substring(10, 12), false)); return true;
                }
            }
            if (line.Substring(6, 2) == StringResources.LookupString(40345) || line.Substring(6, 2) == StringResources.LookupString(40348))
            {
                // The bib is parsed again here because A, S and d lines reset it to 0; a
                // non-numeric field skips the event and the method returns false.
                if (int.TryParse(line.Substring(1, 4), out nr))
                {
                    // The video time uses 11 characters, one fewer than the status times above.
                    timing.OnVideoWarning(nr, new Time(line.Substring(10, 11), false)); return true;
                }
            }
            return false;
        }
    }
}

/*
 * Formats dates and time spans for templates. The main piece is a custom race-result format that
 * prints elapsed times such as 1:02:03.4. FormatRaceResult first scans the format with the regexes
 * to learn which units it mentions. It folds any unit that is absent into the next smaller one,
 * and the percent sign optionally wraps the largest unit shown. It then walks the format one
 * character at a time, and ParseRepeatPattern groups runs of the same letter into tokens. An
 * uppercase token whose value is zero can hide itself and the literal text that follows it.
 */
using Scriban.Functions;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace evdaro.Scriban.Functions
{
    public class DateTimeFunctions : global::Scriban.Functions.DateTimeFunctions
    {
        public static DateTime Now() { return DateTime.Now; }

        public static string Format(DateTimeOffset? dateTime, string format, System.Globalization.CultureInfo ci = null)
        {
            if (ci == null) ci = BaseFunctions.GetDefaultCultureInfo();
            return dateTime?.ToString(format, ci) ?? "";
        }
        
        public static string Format(DateTime? dateTime, string format, System.Globalization.CultureInfo ci = null)
        {
            if (ci == null) ci = BaseFunctions.GetDefaultCultureInfo();
            return dateTime?.ToString(format, ci) ?? "";
        }

        /// <summary>
        /// Each regex ignores case and skips a letter directly after a backslash. Because the unit
        /// patterns use *, they also match empty strings, which RaceResultFormatContains ignores.
        /// </summary>
        private static Regex _minusRegex = new Regex(@"(?<!\\)[-+]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex _removeUnitRegex = new Regex(@"\%", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex _daysRegex = new Regex(@"(?<!\\)d*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex _hoursRegex = new Regex(@"(?<!\\)h*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex _minutesRegex = new Regex(@"(?<!\\)m*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex _secondsRegex = new Regex(@"(?<!\\)s*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex _fractionsRegex = new Regex(@"(?<!\\)k*", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Token rules: a lowercase token always prints. A single uppercase letter or a doubled one
        /// (D, H, MM, SS, GG and so on) prints nothing when its value is zero. A mixed pair such as
        /// Dd prints without a leading zero. The valueIsZero flag then drops escaped and literal
        /// characters until another token prints. Example: 0h 5m 3s with "HH:mm:ss" hides HH and
        /// its colon and gives "05:03". Runs with no matching branch, such as a single m, print
        /// nothing but are still consumed.
        /// </summary>
        public static string FormatRaceResult(TimeSpan time, string raceResultFormat)
        {
            StringBuilder builder = new StringBuilder();
            bool valueIsZero = false;
            string repeatBuffer = "";

            bool minusFormatUsed = RaceResultFormatContains(raceResultFormat, _minusRegex);
            bool removeUnitFormatUsed = RaceResultFormatContains(raceResultFormat, _removeUnitRegex);
            bool dayFormatUsed = RaceResultFormatContains(raceResultFormat, _daysRegex);
            bool hourFormatUsed = RaceResultFormatContains(raceResultFormat, _hoursRegex);
            bool minutesFormatUsed = RaceResultFormatContains(raceResultFormat, _minutesRegex);
            bool secondsFormatUsed = RaceResultFormatContains(raceResultFormat, _secondsRegex);
            bool fractionsFormatUsed = RaceResultFormatContains(raceResultFormat, _fractionsRegex);

            // All parts are taken as absolute values. The sign is printed only through the - and +
            // tokens.
            int days = Math.Abs(time.Days);
            int hours = Math.Abs(time.Hours);
            int minutes = Math.Abs(time.Minutes);
            int seconds = Math.Abs(time.Seconds);
            int fractions = Math.Abs(time.Milliseconds);


            bool timespanLowerThanZero = (time.Ticks < 0);

            // A negative time yields an empty string unless the format asks for a sign ("-" or "+").
            if (timespanLowerThanZero == true && minusFormatUsed == false) return "";


            // A unit absent from the format is carried into the next smaller one, and the carry
            // chains down. Example: 1h 2m 3s with "mm:ss" gives minutes = 2 + 60 = 62 and the text
            // "62:03". The hours variable keeps 1, which the MM, SS and am/pm checks still read.
            if (dayFormatUsed == false) hours += days * 24;
            if (hourFormatUsed == false) minutes += hours * 60;
            if (minutesFormatUsed == false) seconds += minutes * 60;

            // Apply unit
            if (removeUnitFormatUsed == true)
            {
                // The percent sign wraps only the largest unit present back into its normal range.
                // Example: 26h with "%hh:mm" prints 02 rather than 26.
                if (dayFormatUsed == false && hourFormatUsed == true) hours = hours % 24;

                if (dayFormatUsed == false && hourFormatUsed == false && minutesFormatUsed == true) minutes = minutes % 60;

                if (dayFormatUsed == false && hourFormatUsed == false && minutesFormatUsed == false && secondsFormatUsed == true) seconds = seconds % 60;
            }

            // Gives a 12-hour clock value: hours 12 gives 12, 13 gives 1, and 0 or 24 gives 0.
            int hour12 = (hours % 24 == 12) ? 12 : hours % 12;
            

            int i = 0;

            while (i < raceResultFormat.Length)
            {
                char c = raceResultFormat[i];

                switch (c)
                {
                    // The escaped character is copied as it is and both characters are consumed.
                    // It is suppressed while a hidden zero token is in effect.
                    case '\\':
                        if (valueIsZero == false)
                        {
                            c = raceResultFormat[i + 1];
                            builder.Append(c);
                        }
                        i += 2;
                        break;

                    // Prints a minus sign only for negative times. For a positive time the - token
                    // prints nothing.
                    case '-':
                        i++;
                        if (timespanLowerThanZero == true) builder.Append("-");
                        break;

                    case '+':
                        i++;
                        if (timespanLowerThanZero == true) builder.Append("-");
                        else builder.Append("+");
                        break;


                    case 'D':
                    case 'd':
                        // ParseRepeatPattern returns at least the current character. Adding its
                        // length to i therefore always moves the loop forward.
                        repeatBuffer = ParseRepeatPattern(raceResultFormat, i, c, 'd', 'D');
                        if (repeatBuffer == "d")
                        {
                            builder.Append($"{days:#0}");
                            valueIsZero = false;
                        }
                        else if (repeatBuffer == "D")
                        {
                            if (days > 0)
                            {
                                builder.Append($"{days:#0}");
                                valueIsZero = false;
                            }
                            else valueIsZero = true;
                        }
                        else if (repeatBuffer == "dd")
                        {
                            builder.Append($"{days:00}");
                            valueIsZero = false;
                        }
                        else if (repeatBuffer == "DD")
                        {
                            if (days > 0)
                            {
                                // The ## format prints no leading zero; for example, 5 gives "5".
                                // This branch runs only when the value is above zero, so it never
                                // prints an empty string.
                                builder.Append($"{days:##}");
                                valueIsZero = false;
                            }
                            else valueIsZero = true;
                        }
                        else if (repeatBuffer == "Dd")
                        {
                            builder.Append($"{days:#0}");
                            valueIsZero = false;
                        }
                        i += repeatBuffer.Length;
                        break;

                    case 'H':
                    case 'h':
                        repeatBuffer = ParseRepeatPattern(raceResultFormat, i, c, 'h', 'H');
                        if (repeatBuffer == "h")
                        {
                            builder.Append($"{hours:#0}");
                            valueIsZero = false;
                        }
                        else if (repeatBuffer == "H")
                        {
                            if (hours > 0)
                            {
                                builder.Append($"{hours:#0}");
                                valueIsZero = false;
                            }
                            else valueIsZero = true;
                        }
                        else if (repeatBuffer == "hh")
                        {
                            builder.Append($"{hours:00}");
                            valueIsZero = false;
                        }
                        else if (repeatBuffer == "HH")
                        {
                            if (hours > 0)
                            {
                                builder.Append($"{hours:##}");
                                valueIsZero = false;
                            }
                            else valueIsZero = true;
                        }
                        else if (repeatBuffer == "Hh")
                        {
                            builder.Append($"{hours:#0}");
                            valueIsZero = false;
                        }
                        i += repeatBuffer.Length;
                        break;

                    case 'M':
                    case 'm':
                        repeatBuffer = ParseRepeatPattern(raceResultFormat, i, c, 'm', 'M');
                        if (repeatBuffer == "mm")
                        {
                            builder.Append($"{minutes:00}");
                            valueIsZero = false;
                        }
                        else if (repeatBuffer == "MM")
                        {
                            // MM is padded to two digits when a larger unit is non-zero, so 1h 5m
                            // gives "05". With no larger unit it prints unpadded, and at zero it
                            // is hidden.
                            if (days > 0 || hours > 0)
                            {
                                builder.Append($"{minutes:00}");
                                valueIsZero = false;
                            }
                            else if (minutes > 0)
                            {
                                builder.Append($"{minutes:##}");
                                valueIsZero = false;
                            }
                            else
                            {
                                valueIsZero = true;
                            }
                        }
                        else if (repeatBuffer == "Mm")
                        {
                            if (days > 0 || hours > 0)
                            {
                                builder.Append($"{minutes:00}");
                            }
                            else
                            {
                                builder.Append($"{minutes:#0}");
                            }
                            valueIsZero = false;
                        };
                        i += repeatBuffer.Length;
                        break;

                    case 'S':
                    case 's':
                        repeatBuffer = ParseRepeatPattern(raceResultFormat, i, c, 's', 'S');
                        if (repeatBuffer == "ss")
                        {
                            builder.Append($"{seconds:00}");
                            valueIsZero = false;
                        }
                        else if (repeatBuffer == "SS")
                        {
                            if (days > 0 || hours > 0 || minutes > 0)
                            {
                                builder.Append($"{seconds:00}");
                                valueIsZero = false;
                            }
                            else if (seconds > 0)
                            {
                                builder.Append($"{seconds:##}");
                                valueIsZero = false;
                            }
                            else
                            {
                                valueIsZero = true;
                            }

                        }
                        else if (repeatBuffer == "Ss" || repeatBuffer == "s" || repeatBuffer == "S")
                        {
                            if (days > 0 || hours > 0 || minutes > 0)
                            {
                                builder.Append($"{seconds:00}");
                            }
                            else
                            {
                                builder.Append($"{seconds:#0}");
                            }
                            valueIsZero = false;
                        }

                        i += repeatBuffer.Length;
                        break;

                    //fractions
                    case 'k':
                        // Takes the first n digits of the three-digit milliseconds. For example,
                        // 45 ms gives "045", so k prints "0" and kk prints "04". Only lowercase k
                        // is a token, and uppercase K falls to the default literal case.
                        repeatBuffer = ParseRepeatPattern(raceResultFormat, i, c, 'k');
                        builder.Append(fractions.ToString("000").Substring(0, repeatBuffer.Length));
                        i += repeatBuffer.Length;
                        break;


                    //'am / pm designator'
                    case 'a':
                        // The designator is based on hours after any carry from days. Without a
                        // day token, 26 hours counts as 02 and prints am.
                        builder.Append((hours % 24 >= 12) ? "pm" : "am");
                        i += 1;
                        break;

                    //'AM / PM designator'
                    case 'A':
                        builder.Append((hours % 24 >= 12) ? "PM" : "AM");
                        i += 1;
                        break;

                    // The percent sign only switches on unit wrapping above and prints nothing
                    // itself.
                    case '%':
                        i += 1;
                        break;

                    //'standard 12 hours format'
                    case 'G':
                    case 'g':
                        repeatBuffer = ParseRepeatPattern(raceResultFormat, i, c, 'g', 'G');
                        if (repeatBuffer == "gg")
                        {
                            // This format string begins with a space, which numeric formatting
                            // copies as a literal. For example, 5 gives " 05".
                            builder.Append($"{hour12: 00}");
                            valueIsZero = false;
                        }
                        else if (repeatBuffer == "GG")
                        {
                            if (hour12 > 0)
                            {
                                builder.Append($"{hour12:##}");
                                valueIsZero = false;
                            }
                            else valueIsZero = true;
                        }
                        else if (repeatBuffer == "Gg")
                        {
                            builder.Append($"{hour12:#0}");
                            valueIsZero = false;
                        }
                        i += repeatBuffer.Length;
                        break;


                    default:
                        i++;
                        if (valueIsZero == false)
                            builder.Append(c);
                        break;
                }
            }

            return builder.ToString();

        }

        /// <summary>
        /// Returns true only if the regex finds a non-empty match. This skips the empty matches
        /// that the * patterns produce at every position.
        /// </summary>
        private static bool RaceResultFormatContains(string format, Regex regex)
        {
            foreach(Match match in regex.Matches(format))
            {
                if (match.Success && match.Value != null && match.Value != "") return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the run that starts at pos and goes on while the following characters are among
        /// patternChars. The character at pos counts even if it is not listed. Example: "HH:mm" at
        /// pos 0 with h and H gives "HH".
        /// </summary>
        internal static string ParseRepeatPattern(string format, int pos, char patternChar, params char[] patternChars)
        {
            int strLen = format.Length;
            int index;


            for (index = pos + 1; index < strLen; ++index)
            {
                if (!patternChars.Contains(format[index]))
                    break;
            }

            int num = index - pos;
            return format.Substring(pos, num);
        }
    }
}

/*
 * Parses loosely typed values into TimeSpan and formats, adds and subtracts nullable time spans
 * for templates. Strings have commas turned into dots and are parsed by Time. Dates keep only
 * their time of day, and numbers count as seconds. The BaseFunctions helpers and FormatRaceResult
 * both go through this class.
 */
using evdaro.Assorted;
using evdaro.Competition;
using System;
using System.Globalization;

namespace evdaro.Scriban.Functions
{
    public class TimeSpanFunctions : global::Scriban.Functions.TimeSpanFunctions
    {
        public static TimeSpan? ParseTimeOfDay(object obj)
        {
            if (obj is string str)
            {
                str = str.Replace(",", ".");
                // Passes true where ParseRuntime and Parse pass false. Non-string values are
                // handled the same way as in Parse.
                Time time = new Time(str, true);
                return time.ToTimeSpan();
            }

            return Parse(obj);
        }

        public static TimeSpan? ParseRuntime(object obj)
        {
            if (obj is string str)
            {
                str = str.Replace(",", ".");
                Time time = new Time(str, false);
                return time.ToTimeSpan();
            }

            return Parse(obj);
        }

        public static TimeSpan? Parse(object obj)
        {
            if (obj is DateTime dt) return dt.TimeOfDay;
            if (obj is DateTimeOffset dto) return dto.TimeOfDay;
            if (obj is TimeSpan ts) return ts;
            if (obj is string str)
            {
                str = str.Replace(",", ".");
                Time time = new Time(str, false);
                return time.ToTimeSpan();
            }
            // Numbers count as seconds, so 90 gives 00:01:30.
            if (obj is int ii) return TimeSpan.FromSeconds(ii);
            if (obj is long ll) return TimeSpan.FromSeconds(ll);
            if (obj is double dd) return TimeSpan.FromSeconds(dd);

            return null;
        }

        public static TimeSpan Now()
        {
            return DateTime.Now.TimeOfDay;
        }

        public static string FormatRuntime(TimeSpan timespan, Precision precision)
        {
            return timespan.ToRuntimeString(precision);
        }

        /// <summary>
        /// The colons and dots are escaped because TimeSpan custom formats reject unescaped
        /// literals. H is lowered to h, so a date-style "HH:mm" works the same as "hh:mm".
        /// </summary>
        public static string Format(TimeSpan? ts, string format, System.Globalization.CultureInfo ci = null)
        {
            if (ci == null) ci = BaseFunctions.GetDefaultCultureInfo();
            if (ts == null || format == null) return "";

            format = format.Replace(":", "\\:");
            format = format.Replace(".", "\\.");
            format = format.Replace("H", "h");
            return ts.Value.ToString(format, ci);
        }

        public static string FormatRaceResult(TimeSpan? ts, string raceResultFormat)
        {
            if (ts == null) return "";
            return DateTimeFunctions.FormatRaceResult(ts.Value, raceResultFormat);
        }

        /// <summary>
        /// A null operand counts as zero: Add(null, b) gives b, and two nulls give TimeSpan.Zero.
        /// </summary>
        public static TimeSpan Add(TimeSpan? a, TimeSpan? b)
        {
            if (a != null && b != null) return a.Value + b.Value;
            if (a != null) return a.Value;
            if (b != null) return b.Value;
            return TimeSpan.Zero;
        }

        public static TimeSpan Subtract(TimeSpan? a, TimeSpan? b)
        {
            if (a != null && b != null) return a.Value - b.Value;
            if (a != null) return a.Value;
            // With only b present the result is -b, the same as 0 - b.
            if (b != null) return TimeSpan.FromTicks(b.Value.Ticks * -1);
            return TimeSpan.Zero;
        }
    }
}

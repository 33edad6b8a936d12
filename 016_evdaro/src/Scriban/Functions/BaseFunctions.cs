/*
 * Top-level template helpers that turn loosely typed values (strings, numbers, dates, time spans)
 * into formatted text or numbers. Each one hands the work to the typed helpers in
 * DateTimeFunctions, TimeSpanFunctions and StringFunctions. The formatting methods never throw: an
 * exception comes back as its message text, and a value of a type they don't handle comes back
 * through ToString.
 */
using evdaro.Assorted;
using evdaro.Competition;
using Scriban.Functions;
using System;

namespace evdaro.Scriban.Functions
{
    public class BaseFunctions : global::Scriban.Runtime.ScriptObject
    {
        public static string TrimPad(string text, int length, StringExtensions.enumAlignment alignment = StringExtensions.enumAlignment.Left)
        {
            return text.Trim(length, alignment);
        }

        /// <summary>
        /// Strings and numbers first go through ToTimeSpan, where numbers count as seconds. A
        /// non-null result is boxed as a plain TimeSpan, so the TimeSpan branch below matches it. A
        /// null result leaves obj null, and the method returns "".
        /// </summary>
        public static string FormatRaceResult(object obj, string raceResultFormat)
        {
            try
            {
                // Each test runs on the value the previous line left in obj. Once obj is a
                // TimeSpan, none of the later numeric tests match.
                if (obj is string ss) obj = ToTimeSpan(ss);
                if (obj is int ii) obj = ToTimeSpan(ii);
                if (obj is long ll) obj = ToTimeSpan(ll);
                if (obj is double dd) obj = ToTimeSpan(dd);

                if (obj is DateTime dt) return DateTimeFunctions.FormatRaceResult(dt.TimeOfDay, raceResultFormat);
                if (obj is TimeSpan ts) return DateTimeFunctions.FormatRaceResult(ts, raceResultFormat);
                if (obj is DateTimeOffset dto) return DateTimeFunctions.FormatRaceResult(dto.TimeOfDay, raceResultFormat);
            }
            catch (Exception exc)
            {
                return exc.Message;
            }

            return obj?.ToString() ?? "";
        }

        /// <summary>
        /// An empty culture name leaves ci null. The date and time-span formatters then use the
        /// current culture, and the numeric ToString calls do the same because they get a null
        /// provider. Types not tested here, such as long, fall through to ToString.
        /// </summary>
        public static string Format(object obj, string format, string cultureInfoName = null)
        {
            System.Globalization.CultureInfo ci = null;
            
            try
            {
                // An unknown culture name throws here, and the catch returns the exception message
                // as the output.
                ci = (cultureInfoName.IsNotNullOrEmpty() ? new System.Globalization.CultureInfo(cultureInfoName) : null);

                if (obj is DateTime dt)
                    return DateTimeFunctions.Format(dt, format, ci);
                if (obj is DateTimeOffset dto)
                    return DateTimeFunctions.Format(dto, format, ci);
                if (obj is TimeSpan ts)
                    return TimeSpanFunctions.Format(ts, format, ci);
                if (obj is int pi)
                    return pi.ToString(format, ci);
                if (obj is double pd)
                    return pd.ToString(format, ci);
                if (obj is decimal pm)
                    return pm.ToString(format, ci);
            }
            catch(Exception exc)
            {
                return exc.Message;
            }

            return obj?.ToString() ?? "";
        }

        public static string FormatRuntime(TimeSpan timespan, Precision precision)
        {
            return TimeSpanFunctions.FormatRuntime(timespan, precision);
        }

        public static TimeSpan? ToTimeSpan(object obj)
        {
            return TimeSpanFunctions.Parse(obj);
        }

        /// <summary>
        /// Same as ToNumber. For a time value, that number is its total seconds.
        /// </summary>
        public static double? ToSeconds(object obj)
        {
            return ToNumber(obj);
        }

        /// <summary>
        /// Dates count only their time of day. For example, a DateTime at 01:02:03 gives 3723.
        /// Strings have commas turned into dots and are parsed by Time before being converted to
        /// seconds. Any other type gives null.
        /// </summary>
        public static double? ToNumber(object obj)
        {
            if (obj is DateTime dt) return (dt.TimeOfDay).TotalSeconds;
            if (obj is DateTimeOffset dto) return (dto.TimeOfDay).TotalSeconds;
            if (obj is TimeSpan ts) return (ts).TotalSeconds;
            if (obj is string ss)
            {
                ss = ss.Replace(",", ".");
                Time t = new Time(ss, false);
                // This ends up as ToNumber with a TimeSpan, which returns its TotalSeconds.
                return ToSeconds(t.ToTimeSpan());
            }

            if (obj is int ii) return ii;
            if (obj is long ll) return ll;
            if (obj is double dd) return dd;

            return null;
        }

        public static string RemoveAccents(string str)
        {
            return StringFunctions.RemoveAccents(str);
        }

        public static System.Globalization.CultureInfo GetDefaultCultureInfo()
        {
            return System.Globalization.CultureInfo.CurrentCulture;
        }
    }

    /// <summary>
    /// Holds the result of an HTTP call. IsValid is true only for status 200, so any other 2xx code
    /// counts as invalid.
    /// </summary>
    public class HttpResponse
    {
        public string Url { get; set; }
        public object Response { get; set; }
        public int StatusCode { get; set; }
        public bool IsValid { get { return StatusCode == 200; } }
    }
}

using System;
using System.Collections.Generic;
using evdaro.Competition;

namespace evdaro.Assorted
{
    public static class ListExtensions
    {
        /// <summary>
        /// The item after (or before) current; the first (or last) when current is not in the
        /// list. At the end it wraps round when wrap is set, otherwise it stays on current.
        /// </summary>
        public static T NextOrPreviousPrimitive<T>(this List<T> list, T current, bool next, bool wrap)
        {
            if (list.Count == 0)
                return default(T);
            int index = list.IndexOf(current);
            if (index < 0)
                return next ? list[0] : list[list.Count - 1];
            index += next ? 1 : -1;
            if (index < 0 || index >= list.Count)
            {
                if (!wrap)
                    return current;
                index = next ? 0 : list.Count - 1;
            }
            return list[index];
        }
    }

    public static class NumberExtensions
    {
        /// <summary>
        /// English ordinal: 1st, 2nd, 3rd, 4th, 11th, 12th, 13th, 21st ...
        /// </summary>
        public static string GetOrdinalString(this int number)
        {
            int lastTwo = Math.Abs(number) % 100;
            int last = lastTwo % 10;
            string suffix = lastTwo >= 11 && lastTwo <= 13 ? "th" : last == 1 ? "st" : last == 2 ? "nd" : last == 3 ? "rd" : "th";
            return number + suffix;
        }
    }

    public static class TimeSpanExtensions
    {
        public static string ToRuntimeString(this TimeSpan timespan, Precision precision)
        {
            return Time.FromTimeSpan(timespan).ToRuntime(precision);
        }
    }

    /// <summary>
    /// Versions written as "major.minor.*" hold the build date: the build number counts days since
    /// 1 January 2000.
    /// </summary>
    public static class VersionExtensions
    {
        public static string GetFormattedVersionString(this Version version)
        {
            return version.Major + "." + version.Minor + "." + version.Build;
        }

        public static bool HasCompilationDate(this Version version)
        {
            return version.Build > 0 && version.Revision > 0;
        }

        public static DateTime GetCompilationDate(this Version version)
        {
            return new DateTime(2000, 1, 1).AddDays(version.Build).AddSeconds(version.Revision * 2);
        }
    }
}

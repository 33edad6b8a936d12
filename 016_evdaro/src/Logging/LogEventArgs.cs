/*
 * Carries one log entry from Logging to its listeners: a timestamp, a type, a category, the text,
 * an optional exception and a tag. TextString adds the exception's combined string in parentheses,
 * and ToString and ToLongString build display lines from it. TimeWithinText finds the first time
 * of day inside the text and parses it into a Time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.Competition;
using System.Text.RegularExpressions;
using evdaro.Assorted;

namespace evdaro.Logging
{
    public class LogEventArgs : EventArgs
    {
        #region Static
        /// <summary>
        /// Matches one- or two-digit hours followed by minutes, seconds and four fraction digits,
        /// e.g. 9:05:12.3456. The dot before the fraction is unescaped, so any single character
        /// matches there.
        /// </summary>
        private static Regex regexTimeOfDay = new Regex(@"\d?\d:\d\d:\d\d.\d\d\d\d");
        #endregion

        #region Constructors
        public LogEventArgs()
        {
            // Timestamp stays at DateTime.MinValue unless it is set. Logging.OnLogOccured sets it
            // to the Clock time.
            Timestamp = DateTime.MinValue;
            Type = LogTypes.Information;
            Category = "";
            Text = "";
            Exception = null;
        }
        #endregion

        #region Public properties
        public DateTime Timestamp { get; set; }

        public LogTypes Type { get; set; }

        public string Category { get; set; }

        public string Text { get; set; }

        public Exception Exception { get; set; }

        public override string ToString()
        {
            return TimestampString + "\t" + Category + "\t" + TextString;
        }

        public string TimestampString
        {
            // The result follows the current culture's long time pattern, shows no date and drops
            // the fraction.
            get { return Timestamp.ToLongTimeString(); }
        }

        public string TextString
        {
            get
            {
                if (Exception == null)
                {
                    return Text;
                }
                else
                {
                    return Text + " (" + Exception.ToCombinedString("", false) + ")";
                }
            }
        }

        public object ToLongString()
        {
            return TimestampString + "\t" + TextString;
        }

        public object Tag { get; set; }

        public Time TimeWithinText
        {
            get
            {
                Match match = regexTimeOfDay.Match(Text);
                if (match.Success)
                {
                    // Only the first match in Text is parsed. When nothing matches, the property
                    // returns null, so callers must check for null.
                    return new Time(Text.Substring(match.Index, match.Length), true);
                }
                return null;
            }
        }
        #endregion
    }
}

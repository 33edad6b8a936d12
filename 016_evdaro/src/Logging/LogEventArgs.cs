using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.Files.Ascii;
using evdaro.Competition;
using System.Windows.Media;
using System.Text.RegularExpressions;
using evdaro.Assorted;

namespace evdaro.Logging
{
    public class LogEventArgs : EventArgs
    {
        #region Static
        /// <summary>
        /// Shared by all instances. TypeBrush throws for a LogTypes value not added here.
        /// </summary>
        private static Dictionary<LogTypes, Brush> typeBrushes;
        
        static LogEventArgs()
        {
            typeBrushes = new Dictionary<LogTypes, Brush>();
            typeBrushes[LogTypes.Information] = new SolidColorBrush(Colors.White);
            typeBrushes[LogTypes.Success] = new SolidColorBrush(Colors.LightGreen);
            typeBrushes[LogTypes.Error] = new SolidColorBrush(Colors.Salmon);
            typeBrushes[LogTypes.Exception] = new SolidColorBrush(Colors.Salmon);
            typeBrushes[LogTypes.Warning] = new SolidColorBrush(Colors.Orange);
        }

        /// <summary>
        /// A time of day with four fractional digits, e.g. "9:05:12.3456". The unescaped '.'
        /// matches any character.
        /// </summary>
        private static Regex regexTimeOfDay = new Regex(@"\d?\d:\d\d:\d\d.\d\d\d\d");
        #endregion

        #region Constructors
        public LogEventArgs()
        {
            // Timestamp stays MinValue until it is set.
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
            // Tab-separated time, category and text; ToLongString leaves out the category.
            return TimestampString + "\t" + Category + "\t" + TextString;
        }

        public string TimestampString
        {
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
                    // The exception text is added in parentheses after the message.
                    return Text + " (" + Exception.ToCombinedString("", false) + ")";
                }
            }
        }

        public object ToLongString()
        {
            return TimestampString + "\t" + TextString;
        }

        public Brush TypeBrush
        {
            get
            {
                return typeBrushes[Type];
            }
        }

        public object Tag { get; set; }

        public Time TimeWithinText
        {
            get
            {
                // Only the first match is used; null when Text holds none.
                Match match = regexTimeOfDay.Match(Text);
                if (match.Success)
                {
                    return new Time(Text.Substring(match.Index, match.Length), true);
                }
                return null;
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;

namespace evdaro.Logging
{
    /// <summary>
    /// One-way WPF converter from a LogEventArgs to its background brush.
    /// </summary>
    public class LogEventArgsBackgroundConverter : IValueConverter
    {
        #region Static
        private static Dictionary<LogTypes, SolidColorBrush> brushesDictionary;
        static LogEventArgsBackgroundConverter()
        {
            brushesDictionary = new Dictionary<LogTypes, SolidColorBrush>();
            // Casts 0 to count-1 to LogTypes, so the enum values must run from 0 without gaps. A
            // value without a case throws here and makes the type unusable.
            for (int iType = 0; iType < Enum.GetNames(typeof(LogTypes)).Length; iType++)
            {
                LogTypes type = (LogTypes)iType;
                switch (type)
                {
                    case LogTypes.Success:
                        brushesDictionary[type] = new SolidColorBrush(Colors.LightGreen);
                        break;
                    case LogTypes.Information:
                        // Null means no background for Information, unlike the white brush in
                        // LogEventArgs.
                        brushesDictionary[type] = null;
                        break;
                    case LogTypes.Warning:
                        brushesDictionary[type] = new SolidColorBrush(Colors.Orange);
                        break;
                    case LogTypes.Error:
                    case LogTypes.Exception:
                        brushesDictionary[type] = new SolidColorBrush(Colors.Salmon);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }
        #endregion

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LogEventArgs e = value as LogEventArgs;
            if (e == null)
            {
                // Anything that is not a LogEventArgs gets no brush.
                return null;
            }
            else
            {
                return brushesDictionary[e.Type];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

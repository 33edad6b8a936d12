/*
 * Maps a log entry's type to a background brush for WPF bindings. Convert reads a table that the
 * static constructor builds once. TypeBrush reads a second table that is built separately. The two
 * tables differ: only the binding table lists Fatal and Fatal_Error, and it gives Information no
 * brush, while TypeBrush gives Information white. ConvertBack is not supported.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;

namespace evdaro.Logging
{
    public class LogEventArgsBackgroundConverter : IValueConverter
    {
        #region Static
        private static Dictionary<LogTypes, SolidColorBrush> brushesDictionary;
        /// <summary>
        /// Brushes of TypeBrush (moved from LogEventArgs), kept here with the other WPF brushes so that the
        /// log classes load where WPF is absent. TypeBrush throws for a LogTypes value not added here.
        /// </summary>
        private static Dictionary<LogTypes, Brush> typeBrushes;
        
        static LogEventArgsBackgroundConverter()
        {
            typeBrushes = new Dictionary<LogTypes, Brush>();
            typeBrushes[LogTypes.Information] = new SolidColorBrush(Colors.White);
            typeBrushes[LogTypes.Success] = new SolidColorBrush(Colors.LightGreen);
            typeBrushes[LogTypes.Error] = new SolidColorBrush(Colors.Salmon);
            typeBrushes[LogTypes.Exception] = new SolidColorBrush(Colors.Salmon);
            typeBrushes[LogTypes.Warning] = new SolidColorBrush(Colors.Orange);
            // The binding table gets one key for every enum index, so Convert finds a key for each
            // listed value, even when that key's brush is null.
            brushesDictionary = new Dictionary<LogTypes, SolidColorBrush>();
            // Casts 0 to count-1 to LogTypes, so the enum values must run from 0 without gaps. A
            // value without a case gets no background.
            for (int iType = 0; iType < Enum.GetNames(typeof(LogTypes)).Length; iType++)
            {
                LogTypes type = (LogTypes)iType;
                switch (type)
                {
                    case LogTypes.Success:
                        brushesDictionary[type] = new SolidColorBrush(Colors.LightGreen);
                        break;
                    case LogTypes.Information:
                        // Information is stored explicitly as null, so the key exists and the
                        // lookup in Convert returns null instead of throwing.
                        brushesDictionary[type] = null;
                        break;
                    case LogTypes.Warning:
                        brushesDictionary[type] = new SolidColorBrush(Colors.Orange);
                        break;
                    case LogTypes.Error:
                    case LogTypes.Exception:
                    case LogTypes.Fatal:
                    case LogTypes.Fatal_Error:
                        brushesDictionary[type] = new SolidColorBrush(Colors.Salmon);
                        break;
                    default:
                        brushesDictionary[type] = null;
                        break;
                }
            }
        }
        #endregion

        public static Brush TypeBrush(LogEventArgs e)
        {
            return typeBrushes[e.Type];
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LogEventArgs e = value as LogEventArgs;
            if (e == null)
            {
                return null;
            }
            else
            {
                // A null or non-LogEventArgs value gives null. A type whose integer value lies
                // outside 0 to count-1 has no key, so the indexer throws KeyNotFoundException.
                return brushesDictionary[e.Type];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings work, because writing back through this converter always
            // throws.
            throw new NotSupportedException();
        }
    }
}

/*
 * WPF control that lists log entries from a Logging instance, newest first. Each entry is an
 * anonymous object with a color, a Clock timestamp and the text, which the XAML template binds to.
 * SetLogging subscribes to LogOccured and Unloaded unsubscribes; the Loaded handler does nothing,
 * so a reload does not subscribe again.
 */
using System;
using evdaro.Competition;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace evdaro.Logging
{
    /// <summary>
    /// Interaction logic for LogUserControl.xaml
    /// </summary>
    public partial class LogUserControl : UserControl
    {
        private Logging _log;
        
        public LogUserControl()
        {
            InitializeComponent();
        }

        private void LogUserControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            
        }

        public void SetLogging(Logging log)
        {
            _log = log;
            // Each call adds another handler. Calling SetLogging twice on one Logging shows every
            // entry twice.
            _log.LogOccured += new EventHandler<LogEventArgs>(_log_LogOccured);
        }

        private void LogUserControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_log != null)
            {
                _log.LogOccured -= _log_LogOccured;                
            }
        }

        void _log_LogOccured(object sender, LogEventArgs e)
        {
            // A non-empty category is put in front with a tab, e.g. "Net\tTimeout". An empty
            // category adds nothing.
            AddLogEntry((string.IsNullOrEmpty(e.Category) ? "" : e.Category + "\t") + e.TextString, e.Type);
        }

        private void AddLogEntry(string log, LogTypes type)
        {
            // Fatal and Fatal_Error fall to the default case and get no color here, unlike in
            // LogEventArgsBackgroundConverter.
            Color c = new Color();
            switch (type)
            {
                case LogTypes.Error:
                    c = Colors.Salmon;
                    break;
                case LogTypes.Exception:
                    c = Colors.Salmon;
                    break;
                case LogTypes.Information:
                    c = Colors.Transparent;
                    break;
                case LogTypes.Success:
                    c = Colors.Transparent;
                    break;
                case LogTypes.Warning:
                    c = Colors.Orange;
                    break;
                default:
                    c = Colors.Transparent;
                    break;
            }

            

            // The shown time is read from Clock when the row is added, not taken from e.Timestamp.
            var entry = new { Color = c, Timestamp = Clock.CurrentTime.ToString(Precision.p1_10, true, RoundingMode.Trim), Log = log };
            LogListBox.Items.Insert(0, entry);            
        }
    }
}

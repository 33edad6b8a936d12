/*
 * Shows log entries from a logging source in a list, newest first, with checkboxes that filter
 * them by severity. When the window initializes it subscribes to the source's LogOccured event,
 * and each event is inserted at the top of LogEvents. Closing the window unsubscribes. Filtering
 * goes through the default collection view of that same collection, which is what the list box
 * displays.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using evdaro.Competition;
using evdaro.Logging;
using System.Windows.Data;
using System.Windows.Input;

namespace evdaro.Application.Docking
{
    /// <summary>
    /// Interaction logic for LogView.xaml
    /// </summary>
    public partial class LogView : Window
    {
        #region members
        /// <summary>
        /// Source of log events; when none is passed in, Window_Initialized falls back to the
        /// default logging instance.
        /// </summary>
        private Logging.Logging _log;
        private ObservableCollection<LogEventArgs> _logEvents;
        private ICollectionView CollectionView;
        /// <summary>
        /// Visibility flags read by OnLogEventFilter; they only take effect once a checkbox event
        /// has installed the filter, so until then every entry is shown.
        /// </summary>
        private bool _showInfo;
        private bool _showWarnings;
        private bool _showErrors;
        #endregion

        #region construction
        public LogView()
        {
            InitializeComponent();
        }
        public LogView(Logging.Logging log) : this()
        {
            _log = log;
        }
        #endregion
        #region methods

        private void Window_Initialized(object sender, EventArgs e)
        {
            if (_log == null)
            {
                _log = Logging.Logging.DefaultLogging;
            }

            // With neither an explicit nor a default source there is nothing to subscribe to, so
            // the collection and the list source are not set up.
            if (_log == null)
            {
                return;
            }

            LogEvents = new ObservableCollection<LogEventArgs>();

            // The list box bound to LogEvents displays through this same default view, so setting
            // a filter here filters the visible list.
            CollectionView = CollectionViewSource.GetDefaultView(LogEvents);

            LogListBox.ItemsSource = LogEvents;

            _log.LogOccured += OnLogOccured;

        }

        private void OnLogOccured(object sender, LogEventArgs e)
        {
            // Inserting at index 0 keeps the newest entry at the top of the list.
            LogEvents.Insert(0, e);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_log != null)
            {
                // Unsubscribing stops the logging source from adding entries to, and holding a
                // reference to, a closed window.
                _log.LogOccured -= OnLogOccured;
            }
        }

        private void OnLogListBoxDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            var logEventArgs = (LogListBox.SelectedItem as LogEventArgs);
            if (logEventArgs != null)
            {
                var withinTime = logEventArgs.TimeWithinText;
                if (withinTime != null)
                {
                    Clipboard.SetText(withinTime.ToString());
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ClearButton_OnClick(object sender, RoutedEventArgs e)
        {
            LogEvents.Clear();
        }
        public ObservableCollection<LogEventArgs> LogEvents
        {
            get { return _logEvents; }
            set { _logEvents = value; }
        }
        #endregion
        #region event handlers
        private void OnLogypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and a checkbox may not exist yet while the XAML is still
            // loading, so both null cases count as hidden.
            _showInfo = InformationCheckBox?.IsChecked ?? false;
            _showWarnings = WarningsCheckBox?.IsChecked ?? false;
            _showErrors = ErrorsCheckBox?.IsChecked ?? false;
            ApplyFilters();
        }

        private void ApplyFilters()
        {
            // Assigning Filter makes the view re-evaluate every item, so reassigning the same
            // predicate is enough to apply new flag values.
            if (CollectionView != null)
                CollectionView.Filter = OnLogEventFilter;
        }
        #endregion

        private bool OnLogEventFilter(object o)
        {
            //Check the LogType
            switch ((o as LogEventArgs).Type)
            {
                // Fatal, Fatal_Error, Error and Exception all follow the errors box, Warning
                // follows the warnings box, and every other type follows the information box; an
                // Exception entry, for example, shows only while Errors is checked.
                case LogTypes.Warning:
                    return _showWarnings;
                case LogTypes.Fatal:
                case LogTypes.Fatal_Error:
                case LogTypes.Error:
                case LogTypes.Exception:
                    return _showErrors;
                default:
                    return _showInfo;
            }
        }
    }


}

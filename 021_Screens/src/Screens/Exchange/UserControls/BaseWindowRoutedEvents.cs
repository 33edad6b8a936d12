/*
 * Delegates and RoutedEventArgs types that carry data for the routed events raised by these
 * controls. Each args class passes the routed event and source straight to RoutedEventArgs and
 * keeps its own values in public members. List raises Finished and LogOccured, ImageElement raises
 * LogOccured, and handlers receive the values through the matching delegate.
 */
using System.Windows;

namespace Screens.Exchange.UserControls
{
    public delegate void PreloadedRoutedEventHandler(object sender, PreloadedRoutedEventArgs e);
    public delegate void LogOccuredRoutedEventHandler(object sender, LogOccuredRoutedEventArgs e);
    public delegate void FinishedRoutedEventHandler(object sender, FinishedRoutedEventArgs e);
    public delegate void FinishCountdownRoutedEventHandler(object sender, FinishCountdownRoutedEventArgs e);

    public class PreloadedRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Tells a Preloaded handler whether the preload succeeded; Info carries accompanying text.
        /// </summary>
        public bool Success;
        /// <summary>
        /// The empty default is always replaced by the constructor, so Info is null when a caller
        /// passes null.
        /// </summary>
        public string Info = "";

        public PreloadedRoutedEventArgs(RoutedEvent routedEvent, object source, bool success, string info)
            : base(routedEvent, source)
        {
            Success = success;
            Info = info;
        }
    }

    public class LogOccuredRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Free text of the log entry, for example the missing-file message from ImageElement or
        /// the exception message from List's timer.
        /// </summary>
        public string Log
        {
            get;
            set;
        }

        public LogOccuredRoutedEventArgs(RoutedEvent routedEvent, object source, string log)
            : base(routedEvent, source)
        {
            this.Log = log;
        }
    }

    public class FinishedRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// List passes its running count of completed scroll cycles here, so the first Finished
        /// event carries 1.
        /// </summary>
        public int FinishCount
        {
            get;
            set;
        }

        public string ElementName
        {
            get;
            set;
        }

        /// <summary>
        /// Not set by the constructor, so it stays null unless a handler or raiser assigns it.
        /// </summary>
        public string LayoutName
        {
            get;
            set;
        }

        public FinishedRoutedEventArgs(RoutedEvent routedEvent, object source, int finishCount, string elementName)
            : base(routedEvent, source)
        {
            this.FinishCount = finishCount;
            this.ElementName = elementName;
        }
    }

    public class FinishCountdownRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Number of whole seconds left in a countdown, as given by whoever raises the event.
        /// </summary>
        public int SecondsRemaining
        {
            get;
            set;
        }

        public FinishCountdownRoutedEventArgs(RoutedEvent routedEvent, object source, int secondsRemaining)
            : base(routedEvent, source)
        {
            this.SecondsRemaining = secondsRemaining;
        }
    }
}

/*
 * Base WPF window that registers a SuppressFinished dependency property and four bubbling routed
 * events (Preloaded, LogOccured, Finished, FinishCountdown), each exposed through a CLR event that
 * adds and removes handlers on the routed event. Because the events bubble, one raised by any
 * element inside the window reaches handlers attached to the window. The window listens to its own
 * Finished event and stores the count it carries in FinishedCount.
 */
using System.Windows;

namespace Screens.Exchange.UserControls
{
    public class BaseWindow : Window
    {
        /// <summary>
        /// Plain public field, so updates raise no change notification for bindings.
        /// </summary>
        public int FinishedCount;

        public BaseWindow()
        {
            Loaded += BaseWindow_Loaded;
            // Subscribing in the constructor means Finished events bubbling up from child elements
            // are seen from the window's creation onward.
            Finished += BaseWindow_Finished;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void BaseWindow_Finished(object sender, FinishedRoutedEventArgs e)
        {
            // The latest count overwrites the previous one; counts are not summed.
            FinishedCount = e.FinishCount;
        }


        static BaseWindow()
        {
            // Registered in the static constructor with a default of false, so every window starts
            // with Finished not suppressed.
            SuppressFinishedProperty = DependencyProperty.Register("SuppressFinished", typeof(bool), typeof(BaseWindow),
                new PropertyMetadata(false, new PropertyChangedCallback(OnSuppressFinishedChanged)));
        }

        public bool SuppressFinished
        {
            get { return (bool)GetValue(SuppressFinishedProperty); }
            set { SetValue(SuppressFinishedProperty, value); }
        }

        public static DependencyProperty SuppressFinishedProperty;
        private static void OnSuppressFinishedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as BaseWindow;
            element.SuppressFinished = (bool)e.NewValue;
        }

        #region Define PreloadedEvent

        public static readonly RoutedEvent PreloadedEvent = EventManager.RegisterRoutedEvent(
            "Preloaded", RoutingStrategy.Bubble, typeof(PreloadedRoutedEventHandler), typeof(BaseWindow));

        public event PreloadedRoutedEventHandler Preloaded
        {
            add { AddHandler(PreloadedEvent, value); }
            remove { RemoveHandler(PreloadedEvent, value); }
        }
        #endregion Define PreloadedEvent

        #region Define LogOccuredEvent

        /// <summary>
        /// ClockElement adds itself as an owner of this same event, so log messages it raises
        /// bubble up to handlers on an enclosing BaseWindow.
        /// </summary>
        public static readonly RoutedEvent LogOccuredEvent = EventManager.RegisterRoutedEvent(
            "LogOccured", RoutingStrategy.Bubble, typeof(LogOccuredRoutedEventHandler), typeof(BaseWindow));

        public event LogOccuredRoutedEventHandler LogOccured
        {
            add { AddHandler(LogOccuredEvent, value); }
            remove { RemoveHandler(LogOccuredEvent, value); }
        }
        #endregion Define LogOccuredEvent

        #region Define FinishedEvent

        public static readonly RoutedEvent FinishedEvent = EventManager.RegisterRoutedEvent(
            "Finished", RoutingStrategy.Bubble, typeof(FinishedRoutedEventHandler), typeof(BaseWindow));

        public event FinishedRoutedEventHandler Finished
        {
            add { AddHandler(FinishedEvent, value); }
            remove { RemoveHandler(FinishedEvent, value); }
        }
        #endregion Define FinishedEvent

        #region Define FinishCountdownEvent

        public static readonly RoutedEvent FinishCountdownEvent = EventManager.RegisterRoutedEvent(
            "FinishCountdown", RoutingStrategy.Bubble, typeof(FinishCountdownRoutedEventHandler), typeof(BaseWindow));

        public event FinishCountdownRoutedEventHandler FinishCountdown
        {
            add { AddHandler(FinishCountdownEvent, value); }
            remove { RemoveHandler(FinishCountdownEvent, value); }
        }
        #endregion Define FinishCountdownEvent
    }
}

/*
 * A text element that shows the time remaining until TargetTime, or the time elapsed since it, as
 * HH:mm:ss. On load it draws once and starts a background thread. The thread polls the clock every
 * 10 ms and marshals Refresh onto the UI dispatcher whenever the wall-clock second changes.
 * Unloading aborts that thread. A TargetTime in year 1900 means a time of day only and is moved
 * onto the current date.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Transitionals.Controls;

namespace Screens.Exchange.UserControls
{
    public class TargetTimeElement : TextElement2
    {
        // Poll and refresh time identifier
        private System.Threading.Thread thread;

        #region Countdown Properties

        public const string catCountdown = "Countdown";

        public static DependencyProperty ShowCountdownProperty;
        public static DependencyProperty ShowCountupProperty;
        public static DependencyProperty TargetTimeProperty;

        public TargetTimeElement()
        {
            TextAlignment = TextAlignments.Center;
            VerticalAlignment = VerticalAlignment.Center;
            this.Unloaded += Countdown_Unloaded;
            this.Loaded += Countdown_Loaded;
        }

        private void Countdown_Loaded(object sender, RoutedEventArgs e)
        {
            // Draws once on the UI thread so the text is correct before the first second change.
            Refresh(System.DateTime.Now);
            thread = new System.Threading.Thread(new System.Threading.ThreadStart(OnRefresh));
            thread.IsBackground = true;
            thread.Start();
        }

        private void Countdown_Unloaded(object sender, RoutedEventArgs e)
        {
            thread.Abort();
        }


        static TargetTimeElement()
        {
            // The default target is one hour after the moment this type is first initialized,
            // shared by all instances. CoerceTargetTime applies the year-1900 rule to values set
            // through the property system.
            TargetTimeProperty = DependencyProperty.Register("TargetTime", typeof(DateTime), typeof(TargetTimeElement),
                new FrameworkPropertyMetadata(DateTime.Now.AddHours(1), null, CoerceTargetTime));
            ShowCountdownProperty = DependencyProperty.Register("ShowCountdown", typeof(bool), typeof(TargetTimeElement),
                new FrameworkPropertyMetadata(true));
            ShowCountupProperty = DependencyProperty.Register("ShowCountup", typeof(bool), typeof(TargetTimeElement),
                new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// Example: a year-1900 value with time 14:30:00 becomes today at 14:30:00. Other years
        /// pass through unchanged.
        /// </summary>
        private static object CoerceTargetTime(DependencyObject d, object baseValue)
        {
            DateTime value = (DateTime)baseValue;
            if (value.Year == 1900)
            {
                DateTime now = DateTime.Now;
                value = new DateTime(now.Year, now.Month, now.Day, value.Hour, value.Minute, value.Second);
            }
            return value;
        }

        [Category(catCountdown)]
        public bool ShowCountdown
        {
            get { return (bool)GetValue(ShowCountdownProperty); }
            set { SetValue(ShowCountdownProperty, value); }
        }

        [Category(catCountdown)]
        public bool ShowCountup
        {
            get { return (bool)GetValue(ShowCountupProperty); }
            set { SetValue(ShowCountupProperty, value); }
        }

        [Category(catCountdown)]
        public DateTime TargetTime
        {
            get { return (DateTime)GetValue(TargetTimeProperty); }
            set
            {
                // Applies the same year-1900 rule as the coercion callback before the value is
                // stored.
                if (value.Year == 1900)
                {
                    DateTime now = DateTime.Now;
                    value = new DateTime(now.Year, now.Month, now.Day, value.Hour, value.Minute, value.Second);
                }
                SetValue(TargetTimeProperty, value);
            }
        }
        #endregion

        #region Countdown methods

        /// <summary>
        /// Runs on the worker thread. Dispatcher.Invoke blocks until Refresh has run, so redraws
        /// never queue up. The loop ends only when the dispatcher call is cancelled or the thread
        /// is aborted.
        /// </summary>
        private void OnRefresh()
        {
            DateTime lastRefresh = DateTime.MinValue;
            var refreshDelegate = new RefreshDelegate(Refresh);
            while (true)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    // Comparing only the seconds field redraws once per second change. The initial
                    // MinValue has second 0, so a start within second 0 waits up to one second.
                    if (lastRefresh.Second != now.Second)
                    {
                        this.Dispatcher.Invoke(refreshDelegate, now);
                        lastRefresh = now;
                    }
                    System.Threading.Thread.Sleep(10);
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
            }
        }

        private void Refresh(DateTime now)
        {
            // A positive span means the target has passed (count up), a negative one means it lies
            // ahead (count down). Each direction can be hidden by its flag, leaving empty text.
            TimeSpan ts = now.Subtract(TargetTime);
            bool show = ts.TotalSeconds >= 0 ? ShowCountup : ShowCountdown;
            if (ts.TotalSeconds >= 0)
                ts = ts.Add(TimeSpan.FromSeconds(1));
            else
                ts = ts.Negate();
            // Only the Hours component is shown, so whole days are dropped: a span of 25 hours
            // displays as 01:00:00.
            this.Text = show ? ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00") : string.Empty;
        }

        private delegate void RefreshDelegate(DateTime now);
        #endregion
    }
}

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Screens.Exchange.UserControls
{
    /// <summary>
    /// A running time on a layout, driven by CallMethodPacket: Start and StartWithTime run it,
    /// SetSeconds sets the time it has run and keeps it running, SetPulse restarts it from zero,
    /// Set shows a time at rest, SetValue and Stop show a text at rest. Times may be TimeSpans,
    /// evdaro Times or seconds.
    /// </summary>
    public class StopwatchElement : TextElement2
    {
        public const string catStopwatch = "Stopwatch";

        /// <summary>
        /// Set by the designer: the element then shows its Text and never runs.
        /// </summary>
        public static bool IsInDesignMode { get; set; }

        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            "Format", typeof(string), typeof(StopwatchElement), new FrameworkPropertyMetadata(@"m\:ss"));

        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private DateTime startedAt;

        public StopwatchElement()
        {
            TextAlignment = TextAlignments.Right;
            timer.Tick += (sender, e) => ShowTime(DateTime.Now - startedAt);
            Unloaded += (sender, e) => timer.Stop();
        }

        /// <summary>
        /// A TimeSpan custom format, for example m\:ss or h\:mm\:ss\.f.
        /// </summary>
        [Category(catStopwatch)]
        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public bool IsRunning => timer.IsEnabled;

        public void Start()
        {
            StartWithTime(TimeSpan.Zero);
        }

        public void StartWithTime(object elapsed)
        {
            startedAt = DateTime.Now - ToTimeSpan(elapsed);
            ShowTime(DateTime.Now - startedAt);
            if (!IsInDesignMode)
                timer.Start();
        }

        public void SetSeconds(object elapsed)
        {
            StartWithTime(elapsed);
        }

        public void SetPulse()
        {
            Start();
        }

        public void Set(object time)
        {
            timer.Stop();
            ShowTime(ToTimeSpan(time));
        }

        public void SetValue(string text)
        {
            Stop(text);
        }

        /// <summary>
        /// Stops the time; a text given replaces the time shown, an empty one keeps it.
        /// </summary>
        public void Stop(string text)
        {
            timer.Stop();
            if (!string.IsNullOrEmpty(text) && Text != text)
                Text = text;
        }

        private void ShowTime(TimeSpan time)
        {
            try
            {
                Text = time.ToString(Format);
            }
            catch (FormatException)
            {
                Text = time.ToString();
            }
        }

        private static TimeSpan ToTimeSpan(object time)
        {
            if (time == null)
                return TimeSpan.Zero;
            if (time is TimeSpan timeSpan)
                return timeSpan;
            if (time is evdaro.Competition.Time competitionTime)
                return competitionTime.ToTimeSpan();
            TimeSpan parsed;
            if (time is string text && text.Contains(":") && TimeSpan.TryParse(text, out parsed))
                return parsed;
            return TimeSpan.FromSeconds(Convert.ToDouble(time, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}

using evdaro.Competition;
using System;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace evdaro.Competition
{
    // The class to create the game clock.
    public class GameClock
    {
        // Handle to count down clock length.
        private Time initialCountdown;

        // Store last stopped clock time.
        private Time stoppedTime;

        /// <summary>
        /// Kept after Stop, so CurrentClock then returns stoppedTime in either mode.
        /// </summary>
        public bool IsCountdown { get; private set; }

        // Store the starting time of day.
        private Time startDaytime;

        // Store the pausing time of day.
        private Time pauseDaytime;

        public enum Resolutions
        {
            Hours,
            Minutes,
            Seconds
        }

        public Resolutions Resolution { get; set; } = Resolutions.Seconds;

        /// <summary>
        /// State rules: a null startDaytime means stopped, a set pauseDaytime means paused, and a
        /// set start with no pause means running. Stop clears both fields.
        /// </summary>
        public bool IsStopped
        {
            get
            {
                return (startDaytime == null);
            }
        }

        public bool IsRunning
        {
            get
            {
                return (startDaytime != null && pauseDaytime == null);
            }
        }

        /// <summary>Returns true if timer is paused.</summary>
        public bool IsPaused
        {
            get
            {
                return (pauseDaytime != null);
            }
        }

        /// <summary>
        /// Return current time in the displayed clock.
        /// </summary>
        public Time CurrentClock
        {
            get
            {
                if (IsCountdown) return GetCountdown();
                else return GetStopwatch();
            }
        }

        /// <summary>
        /// Return current time in the displayed clock.
        /// </summary>
        public Time CurrentClockForDisplay
        {
            get
            {
                if (IsCountdown) return GetCountdownForDisplay();
                else return GetStopwatch();
            }
        }


        /// <summary>
        /// Return current time in the displayed clock when stopwatch version is selected.
        /// </summary>
        private Time GetStopwatch()
        {
            // While paused, the value is frozen at pause minus start. While stopped it is
            // stoppedTime, which is null after Stop() with no argument.
            if (IsRunning) return Clock.CurrentTime - startDaytime;
            else if (IsPaused) return pauseDaytime - startDaytime;
            else return stoppedTime;
        }

        /// <summary>
        /// Return current time in the displayed clock when count down version is 
        /// selected.
        /// </summary>
        /// <returns>The count down clocks current time</returns>
        private Time GetCountdown(Time now = null)
        {
            if (now == null) now = Clock.CurrentTime;
            // Remaining time is initialCountdown minus elapsed time, clamped to 0 once the
            // countdown is over. For example, 00:03:00 after 00:01:10 gives 00:01:50.
            if (IsRunning || IsPaused)
            {
                Time timeSinceStart;
                // If timer is running, get current time.
                if (IsRunning) timeSinceStart = now - startDaytime;

                // If timer is paused, use the time until the pause.
                else if (IsPaused) timeSinceStart = pauseDaytime - startDaytime;

                // Otherwise use the stopped time.
                else timeSinceStart = stoppedTime;

                // Calculate time remaining.
                Time time = initialCountdown - timeSinceStart;

                // If countdown is up, display zero.
                if (time.Value < 0)
                    time.Value = 0;

                return time;
            }
            else
            {
                // When stopped the stopped time is returned.
                return stoppedTime;
            }
        }

        private Time GetCountdownForDisplay(Time now = null)
        {
            if (now == null) now = Clock.CurrentTime;
            Time t = GetCountdown(now);
            // Adds one Resolution unit while time remains and the clock has moved since start, so
            // a display that drops smaller units rounds up. With Minutes, it shows 3 from 00:03:00
            // down to just above 00:02:00, and it shows 0 only at the end. At the start instant no
            // unit is added, so 00:03:00 is not shown as 4. A paused countdown gets the unit too.
            if (startDaytime != null && startDaytime < now && t.Value > 0) // add a resolution unit if it is not the last one
            {
                Time s;
                switch (Resolution)
                {
                    case Resolutions.Hours: s = Time.FromSeconds(3600); break;
                    case Resolutions.Minutes: s = Time.FromSeconds(60); break;
                    case Resolutions.Seconds: s = Time.FromSeconds(1); break;
                    // An undefined Resolution value throws.
                    default: throw new ArgumentOutOfRangeException();
                }
                t = t + s; // add a resolution unit to get the clock in the state just before resolution unit changes
            }
            return t;
        }


        /// <summary>
        /// Start the stopwatch
        /// </summary>
        /// <param name="baseTime">Time to start from - '00:00:00' (optional)</param>
        public virtual void StartStopwatch(Time baseTime = null)
        {
            IsCountdown = false;
            Time now = Clock.CurrentTime;
            // The start is moved back by baseTime, so the stopwatch reads baseTime at once. For
            // example, 00:01:00 makes it read 00:01:00 and count on from there.
            if (baseTime != null) now -= baseTime;

            startDaytime = now;
            pauseDaytime = null;
        }

        /// <summary>
        /// Start the countdown.
        /// </summary>
        /// <param name="countdown">Duration of countdown to start from - '00:03:00' (optional)</param>
        public virtual void StartCountdown(Time countdown = null)
        {
            IsCountdown = true;
            // If countdown is omitted, the clock restarts from the value shown when it was
            // stopped.
            if (countdown == null) countdown = stoppedTime ?? Time.FromSeconds(0); // if no countdown is given, continue from the stopped time
            initialCountdown = countdown;

            startDaytime = Clock.CurrentTime;
            pauseDaytime = null;
        }


        /// <summary>
        /// Stop the clock.
        /// </summary>
        public virtual void Stop(Time stopTime = null)
        {
            // stopTime becomes the value shown while stopped; it is null if omitted.
            stoppedTime = stopTime;
            startDaytime = null;
            pauseDaytime = null;
        }

        /// <summary>
        /// Pause the clock
        /// </summary>
        public virtual void Pause(Time pauseTime = null)
        {
            // Only a running clock can pause, so a second Pause keeps the first pause moment.
            if (IsRunning)
                pauseDaytime = Clock.CurrentTime;
        }

        /// <summary>
        /// Resume the clock from being paused.
        /// </summary>
        public virtual void Resume(Time resumeTime = null)
        {
            if (IsPaused)
            {
                // The start moves forward by the length of the pause, so the time elapsed before
                // the pause is kept. For example, started 10:00:00, paused 10:00:30 and resumed
                // 10:02:00 gives a start of 10:01:30 and 00:00:30 elapsed.
                startDaytime = Clock.CurrentTime - (pauseDaytime - startDaytime);
                pauseDaytime = null;
            }
        }

        /// <summary>
        /// Return the current status of the game clock as a string.
        /// </summary>
        public string StatusString
        {
            get
            {
                if (IsStopped) return "Stopped";
                else if (IsPaused) return "Paused";
                else if (IsRunning) return "Running";
                else if (IsCountdown) return "Counting down";

                return "?";
            }
        }
    }
}

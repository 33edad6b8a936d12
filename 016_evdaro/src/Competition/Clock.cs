using System;

namespace evdaro.Competition
{
    /// <summary>
    /// A process-wide clock offset. GameClock reads CurrentTime, so Set also shifts clocks that are
    /// already running.
    /// </summary>
    public static class Clock
    {
        /// <summary>The current time difference as timespan.</summary>
        public static TimeSpan TimeSpanDifferenceToComputerClock = TimeSpan.Zero;
        /// <summary>The current time difference to the computer clock.</summary>
        public static Time TimeDifferenceToComputerClock = Time.Zero;
        /// <summary>The current time difference to synced time.</summary>
        public static Time TimeDifferenceToCurrentClock = Time.Zero;

        /// <summary>Returns the current time with the offset.</summary>
        public static DateTime CurrentDateTime
        {
            get { return DateTime.Now - TimeSpanDifferenceToComputerClock; }
        }

        /// <summary>Returns the current time with the offset.</summary>
        public static Time CurrentTime
        {
            get
            {
                // Example: if the computer shows 10:00:00 when Set is given 09:59:50, the offset
                // is 10 s. When the computer later shows 10:05:00, this returns 10:04:50.
                return Time.FromDateTime(DateTime.Now).Subtract(TimeDifferenceToComputerClock);
            }
        }

        public static Time GetTimeDifferenceToCurrentTime(Time syncTime)
        {
            return CurrentTime.Subtract(syncTime);
        }

        /// <summary>Sets the local time to a given and syncronizes the time displayed.</summary>
        /// <param name="syncTime"></param>
        public static void Set(Time syncTime)
        {
            // Computed before the offset below changes, so syncTime is measured against the
            // previously synced time.
            TimeDifferenceToCurrentClock = GetTimeDifferenceToCurrentTime(syncTime);
            TimeDifferenceToComputerClock = Time.FromDateTime(DateTime.Now).Subtract(syncTime);
            TimeSpanDifferenceToComputerClock = TimeDifferenceToComputerClock.ToTimeSpan();
        }

        /// <summary>Sets the local time to a given and syncronizes the time displayed.</summary>
        /// <param name="syncTime"></param>
        public static void Set(DateTime syncTime)
        {
            // Only the two computer-clock offsets are updated here; TimeDifferenceToCurrentClock
            // keeps its old value.
            TimeSpanDifferenceToComputerClock = DateTime.Now.Subtract(syncTime);
            TimeDifferenceToComputerClock = Time.FromTimeSpan(TimeSpanDifferenceToComputerClock);
        }

        /// <summary>Resets the sync time and the offset.</summary>
        public static void Reset()
        {
            // TimeDifferenceToCurrentClock is also left as it is.
            TimeDifferenceToComputerClock = Time.Zero;
            TimeSpanDifferenceToComputerClock = TimeSpan.Zero;
        }
    }
}

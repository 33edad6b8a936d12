using System;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Represents an event that is raised when the timing system sends a heartbeat signal (HBT),
    /// indicating that it is still active and responsive.
    /// </summary>
    public class HeartbeatEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the time value sent with the heartbeat; it stays unset until a sender assigns it.
        /// </summary>
        private evdaro.Competition.Time heartbeat;

        /// <summary>
        /// Gets or sets the heartbeat value received from the timing system.
        /// </summary>
        public evdaro.Competition.Time Heartbeat
        {
            get { return heartbeat; }
            set { heartbeat = value; }
        }
    }
}

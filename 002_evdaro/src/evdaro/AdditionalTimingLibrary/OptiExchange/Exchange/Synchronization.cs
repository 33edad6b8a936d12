using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    /// <summary>
    /// Synchronization time object (xml root element format)
    /// </summary>
    public class Synchronization
    {
        private Time currenttimeofday;

        /// <summary>
        /// Time of day on the opti system on the start of tim
        /// </summary>
        public Time CurrentTimeOfDay
        {
            get { return currenttimeofday; }
            set { currenttimeofday = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Synchronization()
        {
            // Starts with a fresh Time so CurrentTimeOfDay is not null before it is set.
            CurrentTimeOfDay = new Time();
        }
    }
}

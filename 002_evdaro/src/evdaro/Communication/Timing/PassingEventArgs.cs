namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Represents the data associated with the <see cref="PassingEventHandler"/> event.
    /// </summary>
    public class PassingEventArgs : System.EventArgs
    {
        private int bibInteger;
        private string bibPrefix;
        private string code;
        private string channel;
        private ChannelTypes channelType;
        private evdaro.Competition.Time time;
        private bool isStoredDetection;

        /// <summary>
        /// Bib of the rider.
        /// </summary>
        public string Bib
        {
            get { return bib; }
            // Assigning Bib re-parses it, keeping BibInteger and BibPrefix in step with the
            // string.
            set { bib = value; TimingEvents.ParseBib(bib, out var num, out var prefix); BibInteger = num; BibPrefix = prefix; }
        }

        /// <summary>
        /// Bib of the rider.
        /// </summary>
        public int BibInteger
        {
            get { return bibInteger; }
            set { bibInteger = value; }
        }

        /// <summary>
        /// Bib prefix.
        /// </summary>
        public string BibPrefix
        {
            get { return bibPrefix; }
            set { bibPrefix = value; }
        }

        /// <summary>
        /// Additional Information (startlist, ...).
        /// </summary>
        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        /// <summary>
        /// Timing channel of the event.
        /// </summary>
        public string Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        /// <summary>
        /// Type of timing channel.
        /// </summary>
        public ChannelTypes ChannelType
        {
            get { return channelType; }
            set { channelType = value; }
        }

        /// <summary>
        /// Time of event. Load time if only one time of day is available.
        /// </summary>
        public evdaro.Competition.Time Time
        {
            get { return time; }
            set { time = value; }
        }

        /// <summary>
        /// True, if this was a detection from a previous run.
        /// </summary>
        public bool IsStoredDetection
        {
            get { return isStoredDetection; }
            set { isStoredDetection = value; }
        }

        /// <summary>
        /// Initialised to empty so Bib returns "" rather than null when no bib was set.
        /// </summary>
        private string bib = "";

        /// <summary>
        /// Only Code is set here; Bib stays "" and its parsed number and prefix stay at their
        /// defaults until Bib is assigned.
        /// </summary>
        public PassingEventArgs(string code)
        {
            Code = code;
        }
    }
}

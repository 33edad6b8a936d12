namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Represents the data associated with a <see cref="ChannelEventHandler"/> event.
    /// </summary>
    public class ChannelEventArgs : System.EventArgs
    {
        private string bib = "";
        private int bibInteger;
        private string bibPrefix;
        private string channel;
        private ChannelTypes channelType;
        private evdaro.Competition.Time time;
        private int group;
        private bool flanke;
        private evdaro.Competition.Time runtime;
        private string line;

        /// <summary>
        /// Bib rider.
        /// </summary>
        public string Bib
        {
            get { return bib; }
            // Setting Bib also re-parses it, so BibInteger and BibPrefix always follow the latest
            // Bib unless they are assigned afterwards.
            set { bib = value; TimingEvents.ParseBib(bib, out var num, out var prefix); BibInteger = num; BibPrefix = prefix; }
        }

        /// <summary>
        /// Bib rider.
        /// </summary>
        public int BibInteger
        {
            get { return bibInteger; }
            set { bibInteger = value; }
        }

        /// <summary>
        /// Bib prefix (letter).
        /// </summary>
        public string BibPrefix
        {
            get { return bibPrefix; }
            set { bibPrefix = value; }
        }

        /// <summary>
        /// Channel number.
        /// </summary>
        public string Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        /// <summary>
        /// Channel colour.
        /// </summary>
        public ChannelTypes ChannelType
        {
            get { return channelType; }
            set { channelType = value; }
        }

        /// <summary>
        /// Time of custom/start. Station time.
        /// </summary>
        public evdaro.Competition.Time Time
        {
            get { return time; }
            set { time = value; }
        }

        /// <summary>
        /// Group. Group similar ports starting from 1. Add 2*10000 if this was an end channel (soccer), 1*10000 otherwise.
        /// </summary>
        public int Group
        {
            get { return group; }
            set { group = value; }
        }

        /// <summary>
        /// Calculated subchannel from parts of channel number. Lower flanke is false (for soccer).
        /// </summary>
        public bool Flanke
        {
            get { return flanke; }
            set { flanke = value; }
        }

        /// <summary>
        /// Calculated time since start. Absorbs any runtimes (minus race_delay).
        /// </summary>
        public evdaro.Competition.Time Runtime
        {
            get { return runtime; }
            set { runtime = value; }
        }

        /// <summary>
        /// Raw line from the timing system.
        /// </summary>
        public string Line
        {
            get { return line; }
            set { line = value; }
        }

        /// <summary>
        /// Chains to the line constructor with an empty raw line, so Line is never null after
        /// default construction.
        /// </summary>
        public ChannelEventArgs() : this(string.Empty) { }

        public ChannelEventArgs(string line)
        {
            Line = line;
            // Flanke starts false, which the Flanke property describes as the lower flanke.
            Flanke = false;
        }

        public ChannelEventArgs(string line, string bib) : this(line)
        {
            Bib = bib;
        }

        /// <summary>
        /// Bib is set first, which parses it; BibInteger and BibPrefix are then overwritten with
        /// the int and an empty prefix, so the parse result is discarded.
        /// </summary>
        public ChannelEventArgs(string line, int bib) : this(line)
        {
            Bib = bib.ToString();
            BibInteger = bib;
            BibPrefix = "";
        }

        /// <summary>
        /// Copies only bib, channel, channel type and time from the passing; Line, Group, Flanke
        /// and Runtime keep their defaults, so Line stays null here.
        /// </summary>
        public ChannelEventArgs(PassingEventArgs e)
        {
            Bib = e.Bib;
            Channel = e.Channel;
            ChannelType = e.ChannelType;
            Time = e.Time;
        }

        public override string ToString()
        {
            return string.Format(qh.eut(18236), Channel, Bib, Time, Flanke);
        }
    }
}

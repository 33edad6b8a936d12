namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Represents the data associated with the <see cref="SecondsOrPointsEventHandler"/> event.
    /// </summary>
    public class SecondsOrPointsEventArgs : System.EventArgs
    {
        private string bib;
        private int bibInteger;
        private string bibPrefix;
        private string channel;
        private ChannelTypes channelType;
        private decimal numericValue;
        private Types type;
        private evdaro.Competition.Time time;

        /// <summary>
        /// Bib of the rider.
        /// </summary>
        public string Bib
        {
            get { return bib; }
            // Unlike the other event args, this setter does not parse, so BibInteger and BibPrefix
            // change only through the constructors or direct assignment.
            set { bib = value; }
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
        /// Time or Fault value of the channel.
        /// </summary>
        public decimal Value
        {
            get { return numericValue; }
            set { numericValue = value; }
        }

        /// <summary>
        /// Type of time/faults value.
        /// </summary>
        public Types Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Construct a new SecondsOrPointsEventArgs.
        /// </summary>
        /// <param name="bib">Bib of the event. (Prefix is also parsed)</param>
        public SecondsOrPointsEventArgs(string bib)
        {
            // Bib is parsed here explicitly because the Bib setter does not do it.
            Bib = bib;
            TimingEvents.ParseBib(bib, out var num, out var prefix);
            BibInteger = num;
            BibPrefix = prefix;
        }

        /// <summary>
        /// An int bib needs no parsing: the number is used directly and the prefix is empty.
        /// </summary>
        public SecondsOrPointsEventArgs(int bib)
        {
            Bib = bib.ToString();
            BibInteger = bib;
            BibPrefix = "";
        }

        /// <summary>
        /// Formats Value with a fixed format string, so the text does not depend on Type.
        /// </summary>
        public string ValueString
        {
            get { return Value.ToString(qh.eut(18194)); }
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
        /// Enumeration of the different value and time types.
        /// </summary>
        public enum Types
        {
            /// <summary>
            /// Each member's summary comes after it, so it documents the next member rather than
            /// this one.
            /// </summary>
            Countdown, /// <summary>Countdown in seconds. WRONG: As this value is always passing the start channel, this value counts as Stage.Start.</summary>
            Timeout, /// <summary>Timeout penalty time in seconds. Represents Stage.Over.</summary>
            Runtime, /// <summary>Runtime in seconds without timepenalties.</summary>
            RuntimeWithTimePenalties, /// <summary>Runtime in seconds with timepenalties.</summary>
            TimePenalties, /// <summary>Penalties in seconds.</summary>
            Fault, /// <summary>Faults on a single obstacle (only Toledo respectively European Master).</summary>
            Faults, /// <summary>Faults of the riders without penalties.</summary>
            FaultsAndPenalties /// <summary>Faults of the rider with penalties.</summary>
        }
    }
}

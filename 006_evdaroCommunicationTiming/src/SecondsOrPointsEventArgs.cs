using System;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Event data for a numeric result whose meaning, seconds or fault points, depends on Type.
    /// </summary>
    public class SecondsOrPointsEventArgs : EventArgs
    {
        public enum Types
        {
            Countdown,
            Timeout,
            Runtime,
            RuntimeWithTimePenalties,
            TimePenalties,
            Fault,
            Faults,
            FaultsAndPenalties
        }

        private string bib;
        /// <summary>
        /// Startnummer
        /// </summary>
        public string Bib
        {
            // Unlike the other event classes, setting Bib here does not reparse it, so BibInteger
            // and BibPrefix only follow it when set through a constructor.
            get { return bib; }
            set { bib = value; }
        }

        private int bibInteger;
        /// <summary>
        /// Startnummer in ganzzahliger Form
        /// </summary>
        public int BibInteger
        {
            get { return bibInteger; }
            set { bibInteger = value; }
        }

        private string bibPrefix;
        /// <summary>
        /// Prefix für die Starnummer, z.B. 'B' für Bogenschnütze
        /// </summary>
        public string BibPrefix
        {
            get { return bibPrefix; }
            set { bibPrefix = value; }
        }

        private string channel;
        /// <summary>
        /// Das Gerät, welchem der Kanal zugwiesen ist
        /// </summary>
        public string Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        private ChannelTypes channelType;
        /// <summary>
        /// Erfassungsverfahren
        /// </summary>
        public ChannelTypes ChannelType
        {
            get { return channelType; }
            set { channelType = value; }
        }

        private decimal value;
        /// <summary>
        /// Der Zeit- oder Fehlerwert
        /// </summary>
        public decimal Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Der Zeit- oder Fehlerwert als formatierte Darstellung
        /// </summary>
        public string ValueString
        {
            // The custom format drops leading zeros and keeps at most two decimals with no
            // trailing zeros, so 5.50 shows as "5.5", 12.345 as "12.35" and zero as an empty
            // string.
            get { return Value.ToString("###.##"); }
        }

        private Types type;
        /// <summary>
        /// Art des Zeitergebnisses
        /// </summary>
        public Types Type
        {
            get { return type; }
            set { type = value; }
        }


        public SecondsOrPointsEventArgs(string bib)
        {
            this.Bib = bib;
            int intBib;
            string prefix;
            TimingEvents.ParseBib(bib, out intBib, out prefix);
            this.BibInteger = intBib;
            this.BibPrefix = prefix;
        }

        /// <summary>
        /// The int overload skips parsing and forces an empty prefix.
        /// </summary>
        public SecondsOrPointsEventArgs(int bib)
        {
            this.Bib = bib.ToString();
            this.BibInteger = bib;
            this.BibPrefix = "";
        }

        private evdaro.Competition.Time time;
        /// <summary>
        /// Lokale Uhrzeit (nicht für alle Geräte verfügbar)
        /// </summary>
        public evdaro.Competition.Time Time
        {
            // Stays null unless the device supplies a local time.
            get { return time; }
            set { time = value; }
        }
    }
}

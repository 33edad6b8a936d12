using System;

namespace evdaro.Communication.Timing
{    
    /// <summary>
    /// Die Id-Codes von berührungslosen Kontrollpunkten, z.B. bei MyLaps-Decodern.
    /// </summary>
    public class PassingEventArgs : EventArgs
    {
        /// <summary>
        /// Erfasste Startnummer
        /// </summary>
        public string Bib
        {
            // Event data for a contactless passing; Code holds the raw detected value, which is
            // kept apart from Bib.
            get { return bib; }
            set
            {
                // Assigning Bib reparses it into BibInteger and BibPrefix, so set the parts after
                // Bib if they must differ.
                bib = value;
                int intBib;
                string prefix;
                TimingEvents.ParseBib(bib, out intBib, out prefix);
                this.BibInteger = intBib;
                this.BibPrefix = prefix;
            }
        }

        private string bib = "";
        /// <summary>
        /// Startnummer in ganzzahliger Form
        /// </summary>
        public int BibInteger
        {
            get { return bibInteger; }
            set { bibInteger = value; }
        }

        private int bibInteger;

        /// <summary>
        /// Prefix für die Starnummer, z.B. 'B' für Bogenschnütze
        /// </summary>
        public string BibPrefix
        {
            get { return bibPrefix; }
            set { bibPrefix = value; }
        }

        /// <summary>
        /// Unlike ChannelEventArgs this starts as null, so BibPrefix is null until Bib is assigned.
        /// </summary>
        private string bibPrefix;

        /// <summary>
        /// Der kodierte Wert
        /// </summary>
        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        private string code;

        /// <summary>
        /// Das Gerät, welchem der Kanal zugwiesen ist
        /// </summary>
        public string Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        private string channel;

        /// <summary>
        /// Zeiterfassungsverfahren
        /// </summary>
        public ChannelTypes ChannelType
        {
            get { return channelType; }
            set { channelType = value; }
        }

        private ChannelTypes channelType;

        /// <summary>
        /// Zeit der Durchfahrt
        /// </summary>
        public evdaro.Competition.Time Time
        {
            get { return time; }
            set { time = value; }
        }

        private evdaro.Competition.Time time;

        /// <summary>
        /// True, wenn die Zeit bereits bekannt und nur nochmal zur Bestätigung gesendet wurde.
        /// </summary>
        public bool IsStoredDetection
        {
            get { return isStoredDetection; }
            set { isStoredDetection = value; }
        }

        /// <summary>
        /// When true, the passing repeats a time already reported and may arrive more than once for
        /// the same detection.
        /// </summary>
        private bool isStoredDetection;

        /// <summary>
        /// Only Code is set; Bib stays empty and BibInteger zero until a bib is assigned.
        /// </summary>
        public PassingEventArgs(string code)
        {
            Code = code;
        }
    }
}

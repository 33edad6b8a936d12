/*
 * Carries a measured speed for a start number, with the channel string also serving as the unit
 * marker. Both constructors fill the bib fields the same way as the other event argument classes
 * and store the channel. They then derive Type from the channel, so Channel must be set before
 * InitializeSpeedType runs.
 */
using System;

namespace evdaro.Communication.Timing
{
    public class SpeedEventArgs : EventArgs
    {
        private string bib;
        /// <summary>
        /// Startnummer
        /// </summary>
        public string Bib
        {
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

        private SpeedType type;
        public SpeedType Type
        {
            get { return type; }
            set { type = value; }
        }

        private string channel;
        public string Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        /// <summary>
        /// Stored as passed. Its unit is given only by Type, and nothing converts the value.
        /// </summary>
        private decimal speed;
        public decimal Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public enum SpeedType
        {
            KilometersPerHour,
            MilesPerHour,
            MetersPerSecond
        }

        public SpeedEventArgs(string bib, string channel)
        {
            this.Bib = bib;
            int intBib;
            string prefix;
            TimingEvents.ParseBib(bib, out intBib, out prefix);
            this.BibInteger = intBib;
            this.BibPrefix = prefix;

            this.Channel = channel;

            InitializeSpeedType();
        }

        public SpeedEventArgs(int bib, string channel)
        {
            this.Bib = bib.ToString();
            this.BibInteger = bib;
            this.BibPrefix = "";

            this.Channel = channel;

            InitializeSpeedType();
        }

        /// <summary>
        /// Matches the lowercased channel, so "MPH" and "Mph" both give MilesPerHour. Any other
        /// text, such as "1", matches no case and leaves Type at its default, KilometersPerHour,
        /// the first enum member. Channel must not be null, because ToLower is called on it.
        /// </summary>
        private void InitializeSpeedType()
        {
            switch (this.Channel.ToLower())
            {
                case "km/h":
                    Type = SpeedType.KilometersPerHour;
                    break;
                case "mph":
                    Type = SpeedType.MilesPerHour;
                    break;
                case "m/s":
                    Type = SpeedType.MetersPerSecond;
                    break;
            }
        }
    }
}

using System;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Represents the data associated with the <see cref="SpeedEventHandler"/> event.
    /// </summary>
    public class SpeedEventArgs : System.EventArgs
    {
        private string bib;
        private int bibInteger;
        private string bibPrefix;
        private SpeedType type;
        private string channel;
        private decimal speed;

        /// <summary>
        /// Bib of the rider.
        /// </summary>
        public string Bib
        {
            get { return bib; }
            // This setter does not parse; the constructors fill BibInteger and BibPrefix
            // themselves.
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
        /// Unit of the speed value.
        /// </summary>
        public SpeedType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Timing channel of the identification.
        /// </summary>
        public string Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        /// <summary>
        /// Speed value of the bib.
        /// </summary>
        public decimal Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public SpeedEventArgs(string bib, string channel)
        {
            Bib = bib;
            TimingEvents.ParseBib(bib, out var num, out var prefix);
            BibInteger = num;
            BibPrefix = prefix;
            Channel = channel;

            // The unit is taken from the channel name, so SetType must run after Channel is set.
            SetType();
        }
        public SpeedEventArgs(int bib, string channel)
        {
            Bib = bib.ToString();
            BibInteger = bib;
            BibPrefix = "";
            Channel = channel;

            SetType();
        }

        /// <summary>
        /// Compares the lower-cased channel with three unit names. With no match, Type stays at its
        /// default, KilometersPerHour. A null channel throws here.
        /// </summary>
        void SetType()
        {
            string unit = Channel.ToLower();
            if (unit == qh.eut(17876))
                Type = SpeedType.KilometersPerHour;
            else if (unit == qh.eut(17868))
                Type = SpeedType.MetersPerSecond;
            else if (unit == qh.eut(18036))
                Type = SpeedType.MilesPerHour;
        }

        /// <summary>
        /// Enumeration of the different speed types.
        /// </summary>
        public enum SpeedType
        {
            /// <summary>
            /// As with the other enums, each summary stands after the member it belongs to.
            /// </summary>
            KilometersPerHour, /// <summary>Time/Runtime in kilometers per hour.</summary>
            MilesPerHour, /// <summary>Time/Runtime in miles per hour.</summary>
            MetersPerSecond, /// <summary>Time/Runtime in meters per second.</summary>
        }
    }
}

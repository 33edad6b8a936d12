/*
 * Carries a start number together with three status flags (disqualified, did not start, did not
 * finish) as event data. The string constructor derives BibInteger and BibPrefix from the text
 * through TimingEvents.ParseBib. The int constructor stores the number directly, renders it as Bib
 * and uses an empty prefix. The flags are independent and default to false, and nothing checks
 * them against each other, so several can be true at once.
 */
using System;

namespace evdaro.Communication.Timing
{
    public class IrmStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Plain field: unlike ChannelEventArgs.Bib, setting Bib after construction leaves
        /// BibInteger and BibPrefix unchanged.
        /// </summary>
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

        /// <summary>
        /// Wurde der Teilnehmer disqualifiziert?
        /// </summary>
        public bool IsDisqualified
        {
            get { return isDisqualified; }
            set { isDisqualified = value; }
        }

        /// <summary>
        /// Ist der Teilnehmer nicht gestartet?
        /// </summary>
        public bool IsDidNotStart
        {
            get { return isDidNotStart; }
            set { isDidNotStart = value; }
        }

        /// <summary>
        /// Ist der Teilnehmer nicht im Ziel angekommen?
        /// </summary>
        public bool IsDidNotFinish
        {
            get { return isDidNotFinish; }
            set { isDidNotFinish = value; }
        }

        private bool isDisqualified;

        private bool isDidNotStart;

        private bool isDidNotFinish;

        /// <summary>
        /// Bib is kept exactly as given, and the integer and prefix parts come only from ParseBib's
        /// two out values.
        /// </summary>
        public IrmStatusEventArgs(string bib, bool isDisqualified = false, bool isDidNotStart = false, bool isDidNotFinish = false)
        {
            this.Bib = bib;
            int intBib;
            string prefix;
            TimingEvents.ParseBib(bib, out intBib, out prefix);
            this.BibInteger = intBib;
            this.BibPrefix = prefix;
            this.IsDidNotFinish = isDidNotFinish;
            this.IsDidNotStart = isDidNotStart;
            this.IsDisqualified = isDisqualified;
        }

        /// <summary>
        /// No parsing here: bib 42 gives Bib "42", BibInteger 42 and BibPrefix "".
        /// </summary>
        public IrmStatusEventArgs(int bib, bool isDisqualified = false, bool isDidNotStart = false, bool isDidNotFinish = false)
        {
            this.Bib = bib.ToString();
            this.BibInteger = bib;
            this.BibPrefix = "";
            this.IsDidNotFinish = isDidNotFinish;
            this.IsDidNotStart = isDidNotStart;
            this.IsDisqualified = isDisqualified;
        }
    }
}

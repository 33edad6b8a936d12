namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    /// <summary>
    /// A competitor of a heat as the host hands it over: who it is and where it starts.
    /// </summary>
    public class OptiCompetitor
    {
        public int Id { get; set; }
        public int Bib { get; set; }
        public int Lane { get; set; }
        public string Class { get; set; } = "";
        public string Lastname { get; set; } = "";
        public string Firstname { get; set; } = "";
        public string Nation { get; set; } = "";
        public string Club { get; set; } = "";
        public string Team { get; set; } = "";
        public string YearOrBirthday { get; set; } = "";
        public string Gender { get; set; } = "";
        public string City { get; set; } = "";
        public string Code { get; set; } = "";
        public string Horse { get; set; } = "";
        public string HorseDriver { get; set; } = "";
        public string HorseOwner { get; set; } = "";
        public string Reserved1 { get; set; } = "";
        public string Reserved2 { get; set; } = "";
        public string Reserved3 { get; set; } = "";
        public string Reserved4 { get; set; } = "";
        public string Reserved5 { get; set; } = "";
        /// <summary>
        /// The distance covered, in metres.
        /// </summary>
        public decimal Distance { get; set; }

        /// <summary>
        /// Bib and name, e.g. "7 Muster Hans".
        /// </summary>
        public override string ToString()
        {
            return Bib + " " + Lastname + " " + Firstname;
        }
    }
}

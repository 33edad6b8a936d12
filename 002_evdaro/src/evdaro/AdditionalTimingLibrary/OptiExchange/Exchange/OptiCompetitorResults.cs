using evdaro.Competition;
using System;
using System.Linq;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    /// <summary>
    /// Competitor length class that gets communicated by Opti
    /// </summary>
    public class OptiCompetitorResults : OptiCompetitor
    {
        private int index;

        /// <summary>
        /// Display index
        /// </summary>
        public int DisplayIndex
        {
            get { return index; }
            set { index = value; }
        }

        private int rank;

        /// <summary>
        /// Rank
        /// </summary>
        public int Rank
        {
            get { return rank; }
            set { rank = value; }
        }

        private string disq;

        /// <summary>
        /// Details for WCA cross country disqualification
        /// </summary>
        public string Disqualification
        {
            get { return disq; }
            set { disq = value; }
        }

        private int? disq_index;

        /// <summary>
        /// Details for WCA cross country disqualification
        /// </summary>
        public int? DisqualificationIndex
        {
            get { return disq_index; }
            set { disq_index = value; }
        }

        private Time starttime;

        public Time Starttime
        {
            get { return starttime; }
            set { starttime = value; }
        }

        private Time finish_time;

        public Time Finishtime
        {
            get { return finish_time; }
            set { finish_time = value; }
        }

        private Time runtime_internal;

        /// <summary>
        /// Same as RuntimeInCentiseconds, but with more precision
        /// </summary>
        public Time RuntimeInternal
        {
            get { return runtime_internal; }
            set { runtime_internal = value; }
        }

        private Time runtime_display;

        /// <summary>
        /// Run time in autotiming format (hh:mm:ss.000000).
        /// To be displayed when no human needs to read it.
        /// </summary>
        public Time RuntimeDisplay
        {
            get { return runtime_display; }
            set { runtime_display = value; }
        }

        private Precision runtime_display_precision;

        /// <summary>
        /// Determines the precision to correctly display RuntimeDisplay,
        /// depending on the discipline
        /// </summary>
        public Precision RuntimeDisplayPrecision
        {
            get { return runtime_display_precision; }
            set { runtime_display_precision = value; }
        }

        private string diff_to_winner;

        public string DifferenceToWinner
        {
            get { return diff_to_winner; }
            set { diff_to_winner = value; }
        }

        private string diff_to_prev;

        /// <summary>
        /// Time to the previous competitor passed, often used in cycling
        /// </summary>
        public string DifferenceToPrevious
        {
            get { return diff_to_prev; }
            set { diff_to_prev = value; }
        }

        private string reaction_time;

        /// <summary>
        /// Time between the the start over (additional detector)
        /// and the actual start
        /// 
        /// Can be negative in case of a false start
        /// </summary>
        public string ReactionTime
        {
            get { return reaction_time; }
            set { reaction_time = value; }
        }

        private string cycle_time;

        /// <summary>
        /// Often called averagespeed or speed, but honestly cycletime fits to
        /// what this actually is. Also does not make the suspicion "kph?" arise.
        /// </summary>
        public string CycleTime
        {
            get { return cycle_time; }
            set { cycle_time = value; }
        }

        private string kilometer_time;

        /// <summary>
        /// Often called averagespeed, but also not true
        /// Only used in sprint (200 metres flying)
        /// </summary>
        public string KilometerTime
        {
            get { return kilometer_time; }
            set { kilometer_time = value; }
        }

        private int missing_laps;

        /// <summary>
        /// Amount of missing laps before time cap is hit (for number of laps)
        /// </summary>
        public int MissingLaps
        {
            get { return missing_laps; }
            set { missing_laps = value; }
        }

        private string avgSpeed;

        public string AverageSpeed
        {
            get { return avgSpeed; }
            set { avgSpeed = value; }
        }

        private string horseUnits;

        public string HorseUnits
        {
            get { return horseUnits; }
            set { horseUnits = value; }
        }

        private string ausUnits;

        public string AustralianDelta
        {
            get { return ausUnits; }
            set { ausUnits = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public OptiCompetitorResults()
        {
            // The constructor sets the index to 0, not null, so a new instance reports State DNS
            // and HasStatus true until the index is cleared to null.
            DisqualificationIndex = 0;
            Disqualification      = ""; 
            Starttime             = new Time();
            Finishtime            = new Time();
            RuntimeDisplay        = new Time();
            DifferenceToPrevious  = "";
            DifferenceToWinner    = "";
            ReactionTime          = "";
            RuntimeInternal       = new Time();
            KilometerTime         = "";
            AverageSpeed          = "";
            HorseUnits            = "";
            AustralianDelta       = "";
        }

        /// <summary>
        /// Returns the string of this object
        /// </summary>
        /// <returns>The string</returns>
        public override string ToString()
        {
            // A null RuntimeDisplay prints as "0" here, while RuntimeDisplayString gives an empty
            // string for the same case.
            return base.ToString()+" "+(RuntimeDisplay!=null?RuntimeDisplay.ToString(RuntimeDisplayPrecision, false, RoundingMode.Trim):"0");
        }

        /// <summary>
        /// Uses DisqualificationIndex to get emum value
        /// </summary>
        public States State
        {
            get
            {
                // Null is the only value that means no status; every non-null index maps to some
                // non-OK state.
                if (!DisqualificationIndex.HasValue)
                {
                    return States.OK;
                }

                // The order of these cases is the mapping from the exchanged index to the state,
                // so reordering them changes how received data is read.
                switch (DisqualificationIndex)
                {
                    case 0: return States.DNS;
                    case 1: return States.DNF;
                    case 2: return States.DSQ;
                    case 3: return States.CAN;
                    case 4: return States.SUR;
                    case 5: return States.DQR;
                    case 6: return States.DQB;
                    case 7: return States.DQA;
                    case 8: return States.PAF;
                    case 9: return States.GAF;
                    case 10: return States.FAL;
                    case 11: return States.DRL;
                    case 12: return States.FR1;
                    case 13: return States.FR2;
                    case 14: return States.FR3;
                    case 15: return States.FR4;
                    case 16: return States.FR5;
                }
                // Any index outside 0 to 16, including negative values, is treated as DSQ.
                return States.DSQ;
            }
        }

        /// <summary>
        /// Gets the status used in the EVA XML format
        /// </summary>
        public int AthleticaStatus
        {
            get
            {
                // Example: DNF and SUR both give 1, OK gives 3, and every state without its own
                // case falls to 2 like DSQ.
                switch (State)
                {
                    case States.OK: return 3;
                    case States.DNS: return 0;
                    case States.DNF:
                    case States.SUR: return 1;
                    case States.DSQ: return 2;
                    default : return 2;
                }
            }
        }

        /// <summary>
        /// Make string from RuntimeDisplay and RuntimeDisplayPrecision
        /// </summary>
        public string RuntimeDisplayString
        {
            get
            {
                // The null-coalescing fallback also covers a null returned by Time.ToString, so
                // callers always get a string.
                return (RuntimeDisplay == null ? null : RuntimeDisplay.ToString(RuntimeDisplayPrecision, false, RoundingMode.Trim)) ?? "";
            }
        }

        /// <summary>
        /// Get rank as string
        /// Returns an empty string in case of zero, negative or MaxValue...
        /// </summary>
        public string RankString
        {
            get
            {
                // Zero, negatives and int.MaxValue all read as "no rank" and display as empty.
                if(Rank <= 0 || Rank == int.MaxValue)
                {
                    return "";
                }
                else
                {
                    return Rank.ToString();
                }
            }
        }

        /// <summary>
        /// Get bib as string
        /// Returns an empty string in case of zero, negative or MaxValue...
        /// </summary>
        public string BibString
        {
            get
            {
                // The same empty-display rule as RankString applies to bib numbers.
                if(Bib <= 0 || Bib == int.MaxValue)
                {
                    return "";
                }
                else
                {
                    return Bib.ToString();
                }
            }
        }

        /// <summary>
        /// Get lane as string
        /// Returns an empty string in case of zero, negative or MaxValue...
        /// </summary>
        public string LaneString
        {
            get
            {
                // The same empty-display rule as RankString applies to lanes.
                if(Lane <= 0 || Lane == int.MaxValue)
                {
                    return "";
                }
                else
                {
                    return Lane.ToString();
                }
            }
        }

        /// <summary>
        /// Indicates if the competitor has a valid result
        /// (i.e. positive time)
        /// Useful to decide if a man with a DNS/DNF/DSQ status should
        /// still be displayed in the lower third
        /// </summary>
        public bool HasValidResult
        {
            get
            {
                // Only the OK state can count as valid, and it also needs a time above zero, so an
                // OK entry with a zero time is not valid.
                switch (State)
                {
                    case States.OK:
                    {
                        return RuntimeDisplay != null && RuntimeDisplay.Value > 0;
                    }
                }
                
                return false;
            }
        }

        /// <summary>
        /// Indicates if the competitor has a status (other than OK)
        /// </summary>
        public bool HasStatus
        {
            get
            {
                // This is true for every non-null index, including out-of-range values that State
                // turns into DSQ.
                return DisqualificationIndex != null;
            }
        }

        /// <summary>
        /// Gets the lastname,firstname of the person
        /// </summary>
        public string Name
        {
            get
            {
                // No trimming or null handling here; a missing first name still leaves the
                // trailing comma.
                return Lastname + "," + Firstname;
            }
        }

        /// <summary>
        /// Returns a string reresenting the result of this competitor
        /// Uses either RuntimeDisplayString or Disqualification
        /// </summary>
        public string ResultString
        {
            get
            {
                // A valid time wins over the status text; with neither, the result is an empty
                // string.
                if(HasValidResult)
                {
                    return RuntimeDisplayString;
                }
                else if(HasStatus)
                {
                    return Disqualification;
                }

                return "";
            }
        }

    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    /// <summary>
    /// A heat as the host hands it over: where it stands in the meet, its times and wind, and its
    /// competitors with their results.
    /// </summary>
    public class OptiHeat
    {
        public int Id { get; set; }
        public int Nr { get; set; }
        public int SessionId { get; set; }
        public int SessionNr { get; set; }
        public int EventId { get; set; }
        public int EventNr { get; set; }
        /// <summary>
        /// The heat's key in the file it came from or the system it goes to.
        /// </summary>
        public string Tag { get; set; } = "";
        public string HeatName { get; set; } = "";
        public string EventName { get; set; } = "";
        public string SessionName { get; set; } = "";
        public string MeetingName { get; set; } = "";
        public DateTime Date { get; set; } = DateTime.MinValue;
        public Time ScheduledStarttime { get; set; }
        public Time Starttime { get; set; }
        public Time Finishtime { get; set; }
        public Time Runtime { get; set; }
        public Precision RuntimePrecision { get; set; } = Precision.p1_100;
        public int? DistanceMeters { get; set; }
        public string DistanceUser { get; set; }
        public DistanceTypes? DistanceType { get; set; }
        public WindMeasurements? WindMeasurement { get; set; }
        /// <summary>
        /// Null while no wind was measured.
        /// </summary>
        public decimal? Wind { get; set; }
        public WindUnits WindUnit { get; set; }
        public List<OptiCompetitorResults> Competitors { get; set; } = new List<OptiCompetitorResults>();

        /// <summary>
        /// The unit of the wind, e.g. "m/s".
        /// </summary>
        public string WindUnitString
        {
            get
            {
                switch (WindUnit)
                {
                    case WindUnits.MilesPerHour: return "mph";
                    case WindUnits.FeetsPerSecond: return "ft/s";
                    default: return "m/s";
                }
            }
        }

        /// <summary>
        /// The wind with its sign and one decimal, e.g. "+1.3"; empty without wind.
        /// </summary>
        public string WindValueString
        {
            get { return Wind.HasValue ? Wind.Value.ToString("+0.0;-0.0;0.0", System.Globalization.CultureInfo.InvariantCulture) : ""; }
        }

        /// <summary>
        /// The wind and its unit, e.g. "+1.3 m/s"; empty without wind.
        /// </summary>
        public string WindValueUnitString
        {
            get { return Wind.HasValue ? WindValueString + " " + WindUnitString : ""; }
        }

        /// <summary>
        /// Event and heat name, e.g. "100m Men - Heat 2".
        /// </summary>
        public string FullName
        {
            get { return string.Join(" - ", new[] { EventName, HeatName }.Where(name => !string.IsNullOrEmpty(name))); }
        }

        /// <summary>
        /// The full name as it was when UpdateConcenatedName last ran.
        /// </summary>
        public string ConcenatedName { get; set; } = "";

        public void UpdateConcenatedName()
        {
            ConcenatedName = FullName;
        }

        /// <summary>
        /// True once a competitor has a time or a status text.
        /// </summary>
        public bool AnyCompetitorHasResults
        {
            get { return Competitors.Any(c => c.HasValidResult || !string.IsNullOrEmpty(c.Disqualification)); }
        }
    }
}

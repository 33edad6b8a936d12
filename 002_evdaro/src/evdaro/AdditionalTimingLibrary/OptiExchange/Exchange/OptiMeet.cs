using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    /// <summary>
    /// A meet: its sessions, their events and the events' heats.
    /// </summary>
    public class OptiMeet
    {
        public string Name { get; set; } = "";
        public string City { get; set; } = "";
        public string Nation { get; set; } = "";
        public string Organizer { get; set; } = "";
        public string Promoter { get; set; } = "";
        public string Timekeeping { get; set; } = "";
        public string Tag { get; set; } = "";
        public List<OptiSession> Sessions { get; set; } = new List<OptiSession>();

        /// <summary>
        /// Every heat of the meet when no session holds more than one event (one round each);
        /// otherwise none, so the user picks the heats.
        /// </summary>
        public List<OptiHeat> SingleRoundEventHeatsOnly()
        {
            if (Sessions.Any(session => session.Events.Count > 1))
                return new List<OptiHeat>();
            return Sessions.SelectMany(session => session.Events).SelectMany(e => e.Heats).ToList();
        }
    }

    public class OptiSession
    {
        public int Id { get; set; }
        public int Nr { get; set; }
        public string Name { get; set; } = "";
        public string Location { get; set; } = "";
        public string Type { get; set; } = "";
        public DateTime Date { get; set; }
        public string Tag { get; set; } = "";
        public List<OptiEvent> Events { get; set; } = new List<OptiEvent>();
    }

    public class OptiEvent
    {
        public int Id { get; set; }
        public int Nr { get; set; }
        public string Name { get; set; } = "";
        public string Tag { get; set; } = "";
        public int? DistanceMeters { get; set; }
        public string DistanceUser { get; set; }
        public DistanceTypes? DistanceType { get; set; }
        public WindMeasurements? WindMeasurement { get; set; }
        public List<OptiHeat> Heats { get; set; } = new List<OptiHeat>();
    }
}

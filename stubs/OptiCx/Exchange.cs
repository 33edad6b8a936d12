// Stand-in for the exchange types of the OptiC host program (OptiCx.Exchange.Xml and
// OptiCx.Exchange.Infosystem), written from what the Additional Timing Library sets and reads:
// plain classes that the XmlSerializer and the BinaryFormatter write as they stand.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OptiCx.Exchange.Xml
{
    /// <summary>
    /// The fields a heat's start list and its results share for one competitor.
    /// </summary>
    public class ExchangeCompetitor
    {
        public string Id { get; set; }
        public string Bib { get; set; }
        public string Lane { get; set; }
        public string Class { get; set; }
        public string Lastname { get; set; }
        public string Firstname { get; set; }
        public string Nation { get; set; }
        public string Club { get; set; }
        public string Team { get; set; }
        public string Year { get; set; }
        public string Gender { get; set; }
        public string City { get; set; }
        public string Code { get; set; }
        public string HorseDriver { get; set; }
        public string HorseOwner { get; set; }
        public string Horse { get; set; }
        public string Reserved1 { get; set; }
        public string Reserved2 { get; set; }
        public string Reserved3 { get; set; }
        public string Reserved4 { get; set; }
        public string Comment { get; set; }
    }

    public class ExchangeCompetitorHeatResult : ExchangeCompetitor
    {
        public string Rank { get; set; }
        public string State { get; set; }
        public string Disqualification { get; set; }
        public string Runtime { get; set; }
        public string RuntimeFullPrecision { get; set; }
        public string Starttime { get; set; }
        public string Finishtime { get; set; }
        public string Distance { get; set; }
        public string DifferenceToWinner { get; set; }
        public string DifferenceToPrevious { get; set; }
        public string Reaction { get; set; }
        public string HorseUnits { get; set; }
    }

    public class ExchangeCompetitorStartlistEntry : ExchangeCompetitor
    {
    }

    /// <summary>
    /// The fields of a heat that its start list and its results share.
    /// </summary>
    public class ExchangeHeat
    {
        public string Id { get; set; }
        public string HeatId { get; set; }
        public string Name { get; set; }
        public string Nr { get; set; }
        public string SessionId { get; set; }
        public string SessionNr { get; set; }
        public string EventId { get; set; }
        public string EventNr { get; set; }
        public string DistanceMeters { get; set; }
    }

    /// <summary>
    /// A heat's results; a file of them ends with FileExtension.
    /// </summary>
    [XmlRoot("HeatResult")]
    public class ExchangeHeatResult : ExchangeHeat
    {
        public static readonly string FileExtension = ".opti.xml";

        public string Runtime { get; set; }
        public string Starttime { get; set; }
        public string Wind { get; set; }
        public string WindUnit { get; set; }
        [XmlArrayItem("Result")]
        public List<ExchangeCompetitorHeatResult> Results { get; set; } = new List<ExchangeCompetitorHeatResult>();
    }

    [XmlRoot("HeatStartlist")]
    public class ExchangeHeatStartlist : ExchangeHeat
    {
        public string ScheduledStarttime { get; set; }
        [XmlArrayItem("Competitor")]
        public List<ExchangeCompetitorStartlistEntry> Startlist { get; set; } = new List<ExchangeCompetitorStartlistEntry>();
    }

    /// <summary>
    /// The reaction times a start system reports for a heat (the library reads no field of it).
    /// </summary>
    [XmlRoot("ReactionTimes", Namespace = "http://www.opitiming.com/2013/Magellan-14")]
    public class HeatReactiontimes
    {
    }

    public class ReactiontimeCompetitor
    {
    }
}

namespace OptiCx.Exchange.Infosystem
{
    /// <summary>
    /// One heat's result list for the information displays.
    /// </summary>
    [Serializable]
    public class HeatPacket
    {
        public string MeetName { get; set; }
        public string SessionName { get; set; }
        public string EventName { get; set; }
        public string HeatName { get; set; }
        public List<ResultsEntry> Results { get; set; } = new List<ResultsEntry>();
    }

    [Serializable]
    public class ResultsEntry
    {
        public string Rank { get; set; }
        public string Bib { get; set; }
        public string Name { get; set; }
        public string Nation { get; set; }
        public string Time { get; set; }
    }
}

/*
 * Builds ALGE Versatile Exchange XML messages from competitor and heat data and writes them out
 * through a communication port set up by the settings classes at the end. The port connects when
 * it is constructed, but Initialize must run before any Send method, because it creates the
 * protocol object that supplies each message's root element. Each Send method starts from a
 * default fragment named for the message kind. It then adds only the attributes whose values are
 * set, such as positive IDs, non-empty strings and positive times, and passes the element to the
 * helper that transmits it. Received lines go to the base class unchanged.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Competition;
using evdaro.Communication.Timing.Alge;
using evdaro.Settings;
using evdaro.AdditionalTimingLibrary.Localization;

namespace evdaro.AdditionalTimingLibrary.OptiExchange {

    /// <summary>
    /// Output-only port: every method here turns timing objects into XML and sends it on this same
    /// connection.
    /// </summary>
    public class AlgeVersatileExchangeOutputPort : Communication.Communication {
        /// <summary>
        /// Created by Initialize, so it is null between construction and that call.
        /// </summary>
        VersatileExchangeProtocol protocol;
        /// <summary>
        /// Source of the heat in focus, read by SendResults, and of the version used for the
        /// protocol header.
        /// </summary>
        OptiExchange optiExchange;

        /// <summary>
        /// Connects right away, before Initialize has supplied a protocol, so sending has to wait
        /// for Initialize.
        /// </summary>
        public AlgeVersatileExchangeOutputPort(ISynchronizeInvoke synchronizeObject, AlgeVersatileExchangeOutputPortSettings settings) : base(synchronizeObject, settings) {
            Connect();
        }

        public void Initialize(OptiExchange optiExchange) {
            this.optiExchange = optiExchange;
            // The protocol carries the timing application's version string and a localized source
            // name. Calling Initialize again replaces both the protocol and the exchange
            // reference.
            protocol = new VersatileExchangeProtocol(optiExchange.AdditionalTiming.OptiVersion.ToString(), Strings.Alge_Versatile_Exchange_Source_Application);
        }

        public void SendResults(OptiCompetitorResults comp) {
            // A disabled port returns before any XML is built.
            if(!Settings.Enabled) return;
            // A null competitor sends nothing at all.
            if(comp != null) {
                var xml = protocol.GetDefaultFragment("Competitor");
                // The heat in focus supplies the Session, Event and Heat IDs that place the
                // competitor. With no heat in focus, or with IDs of zero or less, those attributes
                // are left out and only the competitor's own attributes are sent.
                var heat = optiExchange.OptiHeatInFocus;
                if(heat != null) {
                    if(heat.SessionId > 0) xml.Add(new XAttribute("Session_ID", heat.SessionId));
                    if(heat.EventId > 0) xml.Add(new XAttribute("Event_ID", heat.EventId));
                    if(heat.Id > 0) xml.Add(new XAttribute("Heat_ID", heat.Id));
                }
                Serialize(comp, xml);
                VersatileExchangeProtocolHelper.Send(xml, this);
            }
        }

        /// <summary>
        /// Writes a competitor's result attributes onto the given element. It is used for a
        /// standalone Competitor message and for each child of Heat_Data. Bib is always written,
        /// and every other attribute only when it holds a meaningful value.
        /// </summary>
        private static void Serialize(OptiCompetitorResults competitor, XElement xml) {
            // ALGE Versatile Exchange: Competitor Attributes
            xml.Add(new XAttribute("Bib", competitor.Bib));
            // Ranks of zero or below and int.MaxValue are both skipped. For example, rank 3 is
            // written as Rank="3", but int.MaxValue never appears.
            if(competitor.Rank > 0 && competitor.Rank < int.MaxValue) xml.Add(new XAttribute("Rank", competitor.Rank));
            if(competitor.Finishtime != null && competitor.Finishtime.Value > 0) xml.Add(new XAttribute("Finish_Time", competitor.Finishtime));
            if(competitor.Lane > 0) xml.Add(new XAttribute("Lane", competitor.Lane));
            if(!String.IsNullOrEmpty(competitor.Disqualification)) xml.Add(new XAttribute("Disqualification", competitor.Disqualification));
            // Times of 24 hours or more are dropped. A run time with TotalHours of 25 therefore
            // produces no Run_Time. The display form uses the competitor's own precision, while
            // Run_Time_Int below always uses 1/10000 precision, and both are trimmed rather than
            // rounded.
            if(competitor.RuntimeDisplay != null && competitor.RuntimeDisplay.Value > 0 && competitor.RuntimeDisplay.TotalHours < 24) xml.Add(new XAttribute("Run_Time", competitor.RuntimeDisplay.ToString(competitor.RuntimeDisplayPrecision, false, RoundingMode.Trim))); // run time with rules for hours,minutes,seconds and milliseconds display
            if(competitor.RuntimeInternal != null && competitor.RuntimeInternal.Value > 0 && competitor.RuntimeInternal.TotalHours < 24) xml.Add(new XAttribute("Run_Time_Int", competitor.RuntimeInternal.ToString(Precision.p1_10000, false, RoundingMode.Trim))); // internal run time with milliseconds displayed as 9999.
            // The invariant format keeps the decimal separator independent of the machine's
            // culture.
            if(competitor.Distance > 0) xml.Add(new XAttribute("Distance", competitor.Distance.ToString(OptiExchange.InvariantFormat)));
            if(!String.IsNullOrEmpty(competitor.DifferenceToWinner)) xml.Add(new XAttribute("DifferenceToWinner", competitor.DifferenceToWinner));
            if(!String.IsNullOrEmpty(competitor.DifferenceToPrevious)) xml.Add(new XAttribute("DifferenceToPrevious", competitor.DifferenceToPrevious));
            if(!String.IsNullOrEmpty(competitor.Reserved4)) xml.Add(new XAttribute("Reserved4", competitor.Reserved4));
            // State is omitted while it has the enum's default value and is otherwise written as
            // the member name.
            if(competitor.State != default) xml.Add(new XAttribute("State", competitor.State.ToString()));
        }

        /// <summary>
        /// Writes the event-level competitor details. Several property names map to different
        /// attribute names: Lastname to Family_Name, Club to Organization, YearOrBirthday to
        /// Birthyear and Gender to Sex. Null and empty strings are both skipped.
        /// </summary>
        private static void Serialize2(OptiCompetitorResults competitor, XElement xml) {
            // ALGE Versatile Exchange: Competitor at Event Level Attributes
            if(!String.IsNullOrEmpty(competitor.Class)) xml.Add(new XAttribute("Class", competitor.Class));
            if(!String.IsNullOrEmpty(competitor.Lastname)) xml.Add(new XAttribute("Family_Name", competitor.Lastname));
            if(!String.IsNullOrEmpty(competitor.Firstname)) xml.Add(new XAttribute("Given_Name", competitor.Firstname));
            if(!String.IsNullOrEmpty(competitor.Nation)) xml.Add(new XAttribute("Nation", competitor.Nation));
            if(!String.IsNullOrEmpty(competitor.Club)) xml.Add(new XAttribute("Organization", competitor.Club));
            if(!String.IsNullOrEmpty(competitor.Team)) xml.Add(new XAttribute("Team", competitor.Team));
            if(!String.IsNullOrEmpty(competitor.YearOrBirthday)) xml.Add(new XAttribute("Birthyear", competitor.YearOrBirthday));
            if(!String.IsNullOrEmpty(competitor.Gender)) xml.Add(new XAttribute("Sex", competitor.Gender));
            if(!String.IsNullOrEmpty(competitor.City)) xml.Add(new XAttribute("City", competitor.City));
            if(!String.IsNullOrEmpty(competitor.Code)) xml.Add(new XAttribute("Code", competitor.Code));
            if(!String.IsNullOrEmpty(competitor.HorseDriver)) xml.Add(new XAttribute("Driver", competitor.HorseDriver));
            if(!String.IsNullOrEmpty(competitor.HorseOwner)) xml.Add(new XAttribute("Owner", competitor.HorseOwner));
            if(!String.IsNullOrEmpty(competitor.Horse)) xml.Add(new XAttribute("Horse", competitor.Horse));
            if(!String.IsNullOrEmpty(competitor.HorseUnits)) xml.Add(new XAttribute("Units", competitor.HorseUnits));
            if(!String.IsNullOrEmpty(competitor.Reserved1)) xml.Add(new XAttribute("Reserved_1", competitor.Reserved1));
            if(!String.IsNullOrEmpty(competitor.Reserved2)) xml.Add(new XAttribute("Reserved_2", competitor.Reserved2));
            if(!String.IsNullOrEmpty(competitor.Reserved3)) xml.Add(new XAttribute("Reserved_3", competitor.Reserved3));
            if(!String.IsNullOrEmpty(competitor.Reserved4)) xml.Add(new XAttribute("Reserved_4", competitor.Reserved4));
            if(!String.IsNullOrEmpty(competitor.Reserved5)) xml.Add(new XAttribute("Reserved_5", competitor.Reserved5));
        }

        /// <summary>
        /// Incoming data needs no handling here, so the base behaviour is kept as is.
        /// </summary>
        protected override void OnLineReceived(object sender, LineReceivedEventArgs e) {
            // Alge Versatile Exchange: Nothing received from ALGE Software.
            base.OnLineReceived(sender, e);
        }

        /// <summary>
        /// Sends one Heat_Data message that holds the heat's own attributes followed by a
        /// Competitor child for each competitor, in the order of heat.Competitors. The heat must
        /// not be null.
        /// </summary>
        internal void SendHeatData(OptiHeat heat) {
            var xml = protocol.GetDefaultFragment("Heat_Data");
            if(heat.SessionId > 0) xml.Add(new XAttribute("Session_ID", heat.SessionId));
            if(heat.EventId > 0) xml.Add(new XAttribute("Event_ID", heat.EventId));
            if(heat.Id > 0) xml.Add(new XAttribute("Heat_ID", heat.Id));
            if(!heat.Tag.IsNullOrEmpty()) xml.Add(new XAttribute("Tag", heat.Tag));
            // With the null-conditional operator, a null time compares as false against zero, so a
            // missing time is skipped just like a zero one.
            if(heat.Starttime?.Value > 0) xml.Add(new XAttribute("Start_Time", heat.Starttime));
            if(heat.Finishtime?.Value > 0) xml.Add(new XAttribute("Finish_Time", heat.Finishtime));
            if(heat.Runtime?.Value > 0) xml.Add(new XAttribute("Run_Time", heat.Runtime));
            if(!String.IsNullOrEmpty(heat.FullName)) xml.Add(new XAttribute("Name", heat.FullName));
            // The wind value and its unit are written together and only when a wind value exists.
            // A measured 0.0 is still written because only null is checked.
            if(heat.Wind != null) {
                // Fixed to one decimal in invariant format, so a wind of 2.04 becomes "2.0".
                xml.Add(new XAttribute("Wind", heat.Wind.Value.ToString("0.0", OptiExchange.InvariantFormat)));
                xml.Add(new XAttribute("WindUnits", heat.WindUnit.ToString()));
            }
            // GetValueOrDefault treats a null distance as 0, so .Value is only read when a
            // positive distance is present.
            if(heat.DistanceMeters.GetValueOrDefault() > 0) xml.Add(new XAttribute("Distance", heat.DistanceMeters.Value.ToString(OptiExchange.InvariantFormat)));
            foreach(var c in heat.Competitors) {
                var comp_xml = new XElement("Competitor");
                Serialize(c, comp_xml);
                xml.Add(comp_xml);
            }

            VersatileExchangeProtocolHelper.Send(xml, this);
        }

        /// <summary>
        /// Manual start message: IDs and Tag as in the other heat messages, plus Time_Of_Day only
        /// when it is positive.
        /// </summary>
        internal void SendHeatStart(HeatStart heatStart) {
            var xml = protocol.GetDefaultFragment("Heat_Start");
            if(heatStart.SessionId > 0) xml.Add(new XAttribute("Session_ID", heatStart.SessionId));
            if(heatStart.EventId > 0) xml.Add(new XAttribute("Event_ID", heatStart.EventId));
            if(heatStart.HeatId > 0) xml.Add(new XAttribute("Heat_ID", heatStart.HeatId));
            if(!heatStart.Tag.IsNullOrEmpty()) xml.Add(new XAttribute("Tag", heatStart.Tag));
            if(heatStart.TimeOfDay != null && heatStart.TimeOfDay.Value > 0) xml.Add(new XAttribute("Time_Of_Day", heatStart.TimeOfDay));
            VersatileExchangeProtocolHelper.Send(xml, this);
        }

        internal void SendHeatStartAuto(HeatStart heatStart) {
            var xml = protocol.GetDefaultFragment("Heat_Start_Auto");
            if(heatStart.SessionId > 0) xml.Add(new XAttribute("Session_ID", heatStart.SessionId));
            if(heatStart.EventId > 0) xml.Add(new XAttribute("Event_ID", heatStart.EventId));
            if(heatStart.HeatId > 0) xml.Add(new XAttribute("Heat_ID", heatStart.HeatId));
            if(!heatStart.Tag.IsNullOrEmpty()) xml.Add(new XAttribute("Tag", heatStart.Tag));
            // Always present on this message and serialized by XAttribute as "true". This is the
            // only difference from Heat_Start apart from the element name.
            xml.Add(new XAttribute("Auto_Start_Finish", true));
            if(heatStart.TimeOfDay != null && heatStart.TimeOfDay.Value > 0) xml.Add(new XAttribute("Time_Of_Day", heatStart.TimeOfDay));
            VersatileExchangeProtocolHelper.Send(xml, this);
        }

        /// <summary>
        /// Intermediate time for a heat: the time of day and the running time are each included
        /// only when they are positive.
        /// </summary>
        internal void SendHeatIntermediate(HeatIntermediate heat) {
            var xml = protocol.GetDefaultFragment("Heat_Intermediate");
            if(heat.SessionId > 0) xml.Add(new XAttribute("Session_ID", heat.SessionId));
            if(heat.EventId > 0) xml.Add(new XAttribute("Event_ID", heat.EventId));
            if(heat.HeatId > 0) xml.Add(new XAttribute("Heat_ID", heat.HeatId));
            if(!heat.Tag.IsNullOrEmpty()) xml.Add(new XAttribute("Tag", heat.Tag));
            if(heat.TimeOfDay?.Value > 0) xml.Add(new XAttribute("Time_Of_Day", heat.TimeOfDay));
            if(heat.Runtime?.Value > 0) xml.Add(new XAttribute("Run_Time", heat.Runtime));
            VersatileExchangeProtocolHelper.Send(xml, this);
        }

        /// <summary>
        /// Same attributes as the intermediate message under the Heat_Finish element, so the
        /// receiver tells the two apart only by element name.
        /// </summary>
        internal void SendHeatFinish(HeatFinish heat) {
            var xml = protocol.GetDefaultFragment("Heat_Finish");
            if(heat.SessionId > 0) xml.Add(new XAttribute("Session_ID", heat.SessionId));
            if(heat.EventId > 0) xml.Add(new XAttribute("Event_ID", heat.EventId));
            if(heat.HeatId > 0) xml.Add(new XAttribute("Heat_ID", heat.HeatId));
            if(!heat.Tag.IsNullOrEmpty()) xml.Add(new XAttribute("Tag", heat.Tag));
            if(heat.TimeOfDay?.Value > 0) xml.Add(new XAttribute("Time_Of_Day", heat.TimeOfDay));
            if(heat.Runtime?.Value > 0) xml.Add(new XAttribute("Run_Time", heat.Runtime));
            VersatileExchangeProtocolHelper.Send(xml, this);
        }

        internal void SendHeatWind(HeatWind heat) {
            var xml = protocol.GetDefaultFragment("Heat_Wind");
            if(heat.SessionId > 0) xml.Add(new XAttribute("Session_ID", heat.SessionId));
            if(heat.EventId > 0) xml.Add(new XAttribute("Event_ID", heat.EventId));
            if(heat.HeatId > 0) xml.Add(new XAttribute("Heat_ID", heat.HeatId));
            if(!heat.Tag.IsNullOrEmpty()) xml.Add(new XAttribute("Tag", heat.Tag));
            // The raw double is written through XAttribute's own conversion, not the "0.0" format
            // used in Heat_Data. The attribute name here is Wind_Units, not WindUnits.
            if(heat.Wind != null) xml.Add(new XAttribute("Wind", heat.Wind.Value));
            // The unit is written even when no wind value is present.
            xml.Add(new XAttribute("Wind_Units", heat.WindUnit));
            VersatileExchangeProtocolHelper.Send(xml, this);
        }
    }

    /// <summary>
    /// Groups any number of output ports. The array starts empty rather than null, so code that
    /// walks Ports can run before any port is configured.
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<AlgeVersatileExchangeOutputSettings>))]
    public class AlgeVersatileExchangeOutputSettings {
        public AlgeVersatileExchangeOutputPortSettings[] Ports { get; set; } = new AlgeVersatileExchangeOutputPortSettings[0];
        public bool SendResultlistOnHeatDataChanged { get; set; }
    }

    [TypeConverter(typeof(ExpandableConverter<AlgeVersatileExchangeOutputPortSettings>))]
    public class AlgeVersatileExchangeOutputPortSettings : Communication.CommunicationSettings {
        /// <summary>
        /// A new port starts enabled on a serial connection with port name "COMx" and 9600 baud,
        /// and these values can be changed afterwards.
        /// </summary>
        public AlgeVersatileExchangeOutputPortSettings() {
            Enabled = true;
            Layer = enumLayer.Serial;
            SerialSettings.Port = "COMx";
            SerialSettings.Baudrate = 9600;
        }

        /// <summary>
        /// Produces the text shown in the property editor. A disabled port shows only the localized
        /// disabled text. An enabled port shows the enabled text followed by the base connection
        /// description, joined by a comma.
        /// </summary>
        public override string ToString() {
            var p = new System.Collections.Generic.List<string>();
            p.Add(Enabled ? Localization.Strings.T0201 : Localization.Strings.T0200);
            if(Enabled) p.Add(base.ToString());
            return String.Join(", ", p);
        }
    }
}

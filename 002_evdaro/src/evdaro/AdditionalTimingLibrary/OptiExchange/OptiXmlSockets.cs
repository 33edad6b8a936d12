/*
 * Runs one OptiXmlSocket per configured port, pushes heat startlists and result lists to them as
 * XML, and turns incoming reaction-time lines into events on the parent. The constructor creates,
 * wires and connects every port at once. OnHeatDataChanged and ExportStartlist each serialize a
 * heat once and send the same text to every port that is currently connected. Errors while
 * building or sending are logged through the parent rather than thrown, and reaction-time parse
 * errors are passed on inside the event args.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Communication;
using evdaro.Communication.Tcp;
using OptiCx.Exchange;
using OptiCx.Exchange.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class OptiXmlSockets
    {
        OptiExchange Parent;

        /// <summary>
        /// Filled once by Init; Reconnect and both send methods walk this list.
        /// </summary>
        internal List<OptiXmlSocket> Ports = new List<OptiXmlSocket>();

        public OptiXmlSockets(OptiExchange optiExchange)
        {
            Parent = optiExchange;

            Init();
        }

        void Init()
        {
            foreach (var settings in Parent.Settings.OptiXmlSocket.Ports)
            {
                var port = new OptiXmlSocket(this, settings);

                Ports.Add(port);

                port.LineReceived += Port_LineReceived;
                port.BytesReceived += Port_BytesReceived;

                port.Connect();
            }
        }

        private void Port_BytesReceived(object sender, BytesReceivedEventArgs e)
        {

        }

        private void Port_LineReceived(object sender, LineReceivedEventArgs e)
        {
            // Only a line holding this exact opening tag, namespace included, counts as a
            // reaction-times message, and any other line is ignored; the whole document has to
            // arrive within that single line to be parsed.
            if (e.Line.Contains("<ReactionTimes xmlns=\"http://www.opitiming.com/2013/Magellan-14\">"))
            {
                LookforReactiontimes(e.Line);
            }
        }

        void LookforReactiontimes(string packet)
        {
            // ReactiontimeCompetitor is given to the serializer as an extra known type.
            var ser = new XmlSerializer(typeof(OptiCx.Exchange.Xml.HeatReactiontimes), new Type[] { typeof(ReactiontimeCompetitor) });

            using (StringReader sr = new StringReader(packet))
            {
                try
                {
                    var results = (OptiCx.Exchange.Xml.HeatReactiontimes)ser.Deserialize(sr);
                    // Both outcomes raise the same callback: success carries the parsed times and
                    // failure carries the exception, so a bad message never escapes this handler.
                    Parent.OnReactiontimesReceived(new HeatReactionTimeEventArgs { Reactiontimes = results });
                }
                catch (Exception ex) { Parent.OnReactiontimesReceived(new HeatReactionTimeEventArgs { Exception = ex }); }
            }
        }

        internal void Reconnect()
        {
            foreach (var port in Ports)
            {
                // The reconnect is forwarded to each port in list order.
                port.Reconnect();
            }
        }

        private System.Xml.XmlWriterSettings GetSettings()
        {
            return new XmlWriterSettings()
            {
                Indent = false,
            };
        }

        internal void OnHeatDataChanged(OptiHeat heat)
        {
            try
            {
                string xml = null;

                // Builds the result object with the same converter that HttpExchange uses for its
                // POST body.
                var exch = OptiXmlExport.ToXmlHeatResult(heat);

                using (StringWriter sww = new StringWriter())
                {
                    // No XML declaration, so the text starts directly with the result element.
                    var settings = new XmlWriterSettings() { OmitXmlDeclaration = true };

                    using (XmlWriter writer = XmlWriter.Create(sww, settings))
                    {
                        XmlSerializer s = new XmlSerializer(exch.GetType());
                        // The single empty namespace entry stops the serializer from adding its
                        // default xsi and xsd namespace declarations.
                        s.Serialize(writer, exch, new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty }));
                    }

                    xml = sww.ToString();
                }

                foreach (var port in Ports)
                {
                    // Disconnected ports are skipped and get nothing for this change.
                    if (port.ConnectionState != enumConnectionState.Connected) continue;

                    port.SendEncapsulated(xml);
                }
            }
            catch (Exception ex)
            {
                // Logged rather than rethrown, so a failing export does not stop the caller.
                Parent.RaiseLogEvent(LogLevels.Exception, "Resultlist error: " + ex.Message, ex);
            }

        }

        internal void ExportStartlist(OptiHeat heat)
        {
            try
            {
                string xml = null;

                // The startlist comes from GetHeatStartlist; serialization and sending mirror
                // OnHeatDataChanged.
                var exch = GetHeatStartlist(heat);

                using (StringWriter sww = new StringWriter())
                {
                    var settings = new XmlWriterSettings() { OmitXmlDeclaration = true };

                    using (XmlWriter writer = XmlWriter.Create(sww, settings))
                    {
                        XmlSerializer s = new XmlSerializer(exch.GetType());
                        s.Serialize(writer, exch, new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty }));
                    }

                    xml = sww.ToString();
                }

                foreach (var port in Ports)
                {
                    if (port.ConnectionState != enumConnectionState.Connected) continue;

                    port.SendEncapsulated(xml);
                }
            }
            catch (Exception ex)
            {
                Parent.RaiseLogEvent(LogLevels.Exception, "Heat startlist export error" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Numeric ids and numbers are copied as strings only when above zero, and the tag only
        /// when non-empty, so other fields stay unset; for example a heat with Id 0 and Nr 3 gives
        /// no HeatId and Nr "3".
        /// </summary>
        public ExchangeHeatStartlist GetHeatStartlist(OptiHeat heat)
        {
            var result = new ExchangeHeatStartlist
            {
                Name=heat.HeatName,
            };

            if (heat.Id>0) result.HeatId=heat.Id.ToString();
            if (!string.IsNullOrEmpty(heat.Tag)) result.Id=heat.Tag;
            if (heat.Nr>0) result.Nr=heat.Nr.ToString();
            if (heat.SessionId>0) result.SessionId=heat.SessionId.ToString();
            if (heat.SessionNr>0) result.SessionNr=heat.SessionNr.ToString();
            if (heat.EventId>0) result.EventId=heat.EventId.ToString();
            if (heat.EventNr>0) result.EventNr=heat.EventNr.ToString();

            // A scheduled start time is written only when present and positive, formatted at
            // Precision.p1_1 with Trim rounding.
            if (heat.ScheduledStarttime!=null && heat.ScheduledStarttime.Value>0)
                result.ScheduledStarttime=heat.ScheduledStarttime.ToString(Competition.Precision.p1_1, true, Competition.RoundingMode.Trim);

            // Distance is written only when set and above zero, formatted with
            // OptiExchange.InvariantFormat.
            if (heat.DistanceMeters != null && heat.DistanceMeters > 0)
                result.DistanceMeters = heat.DistanceMeters.Value.ToString(OptiExchange.InvariantFormat);

            foreach (var competitor in heat.Competitors)
            {
                // One entry per competitor, in the heat's competitor order.
                result.Startlist.Add(GetCompetitorStartlist(competitor));
            }

            return result;
        }

        private ExchangeCompetitorStartlistEntry GetCompetitorStartlist(OptiCompetitorResults competitorResults)
        {
            var result = new ExchangeCompetitorStartlistEntry();

            // ToXmlCompetitor fills the new entry in place.
            OptiXmlExport.ToXmlCompetitor(competitorResults, result);

            return result;
        }
    }

    /// <summary>
    /// A communication endpoint that keeps a back-reference to its OptiXmlSockets and connects as
    /// soon as it is constructed.
    /// </summary>
    public class OptiXmlSocket : Communication.Communication
    {
        readonly OptiXmlSockets Parent;

        public OptiXmlSocket(OptiXmlSockets parent, OptiXmlSocketPortSettings settings) : base(settings)
        {
            Parent = parent;
            Connect();
        }
    }
}

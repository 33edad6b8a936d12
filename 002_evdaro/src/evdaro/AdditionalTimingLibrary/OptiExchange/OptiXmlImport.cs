using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Competition;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Imports Xml Optotrkk meet description file
    /// </summary>
    public class OptiXmlImport
    {
        OptiExchange owner;
        OptiXmlImportSettings settings;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="optiExchange">optiExchange</param>
        public OptiXmlImport(OptiExchange optiExchange)
        {
            owner = optiExchange;
            settings = optiExchange.Settings.OptiXmlImport;
        }
        /// <summary>
        /// Shows a dialog to choose a Optrack meet file and loads it
        /// </summary>
        /// <returns>OptiMeet from file</returns>
        public OptiMeet QueryForEventFile()
        {
            // Opening the dialog in the most recently used directory saves the user from browsing
            // again; an empty or null setting lets the dialog pick its own start folder.
            OpenFileDialog dlg = new OpenFileDialog { Title = Localization.Strings.dupivx, Filter = Localization.Strings.dksxyt };
            dlg.InitialDirectory = settings.MostRecentDirectory;
            if (dlg.ShowDialog() == true)
            {
                // The remembered directory is updated only after the file has loaded, so a load
                // that throws leaves the previous directory in place.
                OptiMeet ret = ProcessMeetFile(dlg.FileName);
                settings.MostRecentDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                return ret;
            }
            // Returns null when the user cancels, so callers must check for null before using the
            // meet.
            return null;
        }
        /// <summary>
        /// Loads Optrack meet file
        /// </summary>
        /// <param name="filename">filename to load</param>
        /// <returns>OptiMeet from file</returns>
        public OptiMeet ProcessMeetFile(string filename)
        {
            // XElement.Load throws on a missing file or malformed XML; nothing here catches it, so
            // the exception reaches the caller.
            System.Xml.Linq.XElement e = System.Xml.Linq.XElement.Load(filename);
            // Missing attributes become empty strings through GetString, so a sparse meet file
            // still loads with blank fields instead of failing.
            return new OptiMeet
            {
                Name = GetString(e.Attribute(evdaro.Assorted.NumericEncoding.lat(3))), City = GetString(e.Attribute(evdaro.Assorted.NumericEncoding.lat(26))),
                Nation = GetString(e.Attribute(evdaro.Assorted.NumericEncoding.lat(27))), Organizer = GetString(e.Attribute(evdaro.Assorted.NumericEncoding.lat(9))),
                Promoter = GetString(e.Attribute(evdaro.Assorted.NumericEncoding.lat(4))), Timekeeping = GetString(e.Attribute(evdaro.Assorted.NumericEncoding.lat(5))),
                Tag = GetString(e.Attribute(evdaro.Assorted.NumericEncoding.lat(20))), 
                Sessions = e.Descendants(evdaro.Assorted.NumericEncoding.lat(33)).Select(GetOptiSession).ToList()
            };
        }
        /// <summary>
        /// Prompts user to select from available heat files
        /// </summary>
        /// <returns>selected OptiHeat</returns>
        public OptiHeat QueryForHeatFile()
        {
            OpenFileDialog dlg = new OpenFileDialog { Title = Localization.Strings.cloksh, Filter = Localization.Strings.mluie };
            dlg.InitialDirectory = settings.MostRecentDirectory;
            if (dlg.ShowDialog() == true)
            {
                OptiHeat ret = ProcessHeatFile(dlg.FileName);
                settings.MostRecentDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                return ret;
            }
            return null;
        }
        /// <summary>
        /// Loads OptiOverlay heat results file
        /// </summary>
        /// <param name="filename">filename to load</param>
        /// <returns>OptiHeat from results</returns>
        public OptiHeat ProcessHeatFile(string filename)
        {
            // Loading a heat file also throws on bad XML; the file name is passed on so the heat
            // can use it as its tag when the XML has none.
            System.Xml.Linq.XElement e = System.Xml.Linq.XElement.Load(filename);
            return GetHeat(e, filename);
        }
        /// <summary>
        /// Create OptiHeat from XML node
        /// </summary>
        /// <param name="xml">node to use</param>
        /// <param name="tag">fill OptiHeat tag if not present in XML</param>
        /// <returns>generated OptiHeat</returns>
        OptiHeat GetHeat(System.Xml.Linq.XElement xml, string tag = null)
        {
            // Numeric attributes that are missing or unparsable read as 0, but distance and wind
            // stay null when absent, so "not given" is kept apart from zero.
            OptiHeat ret = new OptiHeat
            {
                HeatName = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(11))), ScheduledStarttime = new Time(GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(12))), true),
                Nr = GetInt(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(13))), Tag = xml.Attribute(evdaro.Assorted.NumericEncoding.lat(14)) == null ? tag ?? "" : GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(14))),
                DistanceMeters = xml.Attribute(evdaro.Assorted.NumericEncoding.lat(21)) == null? (int?)null : GetInt(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(21))),
                WindMeasurement = xml.Attribute(evdaro.Assorted.NumericEncoding.lat(15)) == null ? (WindMeasurements?)null : (WindMeasurements?)Enum.Parse(typeof(WindMeasurements), "lat(10)" + xml.Attribute(evdaro.Assorted.NumericEncoding.lat(15)).Value, true),
                DistanceUser = xml.Attribute(evdaro.Assorted.NumericEncoding.lat(22)) == null ? null : xml.Attribute(evdaro.Assorted.NumericEncoding.lat(22)).Value,
                DistanceType = xml.Attribute(evdaro.Assorted.NumericEncoding.lat(22)) != null ? DistanceTypes.User : (xml.Attribute(evdaro.Assorted.NumericEncoding.lat(28)) == null ? (DistanceTypes?)null : (DistanceTypes?)Enum.Parse(typeof(DistanceTypes), xml.Attribute(evdaro.Assorted.NumericEncoding.lat(28)).Value, true)),
                Competitors = xml.Descendants(evdaro.Assorted.NumericEncoding.lat(6)).Select(GetOptiCompetitorResult).ToList()
            };
            return ret;

        }
        /// <summary>
        /// Get time from input
        /// </summary>
        /// <param name="attribute">attribute to use</param>
        /// <returns>time from attribute</returns>
        Time GetTime(System.Xml.Linq.XAttribute attribute)
        {
            // A missing attribute gives a default Time rather than null, so callers can use the
            // start time without a null check.
            return attribute != null ? new Time(attribute.Value, true) : new Time();
        }
        /// <summary>
        /// get date from attribute
        /// </summary>
        /// <param name="attribute">attribute to use</param>
        /// <returns>date from attribute</returns>
        DateTime GetDate(System.Xml.Linq.XAttribute attribute)
        {
            if (attribute != null)
            {
                // The date must match the exact format in the invariant culture; anything else,
                // including a missing attribute, gives DateTime.MinValue, which other code treats
                // as "no date".
                if (DateTime.TryParseExact(attribute.Value, evdaro.Assorted.NumericEncoding.lat(29), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dt))
                    return dt;
            }

            return DateTime.MinValue;
        }
        /// <summary>
        /// get decimal from attribute
        /// </summary>
        /// <param name="attribute">attribute to use</param>
        /// <returns>decimal from attribute</returns>
        decimal GetDecimal(System.Xml.Linq.XAttribute attribute)
        {
            if (attribute != null)
            {
                // decimal.TryParse uses the invariant culture, so the value reads the same on every
                // machine; an unreadable value falls back to 0.
                if (decimal.TryParse(attribute.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal dec))
                    return dec;
            }
            return 0;
        }
        /// <summary>
        /// Gets a string value from XML
        /// </summary>
        /// <param name="node">node to use</param>
        /// <param name="key">key to seek for</param>
        /// <returns>attribute value or empty string</returns>
        string GetValue(XmlNode node, string key)
        {
            // Uses the older XmlNode API; a missing key gives an empty string, matching GetString.
            XmlAttribute attr = node.Attributes[key];
            return attr?.Value ?? "";
        }
        /// <summary>
        /// Get string from attribute
        /// </summary>
        /// <param name="attribute">attribute to use</param>
        /// <returns>string from attribute</returns>
        string GetString(System.Xml.Linq.XAttribute attribute)
        {
            return attribute == null ? "" : attribute.Value;
        }
        /// <summary>
        /// Get int from attribute
        /// </summary>
        /// <param name="attribute">attribute to use</param>
        /// <returns>int from attribute</returns>
        int GetInt(System.Xml.Linq.XAttribute attribute)
        {
            if (attribute != null)
            {
                // Missing or non-numeric values both give 0, so a bib or lane of 0 can mean
                // "absent".
                if (int.TryParse(attribute.Value, out int i))
                    return i;
            }
            return 0;
        }
        /// <summary>
        /// Get OptiSession from node
        /// </summary>
        /// <param name="xml">node to use</param>
        /// <returns>new OptiSeesion from node</returns>
        OptiSession GetOptiSession(System.Xml.Linq.XElement xml)
        {
            // Events are gathered with Descendants, so they are found at any depth below the
            // session, not only as direct children.
            return new OptiSession
            {
                Name = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(30))), Nr = GetInt(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(31))), Location = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(11))),
                Type = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(24))), Date = GetDate(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(25))), Tag = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(9))),
                Events = xml.Descendants(evdaro.Assorted.NumericEncoding.lat(7)).Select(GetOptiEvent).ToList()
            };
        }
        /// <summary>
        /// Get OptiEvent
        /// </summary>
        /// <param name="xml">node to use</param>
        /// <returns>new OptiEvent from node</returns>
        OptiEvent GetOptiEvent(System.Xml.Linq.XElement xml)
        {
            // Heats here get no fallback tag, so a heat without a tag attribute ends up with an
            // empty tag.
            OptiEvent ret = new OptiEvent
            {
                Name = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(11))), Nr = GetInt(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(32))),
                DistanceMeters = xml.Attribute(evdaro.Assorted.NumericEncoding.lat(16)) == null ? (int?)null : GetInt(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(16))),
                WindMeasurement = xml.Attribute(evdaro.Assorted.NumericEncoding.lat(15)) == null ? (WindMeasurements?)null : (WindMeasurements?)Enum.Parse(typeof(WindMeasurements), "lat(10)" + xml.Attribute(evdaro.Assorted.NumericEncoding.lat(15)).Value, true),
                DistanceUser = xml.Attribute(evdaro.Assorted.NumericEncoding.lat(22)) == null ? null : xml.Attribute(evdaro.Assorted.NumericEncoding.lat(22)).Value,
                DistanceType = xml.Attribute(evdaro.Assorted.NumericEncoding.lat(22)) != null ? DistanceTypes.User : (xml.Attribute(evdaro.Assorted.NumericEncoding.lat(28)) == null ? (DistanceTypes?)null : (DistanceTypes?)Enum.Parse(typeof(DistanceTypes), xml.Attribute(evdaro.Assorted.NumericEncoding.lat(28)).Value, true)),
                Tag = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(23))), Heats = xml.Descendants(evdaro.Assorted.NumericEncoding.lat(8)).Select(GetOptiHeat).ToList()
            };
            return ret;
        }
        /// <summary>
        /// Get OptiHeat from node
        /// </summary>
        /// <param name="xml">node to use</param>
        /// <returns>new OptiHeat from node</returns>
        OptiHeat GetOptiHeat(System.Xml.Linq.XElement xml)
        {
            return GetHeat(xml);
        }
        /// <summary>
        /// Get OptiCompetitorResult from XML node
        /// </summary>
        /// <param name="xml">node to use</param>
        /// <returns>new OptiCompetitorResults from node</returns>
        OptiCompetitorResults GetOptiCompetitorResult(System.Xml.Linq.XElement xml)
        {
            // Every competitor field is read leniently; an unreadable distance is 0 and a missing
            // start time is a default Time.
            OptiCompetitorResults ret = new OptiCompetitorResults
            {
                Bib = GetInt(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(17))), Lane = GetInt(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(33))),
                Lastname = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(34))), Firstname = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(35))), 
                Nation = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(27))), Club = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(1))),
                Code = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(2))), Gender = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(36))),
                Horse = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(37))), HorseDriver = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(38))), HorseOwner = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(39))),
                City = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(26))), Team = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(10))), Class = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(40))), 
                Reserved1 = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(19))), Reserved2 = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(18))), Reserved3 = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(0))), 
                Reserved4 = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(41))), Reserved5 = GetString(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(42))), Distance = GetDecimal(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(16))),
                Starttime = GetTime(xml.Attribute(evdaro.Assorted.NumericEncoding.lat(12)))
            };
            return ret;
        }
    }
}

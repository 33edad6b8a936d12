using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// The separators of FinishLynx files and of the heat tags built from them.
    /// </summary>
    public static class FinishLynxColumnSeparator
    {
        public const string Sep = ",";
        public const string EventRoundSep = ":";
        public const string EventHeatSep = ":";
    }

    /// <summary>
    /// The wind units as a FinishLynx file writes them.
    /// </summary>
    public static class FinishLynxColumnWindUnitValue
    {
        public const string mps = "m/s";
        public const string mph = "mph";
        public const string fps = "ft/s";
    }

    /// <summary>
    /// Reads a FinishLynx event file (.evt, .raw): a line "event,round,heat,name,..." opens a heat,
    /// the lines below it that start with a comma are its entrants ",id,lane,last name,first
    /// name,affiliation", and lines starting with ';' are comments. Each event becomes a session,
    /// each round an event of it and each heat a heat, tagged with FinishLynxTag.
    /// </summary>
    public class FinishLynxImport
    {
        private OptiExchange optiExchange;

        public FinishLynxImport(OptiExchange optiExchange)
        {
            this.optiExchange = optiExchange;
        }

        public OptiMeet ProcessEventFile(string filename)
        {
            OptiMeet meet = new OptiMeet { Name = Path.GetFileNameWithoutExtension(filename) };
            OptiHeat heat = null;
            foreach (string line in File.ReadAllLines(filename, Encoding.GetEncoding("ISO-8859-1")))
            {
                if (line.Trim().Length == 0 || line.StartsWith(";"))
                    continue;
                string[] fields = line.Split(new[] { FinishLynxColumnSeparator.Sep }, System.StringSplitOptions.None);
                if (line.StartsWith(FinishLynxColumnSeparator.Sep))
                {
                    if (heat != null)
                        heat.Competitors.Add(Entrant(fields));
                    continue;
                }
                if (fields.Length < 3)
                    continue;
                FinishLynxTag tag = FinishLynxTag.HeatFromEventFile(optiExchange, fields.Take(4).ToArray());
                OptiSession session = meet.Sessions.FirstOrDefault(s => s.Tag == tag.ToEventTag());
                if (session == null)
                    meet.Sessions.Add(session = new OptiSession { Tag = tag.ToEventTag(), Nr = fields[0].ToBib(), Name = tag.Name });
                OptiEvent round = session.Events.FirstOrDefault(e => e.Tag == tag.ToRoundTag());
                if (round == null)
                    session.Events.Add(round = new OptiEvent { Tag = tag.ToRoundTag(), Nr = fields[1].ToBib(), Name = tag.Name });
                heat = Heat(tag, fields);
                round.Heats.Add(heat);
            }
            return meet;
        }

        /// <summary>
        /// The heat a header line "event,round,heat,name,..." opens; the .lif result import reads
        /// its header the same way.
        /// </summary>
        internal static OptiHeat Heat(FinishLynxTag tag, string[] fields)
        {
            return new OptiHeat { Tag = tag.ToHeatTag(), Nr = fields[2].ToBib(), EventNr = fields[0].ToBib(), HeatName = tag.Name, EventName = tag.Name };
        }

        /// <summary>
        /// The entrant of a line ",id,lane,last name,first name,affiliation"; a .lif result line
        /// has the place in front.
        /// </summary>
        internal static OptiCompetitorResults Entrant(string[] fields)
        {
            return new OptiCompetitorResults
            {
                Bib = Field(fields, 1).ToBib(),
                Lane = Field(fields, 2).ToBib(),
                Lastname = Field(fields, 3),
                Firstname = Field(fields, 4),
                Club = Field(fields, 5)
            };
        }

        private static string Field(string[] fields, int index)
        {
            return index < fields.Length ? fields[index].Trim() : "";
        }
    }

    [TypeConverter(typeof(ExpandableConverter<FinishLynxImportSettings>))]
    public class FinishLynxImportSettings
    {
        /// <summary>
        /// A file whose events have one round each gives all its heats without asking.
        /// </summary>
        public bool ImportAllHeatsIfContainsSingleRoundOnly { get; set; } = true;

        /// <summary>
        /// Event numbers become three digits and heat numbers two, e.g. "7,1,3" gives "007:1:03".
        /// </summary>
        public bool ImportStandardFinishLynxHeatNumberFormat { get; set; }

        /// <summary>
        /// The tag keeps the file's numbers as they stand.
        /// </summary>
        public bool AustralianGreyhoundMapping { get; set; }

        public override string ToString()
        {
            return "";
        }
    }
}

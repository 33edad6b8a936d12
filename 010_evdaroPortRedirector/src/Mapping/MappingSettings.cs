/*
 * Persisted description of one mapping: which port indices act as source and destination, the
 * forwarding direction and mode, whether it is enabled, and optional log file names. The
 * constructor's defaults give a nameless, enabled, two-way line mapping with no ports.
 */
using evdaro.Settings;
using System.ComponentModel;

namespace evdaro.PortRedirector.Mapping
{
    [TypeConverter(typeof(ExpandableConverter<MappingSettings>))]
    public class MappingSettings
    {
        public string Name { get; set; }

        /// <summary>
        /// Indices into the application's port settings array; entries out of range are ignored
        /// when the mapping is built.
        /// </summary>
        public int[] SourcePortIndices { get; set; }
        public int[] DestinationPortIndices { get; set; }
        public Directions Direction { get; set; }
        public Modes Mode { get; set; }
        public bool Enabled { get; set; }
        public string LogFilename { get; set; }
        public string LogWithTimestampsFilename { get; set; }

        public MappingSettings()
        {
            this.Name = "";
            this.SourcePortIndices = new int[] { };
            this.DestinationPortIndices = new int[] { };
            this.Direction = Directions.BothWays;
            this.Mode = Modes.Lines;
            this.Enabled = true;
        }

        public override string ToString()
        {
            // For example, a disabled mapping named Lab with sources {0,1}, destination {2},
            // BothWays and Lines reads "DISABLED Lab - 0,1=>2 (BothWays, Lines)".
            return (this.Enabled ? "" : "DISABLED ") + (!string.IsNullOrEmpty(this.Name) ? this.Name + " - " : "") + this.ArrayToString(this.SourcePortIndices) + "=>" + this.ArrayToString(this.DestinationPortIndices) + " (" + this.Direction.ToString() + ", " + this.Mode.ToString() + ")";
        }

        private string ArrayToString(int[] arr)
        {
            string s = "";
            for (int i = 0; i < arr.Length; i++)
            {
                s += arr[i].ToString();
                if (i < arr.Length - 1) s += ",";
            }

            return s;
        }

        public string ModeAndDirection
        {
            get
            {
                return "Direction: " + this.Direction.ToString() + ", Mode: " + this.Mode.ToString();
            }
        }

        public enum Directions
        {
            SourceToDestination,
            DestinationToSource,
            BothWays
        }
        public enum Modes
        {
            Bytes,
            Lines
        }
    }
}

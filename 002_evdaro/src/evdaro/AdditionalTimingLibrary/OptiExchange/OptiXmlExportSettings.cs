/*
 * Holds the XML export options: enabled by default, an optional automatic target folder, a
 * read-only last-used folder and a filename template whose placeholders the export replaces.
 * ToString shows only the enabled or disabled state.
 */
using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.Settings;
using System.ComponentModel;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    [TypeConverter(typeof(ExpandableConverter<OptiXmlExportSettings>))]
    public class OptiXmlExportSettings
    {
        public bool Enabled { get; set; } = true;

        public string AutomaticExportDirectory { get; set; }

        [ReadOnly(true)]
        public string MostRecentDirectory { get; set; } = "";

        public string DefaultFilename { get; set; } = "Heat {name} {nr}"; 


        public override string ToString()
        {
            return (Enabled ? Strings.Enabled : Strings.Disabled);
        }
    }
}

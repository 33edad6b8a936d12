using evdaro.Settings;
using System.Linq;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Set OptiXmlImport settings
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(ExpandableConverter<OptiXmlImportSettings>))]
    public class OptiXmlImportSettings
    {
        /// <summary>
        /// Directory to load event files from
        /// </summary>
        [System.ComponentModel.ReadOnly(true)]
        public string MostRecentDirectory { get; set; }
        /// <summary>
        /// ToString override
        /// </summary>
        /// <returns>empty</returns>
        public override string ToString()
        {
            // Returns an empty string so the expandable settings entry shows no summary text next
            // to its name.
            return "";
        }
    }
}

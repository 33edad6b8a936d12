using evdaro.Settings;
using System.ComponentModel;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Provide settings for Legacy Excel Text Export
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<LegacyExcelTextFileExportSettings>))]
    public class LegacyExcelTextFileExportSettings
    {
        /// <summary>
        /// Use legacy Excel text file export
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Last exported directory
        /// </summary>
        [ReadOnly(true)]
        public string MostRecentDirectory { get; set; }
        /// <summary>
        /// ToString Override
        /// </summary>
        /// <returns>string to display</returns>
        public override string ToString()
        {
            // The summary shows only whether the export is on, since the directory is read-only
            // here.
            if (!Enabled)
                return Localization.Strings.eyx;
            return Localization.Strings.eyy;
        }
    }
}

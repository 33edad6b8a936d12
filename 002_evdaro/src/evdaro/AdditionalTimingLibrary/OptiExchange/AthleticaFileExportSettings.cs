using System;
using System.ComponentModel;
using evdaro.Communication.Wpf;
using evdaro.Communication;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Settings for athletica file export
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<AthleticaFileExportSettings>))]
    public class AthleticaFileExportSettings
    {
        /// <summary>
        /// Enables export to athletica
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Returns or sets the most recent actually used directory
        /// </summary>
        [ReadOnly(true)]
        public string MostRecentDirectory { get; set; }

        /// <summary>
        /// Returns string representation
        /// </summary>
        /// <returns>String representing settings</returns>
        public override string ToString()
        {
            // Reuses the yes and no texts of the Alge output settings, so both show the same
            // wording.
            return Enabled ? Localization.Strings.AlgeOutputSettings_EnabledToString_Yes : Localization.Strings.AlgeOutputSettings_EnabledToString_No;
        }
    }
}

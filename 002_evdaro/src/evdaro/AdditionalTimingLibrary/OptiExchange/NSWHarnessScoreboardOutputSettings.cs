/*
 * Holds the settings for the results scoreboard output, which starts disabled and uses a serial
 * link built by CreateSerial with 19200 as its baud argument. Text is ISO-8859-15 and lines end
 * with bytes 13 and 10. It also holds the margins switch and the runtime display precision (p1_10
 * by default) that the output reads while building each line.
 */
using System.Collections.Generic;
using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.Communication;
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class NSWHarnessScoreboardOutputSettings : CommunicationSettings
    {
        public bool IncludeMargins { get; set; }

        public Precision DisplayPrecision { get; set; } = Precision.p1_10;

        public NSWHarnessScoreboardOutputSettings()
        {
            Enabled = false;
            Layer = enumLayer.Serial;
            SerialSettings.Baudrate = 2400;
            SerialSettings = CreateSerial("COMx", 19200, false).SerialSettings;

            Encoding = "ISO-8859-15";
            LineEndDelimiter = new[] { 13, 10};
        }

        /// <summary>
        /// Shows only the disabled state, or the enabled state followed by the base description,
        /// joined with commas.
        /// </summary>
        public override string ToString()
        {
            List<string> props = new List<string>();
            props.Add(Enabled ? Strings.Enabled : Strings.Disabled);

            if (Enabled)
            {
                props.Add(base.ToString());
            }
            return string.Join(", ", props);
        }
    }
}

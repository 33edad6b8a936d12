/*
 * Holds the settings for the start-list scoreboard output, which starts disabled and uses a serial
 * link built by CreateSerial with 19200 as its baud argument and ISO-8859-15 text. Each line is
 * framed by byte 2 at its start and bytes 3, 13 and 10 at its end. SendOutOnHeatChange is switched
 * on by default.
 */
using System.Collections.Generic;
using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.Communication;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class NSWHarnessStartlistScoreboardOutputSettings : CommunicationSettings
    {
        public bool SendOutOnHeatChange { get; set; }

        public NSWHarnessStartlistScoreboardOutputSettings()
        {
            Enabled = false;
            Layer = enumLayer.Serial;
            SerialSettings.Baudrate = 2400;
            SerialSettings = CreateSerial("COMx", 19200, false).SerialSettings;

            Encoding = "ISO-8859-15";
            LineBeginDelimiter = new[] { 2 };
            LineEndDelimiter = new[] { 3, 13, 10 };
            SendOutOnHeatChange = true;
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

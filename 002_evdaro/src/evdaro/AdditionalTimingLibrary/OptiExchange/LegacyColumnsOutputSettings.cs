/*
 * Supplies the legacy-columns channel defaults and a summary string. The channel starts disabled,
 * on serial port "COMx" at 9600 baud, with ISO-8859-15 encoding and CR LF line ends.
 */
using evdaro.Communication;
using System.Collections.Generic;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Letacy COLUMNS Output settings
    /// </summary>
    public class LegacyColumnsOutputSettings : CommunicationSettings
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LegacyColumnsOutputSettings()
        {
            Enabled = false;
            Layer = Communication.CommunicationSettings.enumLayer.Serial;
            SerialSettings.Baudrate = 2400;
            SerialSettings = CreateSerial("COMx", 9600, false).SerialSettings;
            Encoding = "ISO-8859-15";
            // Line ends use carriage return (0x0d) followed by line feed (0x0a).
            LineEndDelimiter = new int[] { 0x0d, 0x0a };
        }
        /// <summary>
        /// ToString Override
        /// </summary>
        /// <returns>String to display</returns>
        public override string ToString()
        {
            List<string> elements = new List<string>();
            // The summary always starts with the enabled or disabled text. The base description is
            // appended only when the channel is enabled.
            elements.Add(Enabled ? Localization.Strings.eyy : Localization.Strings.eyx);
            if (Enabled)
                elements.Add(base.ToString());
            return string.Join(@", ", elements);
        }
    }
}

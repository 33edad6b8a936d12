using System;
using System.Collections.Generic;
using System.ComponentModel;
using evdaro.Communication.Wpf;
using evdaro.Communication;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Settings for Alge output ports
    /// </summary>
    /// <remarks>
    /// Manual: https://www.alge-timing.com/upload/Produkte/AT-Protokoll/ATProtocol-Commands.pdf
    /// </remarks>
    [TypeConverter(typeof(ExpandableConverter<AlgeOutputSettings>))]
    public class AlgeOutputSettings : CommunicationSettings
    {
        /// <summary>
        /// Initializes new instance
        /// </summary>

        public AlgeOutputSettings()
        {
            // A new port starts disabled on a serial layer at 9600 baud, with a placeholder port
            // name that must be replaced before use.
            Enabled = false;
            Layer = enumLayer.Serial;
            SerialSettings.Port = "COMx";
            SerialSettings.Baudrate = 9600;
        }

        /// <summary>
        /// Sends channeltime over port
        /// </summary>
        public bool SendChanneltime { get; set; } = true;

        /// <summary>
        /// Sends runtime over port
        /// </summary>
        public bool SendRuntime { get; set; } = true;

        /// <summary>
        /// Sends heatstart over port
        /// </summary>
        public bool SendHeatStart { get; set; } = true;

        /// <summary>
        /// Sends Heatfinish over port
        /// </summary>
        public bool SendHeatFinish { get; set; } = true;

        /// <summary>
        /// Sends Heatintermediate over port
        /// </summary>
        public bool SendHeatIntermediate { get; set; } = true;

        /// <summary>
        /// Starts video recording when the configured channel is received from this device
        /// </summary>
        public bool TriggerRecordingOnChanneltime { get; set; }

        /// <summary>
        /// Channel received from this device that starts video recording
        /// </summary>
        public string RecordingChannelIn { get; set; } = "C1";

        /// <summary>
        /// Duration of recording (msec)
        /// </summary>
        public int RecordingDuration { get; set; } = 800;

        /// <summary>
        /// Returns string representation
        /// </summary>
        /// <returns>String representing settings</returns>

        public override string ToString()
        {
            // A disabled port shows only the "no" text, and base connection details are added only
            // when the port is enabled.
            var Strings = new List<string>();

            Strings.Add(Enabled ? Localization.Strings.AlgeOutputSettings_EnabledToString_Yes : Localization.Strings.AlgeOutputSettings_EnabledToString_No);
            if (Enabled) Strings.Add(base.ToString());

            return String.Join(", ", Strings);
        }
    }
}

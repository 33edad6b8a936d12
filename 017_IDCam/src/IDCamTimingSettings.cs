/*
 * Holds the serializable timing configuration. It covers the device list, the Timy USB settings,
 * the channel text that triggers recording and the one that raises evaluation markers, and two
 * Timy options that default to off.
 */
using System;
using System.Collections.Generic;
using evdaro.Settings;
using System.ComponentModel;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Usb;

namespace IDCam
{
    [Serializable, TypeConverter(typeof(ExpandableConverter<IDCamTimingSettings>))]
    public class IDCamTimingSettings
    {

        public List<TimingSettings> Timing { get; set; }
        public AlgeTimyUsbSettings TimyUsb { get; set; }

        public string RecordChannel { get; set; }
        public string EvaluationMarkerChannel { get; set; }

        public bool UseTimyFlanke { get; set; }
        public bool UseTimyPcTimerChecksum { get; set; }

        /// <summary>
        /// Initialisiert die Einstellungen neu.
        /// </summary>
        public IDCamTimingSettings()
        {
            Timing = new List<TimingSettings>();
            TimyUsb = new AlgeTimyUsbSettings();

            RecordChannel = GetAllChannels();
            EvaluationMarkerChannel = GetAllChannels();

            UseTimyFlanke = false;
            UseTimyPcTimerChecksum = false;
        }

        private string GetAllChannels()
        {
            // Channel settings are tested with string containment in Timing, so this
            // space-separated default accepts every listed channel in either case, plus the speed
            // token.
            return "C0 C1 C2 C3 C4 C5 C6 C7 C8 C9 c0 c1 c2 c3 c4 c5 c6 c7 c8 c9 kmh";
        }
    }
}

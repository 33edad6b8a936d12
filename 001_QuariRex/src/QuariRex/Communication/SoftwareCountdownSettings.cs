/*
 * Holds the countdown timing settings: whether the countdown runs, at which remaining seconds the
 * horn and relay switch, how long each stays on, and whether a new countdown follows the start.
 * The defaults are 3 and 5 seconds before the start, a horn of 0.5 s or 1 s, a relay of 1 s, and a
 * 3 s delay.
 */
using System;
using System.ComponentModel;
using evdaro.Competition;
using evdaro.Settings;

namespace QuariRex.Communication
{
    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<SoftwareCountdownSettings>))]
    public class SoftwareCountdownSettings
    {
        public bool Enabled { get; set; }
        public int StartCadenceBeforeStartSeconds { get; set; } = 3;
        public Time HornDurationPreStart { get; set; } = Time.FromSeconds(0.5f);
        public Time HornDurationStart { get; set; } = Time.FromSeconds(1f);
        public Time RelaisDuration { get; set; } = Time.FromSeconds(1f);
        public int ImpulseOutBeforeStartSeconds { get; set; } = 5;
        /// <summary>
        /// Time after zero before the signal returns to running and any automatic restart happens.
        /// </summary>
        public Time DelayAfterStart { get; set; } = Time.FromSeconds(3);
        public bool StartNewCountdownAutomatically { get; set; } = true;
    }
}

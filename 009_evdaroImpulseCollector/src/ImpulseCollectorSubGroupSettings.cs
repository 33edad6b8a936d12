/*
 * Serializable settings for one subgroup: the source port index and channel, plus the destination
 * port index, an optional channel override and two output switches. ToString summarizes the
 * mapping as "Name (#src (channel) => #dst (channel))".
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.ImpulseCollector
{
    [TypeConverter(typeof(evdaro.Settings.ExpandableConverter<ImpulseCollectorSubGroupSettings>))]
    [Serializable]
    public class ImpulseCollectorSubGroupSettings
    {
        #region General
        public string Name { get; set; }
        public int? SourcePortIndex { get; set; } = null;
        public string SourceChannel { get; set; }
        public string SourcePortAlgeDeviceSerialNumber { get; set; } = null;
        #endregion General

        #region Destination
        public bool DestinationOutputEnabled { get; set; }
        /// <summary>
        /// Stage output also needs DestinationOutputEnabled. Only this switch defaults to on.
        /// </summary>
        public bool DestinationStageOutputEnabled { get; set; } = true;
        public int? DestinationPortIndex { get; set; } = null;
        public string DestinationPortChannel { get; set; }    
        public bool IsDestinationOutputSet => DestinationPortIndex != null;
        #endregion Destination

        public override string ToString()
        {
            return $"{Name} (#{SourcePortIndex} ({SourceChannel}) => #{DestinationPortIndex} ({DestinationPortChannel}))";
        }
    }
}

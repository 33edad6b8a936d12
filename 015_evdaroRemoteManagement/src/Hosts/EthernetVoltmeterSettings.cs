using System.ComponentModel;
using evdaro.Settings;

namespace evdaro.RemoteManagement.Hosts
{
    /// <summary>
    /// Settings of an Ethernet voltmeter; its alarm level is the program's Settings.VoltageAlarm.
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<EthernetVoltmeterSettings>))]
    public class EthernetVoltmeterSettings : HostSettings
    {
    }
}

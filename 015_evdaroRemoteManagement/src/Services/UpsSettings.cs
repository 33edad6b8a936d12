using System.ComponentModel;
using evdaro.Settings;

namespace evdaro.RemoteManagement.Services
{
    /// <summary>
    /// Settings of an APC UPS on a serial port.
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<UpsSettings>))]
    public class UpsSettings : ServiceSettings
    {
        /// <summary>
        /// The serial port's name, e.g. COM1.
        /// </summary>
        public string Port { get; set; }

        public UpsSettings()
        {
            this.Port = "COM1";
        }
    }

    /// <summary>
    /// Settings of an APC UPS on USB.
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<UpsUsbSettings>))]
    public class UpsUsbSettings : ServiceSettings
    {
        /// <summary>
        /// Picks one of several APC UPS on USB; empty takes the first found.
        /// </summary>
        public string SerialNumber { get; set; }

        public UpsUsbSettings()
        {
            this.SerialNumber = "";
        }
    }
}

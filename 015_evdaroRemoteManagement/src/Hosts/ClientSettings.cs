using System.ComponentModel;
using evdaro.Settings;

namespace evdaro.RemoteManagement.Hosts
{
    /// <summary>
    /// Settings of a client PC: its host, and the TCP port its remote-client agent listens on.
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<ClientSettings>))]
    public class ClientSettings : HostSettings
    {
        public int Port { get; set; }

        public ClientSettings()
        {
            this.Port = 10010;
        }
    }
}

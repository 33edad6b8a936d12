using evdaro.RemoteManagement.Hosts;
using evdaro.RemoteManagement.Services;

namespace evdaro.RemoteManagement
{
    /// <summary>
    /// What the running program shares with its hosts and services: the settings and the dispatchers
    /// of the loaded config. App sets them; the hosts and services read them here, apart from the WPF
    /// App, so that they also run where WPF is absent.
    /// </summary>
    public static class Program
    {
        public static Settings Settings { get; set; }
        public static HostsDispatcher HostsDispatcher { get; set; }
        public static ServicesDispatcher ServicesDispatcher { get; set; }
    }
}

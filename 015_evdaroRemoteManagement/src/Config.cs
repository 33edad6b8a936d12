using System;
using evdaro.RemoteManagement.Hosts;

namespace evdaro.RemoteManagement
{
	/// <summary>
	/// Holds the hosts and services groups of one config file; a fresh instance starts with both
	/// groups empty.
	/// </summary>
	[Serializable]
	public class Config : evdaro.Settings.XMLSettings
	{
		public HostsGroupSettings HostsGroups { get; set; } = new HostsGroupSettings();
		public Services.ServicesGroupSettings ServicesGroups { get; set; } = new Services.ServicesGroupSettings();

		public Config()
			:base( )
		{
			this.HostsGroups = new HostsGroupSettings();
			this.ServicesGroups = new Services.ServicesGroupSettings();
		}
	}
}

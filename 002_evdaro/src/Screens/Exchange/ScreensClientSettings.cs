/*
 * Connection settings for ScreenClient: the ports to use and whether showing one layout hides the
 * others.
 */
using System.ComponentModel;
using evdaro.Communication;
using evdaro.Settings;

namespace Screens.Exchange
{
	[TypeConverter(typeof(ExpandableConverter<ScreensClientSettings>))]
	public class ScreensClientSettings
	{
		public CommunicationSettings[] Ports { get; set; }
		public bool OnlySingleLayoutVisible { get; set; } = true;

		public ScreensClientSettings()
		{
			// The default is one TCP client to localhost port 6610 that reconnects automatically.
			Ports = new CommunicationSettings[] { CommunicationSettings.CreateTcpClient("localhost", 6610, autoReconnect: true) };
		}
	}
}

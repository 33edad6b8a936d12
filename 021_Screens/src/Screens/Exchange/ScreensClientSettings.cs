/*
 * Holds the communication ports handed to the ScreenClient base class; a new instance starts with
 * one TCP client entry for localhost on port 6610.
 */
using System.ComponentModel;

namespace Screens.Exchange
{
    [TypeConverter(typeof(evdaro.Settings.ExpandableConverter<ScreensClientSettings>))]
    public class ScreensClientSettings
    {
        public evdaro.Communication.CommunicationSettings[] Ports { get; set; }

        public ScreensClientSettings()
        {
            Ports = new evdaro.Communication.CommunicationSettings[] {
				evdaro.Communication.CommunicationSettings.CreateTcpClient("localhost", 6610 /* master server.cs */, true),
			};
        }
    }
}

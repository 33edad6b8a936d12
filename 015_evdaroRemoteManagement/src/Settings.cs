using System;
using evdaro.Settings;

namespace evdaro.RemoteManagement
{
	[Serializable]
	public class Settings : XMLSettings
	{
		#region Properties
		public string LastLoadedConfig { get; set; }
		public WindowPositionSettings WindowPosition { get; set; }
		public int PingTimeout { get; set; }
		public int SleepDuration { get; set; }
		public string VncPath { get; set; }
		public string VncParameters { get; set; }
		public string InfosystemUrl { get; set; }
		public bool AutomaticallyCreateClients { get; set; }
		public string ScriptsFolder { get; set; }
		public float VoltageAlarm { get; set; }
		public string TeamViewerPath { get; set; }
		public string TeamViewerParameters { get; set; }
		#endregion

		/// <summary>
		/// Defaults apply when no settings file exists yet; values read from the file replace them.
		/// </summary>
		public Settings()
			:base (   )
		{
			this.WindowPosition = new WindowPositionSettings();
			// Timeout in milliseconds passed to each ping sent by the ping window.
			this.PingTimeout = 500;
			this.SleepDuration = 2000;
			this.VncPath = @"c:\uvnc.exe";
			// The {host} placeholder stands for the target host.
			this.VncParameters = "-connect {host} -password <password>";
			this.TeamViewerPath = @"c:\teamviewer.exe";
			this.TeamViewerParameters = "--id {host} --Password <password>";
			this.InfosystemUrl = "http://localhost";
			this.AutomaticallyCreateClients = false;
			// Voltage threshold for alarms, 13.0 by default.
			this.VoltageAlarm = 13.0f;
		}
	}


}

using System;
using evdaro.Settings;

namespace evdaro.RemoteManagement
{
	[Serializable]
	public class Settings : XMLSettings
	{
		#region Properties
		public string LastLoadedConfig { get; set; }
		/// <summary>
		/// Made when first read, not in the constructor: it holds a WPF type, and the settings
		/// are also used where WPF is absent.
		/// </summary>
		public WindowPositionSettings WindowPosition
		{
			get { return windowPosition ?? (windowPosition = new WindowPositionSettings()); }
			set { windowPosition = value; }
		}
		WindowPositionSettings windowPosition;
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

/*
 * Turns CRLF-separated text from a TCP decoder into passing events. ParseLine drops known status
 * messages, reads channel, passer and time from the remaining fields and raises OnPassing.
 * portConnection sends a fixed command each time the port connects.
 */
using System;

namespace evdaro.Communication.Timing.Macsha
{
	public class All4One
	{
		private static string[] _sep = { "\r\n" };

		internal static bool ParseLine(Timing t, string data)
		{
			string[] part = data.Split(_sep, StringSplitOptions.None);
			// Data without a CRLF splits into a single part, so it is rejected before the receive
			// time is updated.
			if (part.Length == 1)
				return false;

			lastTimeReceived = DateTime.Now;
			string sChannel, sPasser;
			Competition.Time ctTransponderTime;
			string action = part[0];
			switch (action)
			{
				#region Switch contents

				case "!DFLG":
				case "!DFLW":
				case "!DMSS":
				case "!DRLT":
				case "!DRST":
				case "!LIVE":
				case "!ZSTS":
				case "!DHBT":
				case "!ZABW":
				case "!BCKUPWIFI":
				case "!DSTG":
				case "!DSME":
				case "!DASL":
				case "!ZBAK":
				case "!ZUPD":
				case "!REDIST":
				case "!DEVINF":
				case "!EMUL":
				case "!DREBOOT":
					// Machine generated., ignore.
					return false;
				#endregion
			}
			// Any first field not listed above must be an integer, or int.Parse throws.
			int.Parse(part[0]);
			sChannel = part[1];
			sPasser = part[2];

			// Field 4 holds the time once the fixed prefix is stripped; the true flag marks it as
			// including milliseconds.
			ctTransponderTime = new evdaro.Competition.Time(part[4].Replace("R522220|", ""), true);

			t.TimingEvents.OnPassing(new PassingEventArgs(sPasser)
			{
				Channel = sChannel,
				Time = ctTransponderTime,
			});

			return true;
		}

		internal static void portConnection(Timing t, PortConnectionStateChangedEventArgs e)
		{
			if (e.ConnectionState == enumConnectionState.Connected)
			{
				t.SendEncapsulated("|C036|MANUAL,OFF,04060,40*");
			}
		}

		public static TimingSettings DefaultTimingSettings
		{
			get
			{
				TimingSettings ts = new TimingSettings();
				ts.Device = Devices.Macsha_All4One;
				ts.Layer = CommunicationSettings.enumLayer.TcpClient;
				ts.TcpClientSettings.RemotePort = 10002;
				ts.LineEndDelimiter = new int[2] { 13, 10 }; //CRLF

				return ts;
			}
		}

		/// <summary>
		/// This field is static, so every caller shares it. ParseLine sets it before the status
		/// check, so ignored messages also update it.
		/// </summary>
		public static DateTime lastTimeReceived = DateTime.MinValue;

	}
}

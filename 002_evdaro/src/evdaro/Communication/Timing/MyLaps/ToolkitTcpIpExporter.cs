/*
 * Handles semicolon-separated lines from a TCP client. A STATUS line is acknowledged with ACK, and
 * a PASS line becomes passing events followed by a reply.
 */
using System;

namespace evdaro.Communication.Timing.MyLaps
{
	public static class ToolkitTcpIpExporter
	{
		public static bool ParseLine(Timing timing, string line)
		{
			line = line.Trim();
			var records = line.Split(new string[] { ";" }, StringSplitOptions.None);
			if (records.Length < 2)
				return true;

			switch (records[1])
			{
				case "STATUS":
					timing.SendEncapsulated("ACK");
					return true;
				case "PASS":
					break;
				default:
					return true;
			}

			var channel = records[0];
			// The last two fields are not passings. For "A;PASS;P1;7;X" only P1 is read, and "A;7"
			// is sent back.
			for (int i = 2; i < records.Length - 2; i++)
			{
				var passing = records[i];
				if (passing.Length < 20)
					continue;
				// Passings shorter than 20 characters are skipped. In the rest, the first 7
				// characters are the bib and the next 12 are the time.
				var bib = passing.Substring(0, 7);
				var time = new evdaro.Competition.Time(passing.Substring(7, 12), includesMilliseconds: true);

				timing.TimingEvents.Passing(new PassingEventArgs(bib)
				{
					Channel = channel,
					Time = time,
				});
			}
			timing.SendEncapsulated(records[0] + ";" + records[records.Length - 2]);
			return true;
		}

		public static TimingSettings DefaultTimingSettings
		{
			get
			{
				var ts = new TimingSettings();
				ts.Device = Devices.License_Free_Passorama_Proxy;
				ts.LineEndDelimiter = new int[] { 13, 10 }; //CRLF

				ts.Layer = CommunicationSettings.enumLayer.TcpServer;
				ts.TcpServerSettings.LocalPort = 3097;

				return ts;
			}
		}
	}
}

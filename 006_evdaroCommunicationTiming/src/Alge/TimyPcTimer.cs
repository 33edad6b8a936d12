/*
 * Parses lines from a Timy in PC-timer mode and chooses the shape by length. A line that trims to
 * ten characters is a heartbeat time. A line of exactly 25 characters is a status reply whose last
 * two characters encode ten channel states. Any other line is a stage or timestamp line keyed by
 * its first character.
 */
using System;
using evdaro.Competition;
using System.Runtime.CompilerServices;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// Timy PC Timer
	/// </summary>
	public class TimyPcTimer
	{
		/// <summary>
		/// One array is reused for every status line and handed to each ChannelStatesEventArgs, so
		/// a handler that keeps it sees the next status line overwrite it.
		/// </summary>
		private static bool[] channelStates = new bool[10];

		/// <summary>
		/// parse line
		/// </summary>
		/// <param name="timing">link to object</param>
		/// <param name="line">received line</param>
		/// <returns>handled line</returns>
		public static bool ParseLine(TimingEvents timing, string line)
		{
			// receive date when timer switched on
			string str = line.Trim();
			if (str.Length == 10)
			{
				Time startDate = new Time(str.Substring(0, 10), true);

				timing.OnHeartbeat(startDate);
				return false;
			}
			else if (line.Length == 25) // Statusabfrage 1, 2 oder 3
			{
				// Each status character minus 64 gives a bit mask; "E" is 69, giving 5 (binary
				// 101), which sets channels 0 and 2.
				int hexValue1 = line[23] - 64;
				int hexValue2 = line[24] - 64;

				for (int i=0; i<=5; i++)
				{
					int binval = (int)Math.Pow(2, i);

					channelStates[i] = ((hexValue1 & binval) == binval);
				}

				// Bits 0 to 3 of the second character map to channels 6 to 9.
				for (int i=6; i<=9; i++)
				{
					int binval = (int)Math.Pow(2, i - 6);					

					channelStates[i] = ((hexValue2 & binval) == binval);
				}

				timing.OnChannelStatesReceived(new ChannelStatesEventArgs() { TimeOfDay=Timy.ParseTimeOfDay(line.Substring(0, 10), true), Channels=channelStates});

			}
			else
			{
				if (line.Length < 5)
			{
					return false;
			}

			// The bib stays a string, taken from columns 1 to 4 and trimmed, and is passed to
			// ChannelEventArgs that way.
			string bib = line.Substring(1, 4).Trim();

			switch (line.Substring(0, 1))
			{
					case "n":
						{
							int nr = 0;
							if (!int.TryParse(line.Substring(1, 4).Trim(), out nr))
							{
								nr = 0;
							}
							timing.OnStageChanged(nr, StageTypes.Finish);
							return true;
						}

					case " ":
				case "*":
						case "?":
						case "i":
						case "m":
				case "t":
				case "x":
					{
								if (line.Length < 10)
						{
									return false;
								}

						if (line.Substring(0, 1) == "E" ||
						    line.Substring(0, 1) == "H")
						{
							bib = Ted2Parser.QueryDeviceNrResponse;
						}
							
						if (line.Length < 8)
						{
							return false;
						}

						string channel = line.Substring(6, 2).Trim();
						if (line.Length < 23)
						{
							return false;
						}

						// Here a "-" in column 8 sets Flanke.
						bool flanke = (line.Substring(8, 1) == "-");
								timing.OnChannel(new ChannelEventArgs(line, bib) { Channel = channel, Time = Timy.ParseTimeOfDay(line.Substring(10, 13).TrimEnd(), true), ChannelType = ChannelTypes.Regular, Flanke = flanke});

								return true;
						}
					}
			}

			return false;
		}
	}
}

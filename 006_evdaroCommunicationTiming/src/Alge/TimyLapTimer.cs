/*
 * Parses one line from a Timy lap timer. After carriage returns are removed, a line with a
 * lower-case "l" in column 6 becomes a channel event whose type is chosen by the first character.
 * Otherwise, lines of at least 22 characters that start with "*" or "S" report a bib finishing or
 * leaving, keyed by the four characters from column 5.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// Timy LapTimer
	/// </summary>
	public class TimyLapTimer
	{
		/// <summary>
		/// parse line
		/// </summary>
		/// <param name="timing">link to object</param>
		/// <param name="line">received line</param>
		/// <returns>handled line</returns>
		public static bool ParseLine(TimingEvents timing, string line)
		{
			line = line.Replace("\r", "");

			if (line.Length < 2)
			{
				return false;
			}

			// Column 6 is read below, so the line needs at least 7 characters.
			if (line.Length < 7)
			{
				return false;
			}

			int channelNumber=0;
			if (!int.TryParse(line.Substring(1, 4), out channelNumber))
			{
				channelNumber = 0;
			}
	
			if (line.Substring(6, 1) == "l")
			{
				ChannelTypes channelType = ChannelTypes.Regular;
				switch (line.Substring(0, 1))
				{
					case "*":
					case "?":
					case "E":
						channelType = ChannelTypes.Regular;
						break;
					case "H":
						channelType = ChannelTypes.Memory;
						break;
					case "S":
						channelType = ChannelTypes.Manually;
						break;
					case "-":
					case "l":
						channelType = ChannelTypes.Deleted;
						break;
					case "+":
						channelType = ChannelTypes.Duplicated;
						break;
					case "X":
						channelType = ChannelTypes.Blocked;
						break;
				}

				if (line.Length < 23)
				{
					return false;
				}

				// The channel is columns 6 and 7, and columns 10 to 22 are read as a time of day.
				timing.OnChannel(new ChannelEventArgs(line, channelNumber) { Channel = line.Substring(6, 2), Time = Timy.ParseTimeOfDay(line.Substring(10, 13), true), ChannelType = channelType});

				// Channel lines return false even though OnChannel was called.
				return false;
			}

			if (line.Length >= 22 &&
				(line.Substring(0, 1) == "*" ||
				line.Substring(0, 1) == "S"))
			{
				// Columns 5 to 8 carry the keyword: "next" and "over" mean the bib finished, and
				// "prev" and "back" mean it left before the finish.
				string i3 = line.Substring(5, 4);
				if (i3 == "next" ||
					i3 == "over")
				{
                    // The 12 characters from column 10 are parsed as a plain duration, not as a
                    // time of day.
                    timing.OnBibFinished(channelNumber, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
                    return true;
				}
				else if (i3 == "prev" ||
						 i3 == "back")
				{
                	timing.OnLapBibLeftBeforeFinish(channelNumber, Timy.ParseTimeOfDay(line.Substring(10, 12), false));
					return true;
				}
			}

			return false;
		}
	}
}

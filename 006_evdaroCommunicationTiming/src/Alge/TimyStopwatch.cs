/*
 * Parses lines from a Timy stopwatch, and also the lines that TimySpeed does not take as speed
 * readings. Lines of at least five characters that start with "n" or "s" report a finish or start
 * stage for the number in columns 1 to 4. Lines whose channel starting at column 6 begins with "l"
 * or is a speed tag become channel events. Other lines of 23 or more characters are matched on the
 * two-letter tag in columns 6 and 7 to report finished, left, at-finish or run-finish bibs. Apart
 * from stage changes, every path returns false.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// Timy Stopwatch
	/// </summary>
	public class TimyStopwatch
	{
		/// <summary>
		/// parse line
		/// </summary>
		/// <param name="timing">link to object</param>
		/// <param name="line">received line</param>
		/// <returns>handled line</returns>
		public static bool ParseLine(TimingEvents timing, string line)
		{
			if (line.Length < 5)
			{
				return false;
			}
			
			int channelNumber = 0;
			if (!int.TryParse(line.Substring(1, 4).Trim(), out channelNumber))
			{
				channelNumber = 0;
			}
						
			if (line.StartsWith("n"))
			{
				timing.OnStageChanged(channelNumber, StageTypes.Finish);
				return true;
			}
			else if (line.StartsWith("s"))
			{
				timing.OnStageChanged(channelNumber, StageTypes.Start);
				return true;
			}	
			
			// Columns 6 to 8 and the time from column 10 are read below, so a line needs at least
			// 10 characters.
			if (line.Length < 10)
			{
				return false;
			}

			string channel = line.Substring(6, 2);
			// The three-letter tag replaces the two-letter one for "km/", "kmh" and the "mp"
			// channel, so "mp1" stays whole.
			string channel1= line.Substring(6, 3);
			if (channel1 == "km/" ||
				channel1 == "kmh" ||
				channel == "mp")
			{
				channel = channel1;
			}

			if (channel.Substring(0, 1).ToLower() == "l" ||
				channel == "km/" ||
				channel == "kmh" ||
				channel.Substring(0, 2) == "mp")
			{
				switch (line.Substring(0, 1))
				{
					case " ":
					case "?":
					case "c":
					case "i":
					case "m":
					case "n":
					case "t":
					case "x":
						{
							if (!int.TryParse(line.Substring(1, 4).Trim(), out channelNumber))
							{
								channelNumber = 0;
							}
							
							if (line.Substring(0, 1) == "E")
							{
								channelNumber = 0;
							}

							ChannelTypes channelType = ChannelTypes.Regular;
							switch (line.Substring(0, 1))
							{
								case "?":
								case "m":
								case "n":
									channelType = ChannelTypes.Regular;
									break;
								case "E":
									channelType = ChannelTypes.Memory;
									break;
								case "M":
									channelType = ChannelTypes.Manually;
									break;
								case "l":
									channelType = ChannelTypes.Deleted;
									break;
								case "+":
									channelType = ChannelTypes.Duplicated;
									break;
							}

							// Up to 13 characters from column 10 are taken as the time of day, so
							// a 15-character line yields only five.
							timing.OnChannel(new ChannelEventArgs(line, channelNumber) { Channel = channel, Time = Timy.ParseTimeOfDay(line.Substring(10, Math.Min(13, line.Length - 10)), true), ChannelType = channelType});
							return false;
						}
				}
			}

			if (line.Length < 23)
			{
				return false;
			}

			// Lines whose first character is "l" or "+" are skipped for every bib report below,
			// and these times are read as durations, not times of day.
			if (line.Substring(6, 2) == "t " ||
				line.Substring(6, 2) == "ov")
			{
				if (line.Substring(0, 1) != "l" &&
					line.Substring(0, 1) != "+")
				{
					timing.OnBibFinished(channelNumber, Timy.ParseTimeOfDay(line.Substring(10, 13), false));
				}
			}

			if (line.Substring(6, 2) == "ck" &&
				line.Substring(0, 1) != "l" &&
				line.Substring(0, 1) != "+")
			{
				timing.OnBibLeftBeforeFinish(channelNumber, Timy.ParseTimeOfDay(line.Substring(10, 13), false));
			}

			if (line.Substring(6, 2) == "ac" &&
				line.Substring(0, 1) != "l" &&
				line.Substring(0, 1) != "+")
			{
				timing.OnBibAtFinish(channelNumber, Timy.ParseTimeOfDay(line.Substring(10, 13), false));
			}


			// A "ck" tag raises two events in order: OnBibLeftBeforeFinish above, then
			// OnRunFinish.
			if (line.Substring(6, 2) == "ck" &&
				line.Substring(0, 1) != "l" &&
				line.Substring(0, 1) != "+")
			{
				timing.OnRunFinish(channelNumber, Timy.ParseTimeOfDay(line.Substring(10, 13), false));
			}

			return false;
		}


	}
}

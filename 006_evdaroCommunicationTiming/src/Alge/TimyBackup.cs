/*
 * Parses one line from a Timy backup printout into stage or channel events. The first character
 * chooses the path: "n" and "s" lines of at most five characters report a finish or start stage
 * for the number after the letter. A set of other characters marks a timestamp line, which needs
 * 23 characters. Unknown first characters and lines that are too short return false without
 * raising anything.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// Timy2Backup
	/// </summary>
	public class TimyBackup
	{
		/// <summary>
		/// parse line
		/// </summary>
		/// <param name="timing">link to object</param>
		/// <param name="line">received line</param>
		/// <returns>handled line</returns>
		public static bool ParseLine(TimingEvents timing, string line)
		{
			if (line.Length < 1)
			{
				return false;
			}

			int channelNr=0;

			switch (line.Substring(0, 1))
			{
				case "n":
					{
						// Stage lines are expected to be exactly the letter plus the number;
						// longer lines are rejected.
						if (line.Length > 5)
						{
							return false;
						}
							
						// Substring(1) takes everything after the letter, so "n12" gives 12 and
						// "n" alone gives 0.
						if (!int.TryParse(line.Substring(1).Trim(), out channelNr))
						{
							channelNr = 0;
						}
							
						timing.OnStageChanged(channelNr, StageTypes.Finish);
						return true;
					}
				case "s":
					{
						if (line.Length > 5)
						{
							return false;
						}
							
						if (!int.TryParse(line.Substring(1).Trim(), out channelNr))
						{
							channelNr = 0;
						}
						timing.OnStageChanged(channelNr, StageTypes.Start);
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
						if (line.Substring(0, 1) == "H" ||
							line.Substring(0, 1) == "L")
						{
							channelNr = 0;
						}
						else
						{
							if (line.Length < 5)
							{
								return false;
							}

							// Columns 1 to 4, trimmed, hold the channel number; a blank or
							// non-numeric field gives 0.
							if (!int.TryParse(line.Substring(1,
							                                 4).Trim(), out channelNr))
							{
								channelNr = 0;
							}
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

						ChannelTypes channelType;
						if (line.Substring(0, 1) == "L")
						{
							channelType = ChannelTypes.Regular;
						}
						else if (line.Substring(0, 1) == "S")
						{
							channelType = ChannelTypes.Manually;
						}
						else if (line.Substring(0, 1) == "H")
						{
							channelType = ChannelTypes.Memory;
						}
						else
						{
							channelType = ChannelTypes.Duplicated;
						}

						// A "+" in column 8 sets Flanke; any other character leaves it false.
						bool flanke = (line.Substring(8, 1) == "+");
						// The channel comes from columns 6 and 7 with spaces trimmed, and the time
						// of day from columns 10 to 22 with trailing spaces removed.
						timing.OnChannel(new ChannelEventArgs(line, channelNr) { Channel = channel, Time = Timy.ParseTimeOfDay(line.Substring(10, 13).TrimEnd(), true), ChannelType = channelType, Flanke = flanke});
						return true;
					}
			}

			return false;
		}
	}
}

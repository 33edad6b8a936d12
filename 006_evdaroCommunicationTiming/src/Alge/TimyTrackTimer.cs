/*
 * Parses track timer lines longer than 25 characters that start with "T" or "l". A line tagged "M
 * " in columns 6 and 7 sets the shared start time. Any other line raises a lower-case channel
 * event with the raw time, then an upper-case event with that time plus the last start.
 */
using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// Timy TrackTimer
	/// </summary>
	public class TimyTrackTimer
	{
		/// <summary>
		/// current start
		/// </summary>
		public static Time currentStart = new Time();

		/// <summary>
		/// parse line
		/// </summary>
		/// <param name="timing">link to object</param>
		/// <param name="line">received line</param>
		/// <returns>handled line</returns>
		public static bool ParseLine(TimingEvents timing, string line)
		{
			if (line.Length <= 25)
			{
				return false;
			}

			if (line.Substring(0, 1) == "T" ||
				line.Substring(0, 1) == "l")
			{
				// int.Parse throws when columns 1 to 4 are not a number, and nothing here catches
				// it.
				int channelNumber = int.Parse(line.Substring(1, 4));
				string clm = line.Substring(6, 2);
				Time tod = Timy.ParseTimeOfDay(line.Substring(10, 13).TrimEnd(), true);
				int group = 0;
				// Columns 24 and 25 give the group, which is 0 if they do not parse.
				int.TryParse(line.Substring(24, 2), out group);
				
				Time time = tod;
				if (clm == "M ")
				{
					currentStart = time;
				}
				else
				{
					timing.OnChannel(new ChannelEventArgs(line, channelNumber) { Channel = clm.ToLower(), Time = tod, Group = group, Runtime=tod, ChannelType=ChannelTypes.Regular });
					time += currentStart;
				}

				timing.OnChannel(new ChannelEventArgs(line, channelNumber) { Channel = clm.ToUpper(), Time = time, Group = group, Runtime=tod, ChannelType=ChannelTypes.Regular });
				return true;
			}

			return false;
		}
	}
}

using System;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// Timy ParallelDiff
	/// </summary>
	public class TimyParallelDiff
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

			string lc = line.Substring(0, 1);
			// Only t and ? lines are read; every other lead is ignored.
			if (lc == "t" || lc == "?")
			{
				if (line.Length < 23)
				{
					return false;
				}

				int channelNumber=0;
				if (!int.TryParse(line.Substring(1, 4), out channelNumber))
				{
					channelNumber = 0;
				}

				string channelName = "";
				string c = line.Substring(6, 1);
				// Reads the time before checking the channel; the line has at least 23 characters
				// here.
				Time t = new Time(line.Substring(10, 13).Trim(), true);
				if (c == "l")
				{
					// For an l in column 6, the name becomes column 5 plus "l", for example "1l".
					c = line.Substring(5, 1);
					channelName = c + "l";
				}
				else if (c == "E" ||
						 c == "+" ||
						 c == "?")
				{
					channelName = c;
				}

				timing.OnChannel(new ChannelEventArgs(line, channelNumber) { Channel = channelName, Time = t, ChannelType = ChannelTypes.Regular});

				return true;
			}

			return false;
		}
    }
}

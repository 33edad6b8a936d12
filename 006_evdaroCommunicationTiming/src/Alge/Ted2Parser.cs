/*
 * Turns one received TED2 text line into a channel event on the given TimingEvents object. It
 * strips carriage returns, needs at least seven characters, and acts only when column 6 is an "l"
 * in either case. The first character then picks the channel type, and columns 10 to 22 give the
 * time of day. Every path returns false, including after the event is raised.
 */
using System;
using System.Windows;
using evdaro.Assorted;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// Ted2 timing
	/// </summary>
	public class Ted2Parser
	{
		#region member fields

		/// <summary>
		/// The device-number response string is also used by TimyPcTimer as a bib value.
		/// </summary>
		public const string QueryDeviceNrCommand = "DEVNR?";
		public const string QueryDeviceNrResponse = "DEVNR";
		#endregion

		/// <summary>
		/// parse line
		/// </summary>
		/// <param name="timing">link to object</param>
		/// <param name="line">received line</param>
		/// <returns>handled line</returns>
		public static bool ParseLine(TimingEvents timing, string line)
		{
			line = line.Replace(ControlCharacters.CR.ToString(), "");

			if (line.Length < 2)
			{
				return false;
			}

			if (line.Length < 7)
			{
				return false;
			}

			int channelNumber=0;
			// Columns 1 to 4 hold the channel number, so "0012" becomes 12; anything that does not
			// parse becomes 0.
			if (!int.TryParse(line.Substring(1, 4), out channelNumber))
			{
				channelNumber = 0;
			}
	
			if (line.Substring(0,1) == "T" ||
				line.Substring(0,1) == "E" ||
				line.Substring(0,1) == "X")
			{
				channelNumber = 0;
			}

			// Column 6 must exist here; the length check above guarantees 7 characters.
			if (line.Substring(6, 1).ToLower() == "l")
			{
				ChannelTypes channelType = ChannelTypes.Regular;
				switch (line.Substring(0, 1))
				{
					case "?":
						channelType = ChannelTypes.Regular;
						break;
					case "T":
						channelType = ChannelTypes.Memory;
						break;
					case "M":
						channelType = ChannelTypes.Manually;
						break;
					case "l":
					case "-":
						channelType = ChannelTypes.Deleted;
						break;
					case "E":
					case "+":
						channelType = ChannelTypes.Duplicated;
						break;
					case "X":
						channelType = ChannelTypes.Blocked;
						break;
				}

				// Columns 10 to 22 are read below, so 23 characters are needed; a shorter line is
				// dropped even after its type was chosen.
				if (line.Length < 23)
				{
					return false;
				}

				ChannelEventArgs args = new ChannelEventArgs(line, channelNumber);
				args.Channel = line.Substring(6, 2);
				args.Time = new Time(line.Substring(10, 13), true);
				args.ChannelType = channelType;
					
				timing.OnChannel(args);

				return false;
			}

			return false;
		}
	}
}

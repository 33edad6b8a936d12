using System;
using System.Threading;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// Timy Speed
	/// </summary>
	public class TimySpeed
	{
		/// <summary>
		/// parse line
		/// </summary>
		/// <param name="timing">link to object</param>
		/// <param name="line">received line</param>
		/// <returns>handled line</returns>
		public static bool ParseLine(TimingEvents timing, string line)
		{
			// Needs at least 13 characters; the shorter-than-5 check below can never trigger.
			if (line.Length <= 12)
			{
				return false;
			}
			
			int channelNumber = 0;
			if (line.Length < 5)
			{
				return false;
			}

			// A non-numeric number field rejects the line instead of defaulting to 0.
			if (!int.TryParse(line.Substring(1, 4), out channelNumber))
			{
				return false;
			}
						
			if ((line.Substring(0, 1) == "c" ||
				line.Substring(0, 1) == "m") &&
				(line.Substring(6, 3) == "kmh" ||
				 line.Substring(6, 3) == "km/" ||
				 line.Substring(6, 3) == "m/ "))
			{
				SpeedEventArgs s = new SpeedEventArgs(channelNumber, line.Substring(6, 3));
				decimal spd;
				// A failed parse leaves the speed at 0; reading columns 13 to 20 stops at the end
				// of the line if it is shorter than 21 characters.
				decimal.TryParse(line.Substring(13, Math.Min(8, line.Length - 13)).Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), out spd);
				s.Speed = spd;
				timing.OnSpeed(s);
				return true;
			}
			
            // Lines that are not speeds go to the stopwatch parser.
            return TimyStopwatch.ParseLine(timing, line);
		}
	}
}

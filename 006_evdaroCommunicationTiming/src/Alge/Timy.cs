using System.Globalization;
using evdaro.Assorted;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// Timy common
	/// </summary>
	public static class Timy
	{

		/// <summary>
		/// print one line
		/// </summary>
		/// <param name="port">com object</param>
		/// <param name="line">line to print</param>
		/// <param name="preAndPostfix">postfix</param>
		public static void PrintLine(Communication port, string line, string preAndPostfix = "")
		{
			if (!string.IsNullOrEmpty(preAndPostfix))
			{
				// Pads or cuts the text to 22 characters before wrapping it, so the framed line
				// always has the same width.
				line = preAndPostfix + line.Trim(22, StringExtensions.enumAlignment.Left, " ") + preAndPostfix;
			}

			// Prefixes ESC and "B" to every line sent.
			port.SendEncapsulated(((char)27) + "B" + line);
		}

		/// <summary>
		/// Parse time
		/// </summary>
		/// <param name="str">string to parse</param>
		/// <param name="timeOfDay">time of day time</param>
		/// <returns>parsed time</returns>
		public static Time ParseTimeOfDay(string str, bool timeOfDay = false)
		{
			// A dot means a clock-style time string; otherwise the text is read as plain seconds.
			if (str.Contains("."))
			{
				return new Time(str, timeOfDay);
			}
			else
			{
				decimal dec;

				// A comma is turned into the current culture's separator, so "12,5" reads as 12.5
				// seconds under either separator.
				if (decimal.TryParse(str.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out dec))
				{
					return Time.FromSeconds(dec);
				}
			}

			// Unparsable input yields Time.Zero rather than an error.
			return Time.Zero;
		}

		/// <summary>
		/// language culture
		/// </summary>
		static CultureInfo germanCulture = new CultureInfo("de-DE");
	}
}

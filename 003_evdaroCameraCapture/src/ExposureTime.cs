/*
 * Fixed list of shutter times offered for the camera's minimum and maximum exposure. Each is
 * stored as a whole number of microseconds with a fractional-second label. The two keys name the
 * camera settings these values are read from and written to.
 */
using System.Collections.Generic;
using System.Windows;

namespace evdaro.CameraCapture
{
	public class ExposureTime : KeyValueDescription
	{
		/// <summary>
		/// Values is compared by exact string against what the camera reports, so a camera time
		/// that is not in this list reads back as null.
		/// </summary>
		public static List<ExposureTime> Values;
		public static readonly string MaxExposureTime = "expoMaxTime";
		public static readonly string MinExposureTime = "expoMinTime";

		/// <summary>
		/// Turns a denominator into microseconds, truncating toward zero: 10 gives 100000, and 6
		/// gives 166666.
		/// </summary>
		public static string ToMicroseconds(float denominator)
		{
			return ((int)((1 / denominator) * 1000000)).ToString();
		}

		/// <summary>
		/// Entries run from the longest time to the shortest. The labels write thousands with a
		/// dot, so 1/4.000 means 1/4000 second.
		/// </summary>
		static ExposureTime()
		{
			var mylist = new List<ExposureTime>();
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(6.00f), Description = "1/6" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(10.00f), Description = "1/10" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(12.00f), Description = "1/12" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(25.00f), Description = "1/25" });

			mylist.Add(new ExposureTime() { Value = ToMicroseconds(30.00f), Description = "1/30" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(50.00f), Description = "1/50" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(60.00f), Description = "1/60" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(100.00f), Description = "1/100" });

			mylist.Add(new ExposureTime() { Value = ToMicroseconds(120.0f), Description = "1/120" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(250.0f), Description = "1/250" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(500.0f), Description = "1/500" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(1000.0f), Description = "1/1.000" });

			mylist.Add(new ExposureTime() { Value = ToMicroseconds(2000.0f), Description = "1/2.000" });

			mylist.Add(new ExposureTime() { Value = ToMicroseconds(4000.0f), Description = "1/4.000" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(8500.0f), Description = "1/8.500" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(18000.0f), Description = "1/18.000" });
			mylist.Add(new ExposureTime() { Value = ToMicroseconds(37000.0f), Description = "1/37.000" });

			Values = mylist;
		}
	}
}

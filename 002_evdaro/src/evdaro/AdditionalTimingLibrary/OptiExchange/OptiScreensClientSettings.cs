/*
 * Holds the screen output settings that ScreensClient reads: which layout files to show, when to
 * switch to them automatically, and the wind threshold. It extends the shared screens client
 * settings with these fields. Properties are grouped by Category attributes for an editor.
 * ToString gives a one-line summary that includes the base settings only while output is enabled.
 */
using System.Collections.Generic;
using System.Linq;

using evdaro.Settings;

using evdaro.AdditionalTimingLibrary.Localization;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	/// <summary>
	/// Makes the settings object expandable where it is edited as a property of a larger settings
	/// object.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(ExpandableConverter<OptiScreensClientSettings>))]
	public class OptiScreensClientSettings : Screens.Exchange.ScreensClientSettings
	{
		// Constants
		private const string catLayouts = "Layouts";

		// Properties
		[System.ComponentModel.Category(catLayouts)]
		public int LongDistanceSwitchLiveLayoutMeters { get; set; }

		[System.ComponentModel.Category("EnhancedSettings")]
		public bool UpdateResultlistWhenHeatChanges { get; set; }
		[System.ComponentModel.Category("EnhancedSettings")]
		public bool ShowResultlistOnSendResults { get; set; }
		[System.ComponentModel.Category("EnhancedSettings")]
		public bool ShowLiveLayoutOnStart { get; set; }
		[System.ComponentModel.Category("EnhancedSettings")]
		public bool ShowStartlistOnHeatChange { get; set; }

		/// <summary>
		/// When false, ScreensClient never connects, and its Show methods load no layouts.
		/// </summary>
		[System.ComponentModel.Category("EnhancedSettings")]
		public bool Enabled { get; set; } = true;

		[System.ComponentModel.Category(catLayouts)]
		public string ResultlistLayout { get; set; } = @"Opti\Resultlist.xaml";
		[System.ComponentModel.Category(catLayouts)]
		public string StartlistLayout { get; set; } = @"Opti\Startlist.xaml";
		[System.ComponentModel.Category(catLayouts)]
		public string LiveLayout { get; set; } = @"Opti\Live.xaml";
		[System.ComponentModel.Category(catLayouts)]
		public string LiveLongDistanceLayout { get; set; } = @"Opti\LiveLongDistance.xaml";
		[System.ComponentModel.Category(catLayouts)]
		public string ClockLayout { get; set; } = "Clock.xaml";
		[System.ComponentModel.Category(catLayouts)]
		public string SponsorsLayout { get; set; } = "Sponsors.xaml";
		[System.ComponentModel.Category(catLayouts)]
		public string SponsorsPath { get; set; } = "";

		/// <summary>
		/// Wind at or below this value enables Wind0AndPositive, and wind above it enables
		/// WindPositive. With the default of 2, a wind of 2.0 or -0.5 counts as the first and 2.1
		/// as the second.
		/// </summary>
		[System.ComponentModel.Category("EnhancedSettings")]
		public decimal WindThreshold { get; set; } = 2;

		// Methods
		public override string ToString()
		{
			// When disabled the summary is only the ToString_2 text. When enabled it is the
			// ToString_1 text, a comma, then the base summary.
			List<string> list = new List<string>();
			list.Add((Enabled) ? Strings.ToString_1 : Strings.ToString_2);
			if (Enabled)
				list.Add(base.ToString());
			return string.Join(", ", list);
		}
	}
}

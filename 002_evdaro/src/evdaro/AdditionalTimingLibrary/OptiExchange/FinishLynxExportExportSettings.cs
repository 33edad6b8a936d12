/*
 * Options for the FinishLynx CSV export: whether it runs, the file name format, the automatic,
 * most recent and backup directories, and flags choosing the competitor column layout and time of
 * day over net time. ToString reports only Enabled.
 */
using System.ComponentModel;
using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.Settings;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	[TypeConverter(typeof(ExpandableConverter<FinishLynxExportExportSettings>))]
	public class FinishLynxExportExportSettings
	{
		public string ExportFilenameFormat { get; set; } = "{filename}";

		public bool Enabled { get; set; } = false;

		[ReadOnly(true)]
		public string MostRecentDirectory { get; set; }

		public string AutomaticExportDirectory { get; set; }

		public bool HorseRacingAustraliaMapping { get; set; } = false;

		public bool AustralianGreyhoundMapping { get; set; } = false;

		public string BackupExportFolder { get; set; }

		public bool FiccMapping { get; set; } = false;

		public bool ExportTimeOfDayInsteadOfNettime { get; set; } = false;

		public override string ToString()
		{
			return Enabled ? Strings.Yes : Strings.No;
		}
	}
}

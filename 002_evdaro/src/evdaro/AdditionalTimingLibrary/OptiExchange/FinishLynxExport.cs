/*
 * Writes a heat's results as a FinishLynx-style CSV: one heat line, then one line per competitor.
 * ExportResults builds the file name from the heat's tag and the configured format. It writes
 * straight into the automatic directory when that exists and otherwise asks through a save dialog.
 * Each write runs on a background task that logs its own errors, and settings choose the
 * per-competitor column layout and which folders are remembered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using Microsoft.Win32;
using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.AdditionalTimingLibrary.OptiExchange;
using evdaro.Competition;
using evdaro.Assorted;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	public class FinishLynxExport
	{
		/// <summary>
		/// Fixed en-US culture so wind speed always uses a dot as decimal separator, e.g. 1.5
		/// rather than 1,5.
		/// </summary>
		static CultureInfo US = new CultureInfo("en-US");

		private OptiExchange optiExchange;
		private FinishLynxExportExportSettings settings;
	
		public FinishLynxExport(OptiExchange optiExchange)
		{
			this.optiExchange = optiExchange;
			this.settings = optiExchange.Settings.FinishLynxExport;
		}
	
		public void ExportResults(OptiHeat heat)
		{
			if (!settings.Enabled)
				return;
	
			var tag = FinishLynxTag.FromOptiHeat(heat);

			var extension = ".csv";
	
			var filename = GetFilename(tag.ToResultsFilename());
			var dialogFilename = filename;
	
			// The extension is appended after the dialog's name was taken, so the dialog keeps the
			// name as formatted while the automatic path uses the name with ".csv".
			if (!filename.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase))
				filename += extension;

			// With an automatic directory that exists, the file is written without any prompt.
			if (!settings.AutomaticExportDirectory.IsNullOrEmpty() && Directory.Exists(settings.AutomaticExportDirectory))
			{
				XmlFile(heat, tag, Path.Combine(settings.AutomaticExportDirectory, filename));
				return;
			}
			QueryFilenameAndExportResults(heat, tag, dialogFilename, extension);
		}

		/// <summary>
		/// Asks for the file. A method of its own, so that the export without a dialog also runs
		/// where WPF's dialogs are missing (Mono).
		/// </summary>
		private void QueryFilenameAndExportResults(OptiHeat heat, FinishLynxTag tag, string filename, string extension)
		{
			var saveDialog = new SaveFileDialog
			{
				Title = Strings.zabdsksdaslasadshdgadsfajfah,
				Filter = "CSV (*" + extension + ")|*" + extension,
				FileName = filename,
				InitialDirectory = GetSaveDirectory(settings.MostRecentDirectory)
			};

			// The automatic directory no longer exists, so the user is asked instead.
			if(!optiExchange.Settings.FinishLynxExport.AutomaticExportDirectory.IsNullOrEmpty())
            {
				// Cancelling writes nothing and leaves both directories unchanged.
				if (saveDialog.ShowDialog() == true)
				{
					XmlFile(heat, tag, saveDialog.FileName);
					// The chosen folder becomes the new automatic directory.
					settings.MostRecentDirectory = Path.GetDirectoryName(saveDialog.FileName);
					settings.AutomaticExportDirectory = settings.MostRecentDirectory;
				}
			}
			else
			{
				if (saveDialog.ShowDialog() == true)
				{
					XmlFile(heat, tag, saveDialog.FileName);
					settings.MostRecentDirectory = Path.GetDirectoryName(saveDialog.FileName);
					// The backup copy keeps the chosen file name and is written only when the
					// backup folder is set and exists.
					if (!string.IsNullOrEmpty(settings.BackupExportFolder))
						if (Directory.Exists(settings.BackupExportFolder))
						{
							var backupFn = Path.Combine(settings.BackupExportFolder, Path.GetFileName(saveDialog.FileName));
							XmlFile(heat, tag, backupFn);
						}
				}
			}
		}

		/// <summary>
		/// Puts the tag in place of {filename} and fills {dd-mm-yyyy} and {yyyy-mm-dd} with today's
		/// date. A format without {filename} returns the tag unchanged. E.g. "Meet_{filename}" with
		/// "12-Results-1-Results-3" gives "Meet_12-Results-1-Results-3".
		/// </summary>
		internal string GetFilename(string tag)
		{
			try
			{
				if (!string.IsNullOrEmpty(settings.ExportFilenameFormat))
					if (settings.ExportFilenameFormat.Contains("{filename}"))
					{
						tag = settings.ExportFilenameFormat.Replace("{filename}", tag);

						tag = tag.Replace("{dd-mm-yyyy}", DateTime.Now.ToString("dd-MM-yyyy"));
						tag = tag.Replace("{yyyy-mm-dd}", DateTime.Now.ToString("yyyy-MM-dd"));
					}
			} catch { }

			return tag;
		}

		/// <summary>
		/// A missing or vanished folder becomes an empty string, so the dialog gets no starting
		/// folder.
		/// </summary>
		internal static string GetSaveDirectory(string directory)
		{
			if (!string.IsNullOrEmpty(directory))
				if (Directory.Exists(directory))
					return directory;
			return string.Empty;
		}

		/// <summary>
		/// Returns at once while a background task overwrites the file. Any failure, including an
		/// unsupported wind unit, goes to optiExchange's log event instead of the caller.
		/// </summary>
		private void XmlFile(OptiHeat heat, FinishLynxTag tag, string filename)
		{
			Task.Run(() =>
			{
				try
				{
					using (var textFile = new StreamWriter(filename, false))
					{
						WriteEmptyColumns(heat, tag, textFile);

						List<OptiCompetitorResults> results = heat.Competitors;
						// The list is copied, then competitors with a disqualification text move
						// to the end in their previous order, so heat.Competitors is not
						// reordered.
						if (settings.AustralianGreyhoundMapping)
						{
							results = results.ToList();

							var unused = results.Where(x => !string.IsNullOrEmpty(x.Disqualification)).ToList();
							foreach (var competitor in unused)
								results.Remove(competitor);
							results.AddRange(unused);
						}

						foreach (var competitor in results)
							textFile.WriteLine(WriteHeatData(competitor));
					}
				}
				catch (Exception exc) { optiExchange.RaiseLogEvent(LogLevels.Exception, $"FinishLynx error {exc.Message}", exc); }
			});
		}

		/// <summary>
		/// Writes event, round and heat ids, name, wind with one decimal and its unit (both blank
		/// without wind), four empty columns, then the start time when positive. The ?? fallbacks
		/// apply only to null properties.
		/// </summary>
		static void WriteEmptyColumns(OptiHeat heat, FinishLynxTag tag, StreamWriter textFile)
		{

			string line = String.Join(",",
				tag.EventId ?? "0",
				tag.RoundId ?? "0",
				tag.HeatId ?? "0",
				tag.Name ?? heat.HeatName,
				(heat.Wind.HasValue ? heat.Wind.Value.ToString("0.0", US) : ""),
				(heat.Wind.HasValue ? ToWindUnit(heat.WindUnit) : ""),
				"", "", "", "",
				(heat.Starttime != null && heat.Starttime.Value > 0) ? heat.Starttime.ToString() : "");


			textFile.WriteLine(line);
		}

		/// <summary>
		/// Null or any other unit throws NotSupportedException.
		/// </summary>
		private static string ToWindUnit(WindUnits? windUnit)
		{
			switch (windUnit)
			{
				case WindUnits.MilesPerHour: return FinishLynxColumnWindUnitValue.mph;
				case WindUnits.MetersPerSecond: return FinishLynxColumnWindUnitValue.mps;
				case WindUnits.FeetsPerSecond: return FinishLynxColumnWindUnitValue.fps;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Position and bib (blank unless above zero) come first, then the columns of the first
		/// enabled mapping in the order HorseRacingAustralia, AustralianGreyhound, Ficc, standard.
		/// </summary>
		private string WriteHeatData(OptiCompetitorResults c)
		{
			string position = c.Disqualification;
			// A disqualification text replaces the rank. A rank of 0 or int.MaxValue leaves
			// position null, which string.Join writes as empty.
			if (string.IsNullOrEmpty(c.Disqualification) && c.Rank > 0 && c.Rank < int.MaxValue)
				position = c.Rank.ToString();

			string time = c.Disqualification;
			if (string.IsNullOrEmpty(time))
			{
				// Time of day is used when the setting asks or no start time exists, if a finish
				// time is there. Otherwise net time is written only when positive and under 24
				// hours.
				if ((settings.ExportTimeOfDayInsteadOfNettime || c.Starttime == null) && c.Finishtime != null)
				{
					time = c.Finishtime.ToString(true); // time of day
				}
				else if (c.RuntimeDisplay != null && c.RuntimeDisplay.Value > 0 && c.RuntimeDisplay.Hours < 24)
				{ // show net time, unless more than 24h
					time = c.RuntimeDisplay.ToString(c.RuntimeDisplayPrecision, false, RoundingMode.Trim);
				}
			}
			if (time == null)
				time = "";

			var items = new List<string>()
			{
				position,
				(c.Bib > 0 ? c.Bib.ToString() : "")
			};

			if (settings.HorseRacingAustraliaMapping)
			{
				items.Add(c.Reserved1);
				items.Add(c.Lastname);
				items.Add(c.Reserved2);
				items.Add(c.Firstname);
				items.Add(time);
				items.Add(c.City);
				items.Add(c.AustralianDelta);
				items.Add(c.Reserved3);
				items.Add(""); // reserved 4
			}
			else if (settings.AustralianGreyhoundMapping)
			{
				// Stops a disqualification such as DNF from appearing in both position and time.
				if (time == position) time = "";

				items.Add(c.Reserved1.Trim());
				items.Add(c.Lastname.Trim());
				items.Add(c.Reserved2.Trim());
				items.Add(c.Firstname.Trim());
				items.Add(time.Trim());
				items.Add(c.City.Trim());
				// The mph or km/h suffix is stripped, e.g. "42 km/h" becomes "42".
				items.Add(c.HorseUnits.Replace("mph", "").Replace("km/h", "").Trim());
				items.Add(c.Reserved3.Trim());
				items.Add(c.Reserved4.Trim());
			}
			else if (settings.FiccMapping)
			{
				items.Add(c.Lane > 0 ? c.Lane.ToString() : "");
				items.Add(c.Lastname);
				items.Add(c.Firstname);
				items.Add(c.Club);
				items.Add(time);
				items.Add("");
				items.Add(c.DifferenceToWinner);
				items.Add("");
				items.Add("");
				items.Add(time);
				items.Add("");
				items.Add("");
				items.Add("");
				items.Add(c.DifferenceToWinner);
				items.Add(c.DifferenceToWinner);
				items.Add("");
				items.Add("");
			}
			else
			{ // standard
				items.Add(c.Lane > 0 ? c.Lane.ToString() : "");
				items.Add(c.Lastname);
				items.Add(c.Firstname);
				items.Add(c.Club);
				items.Add(time);
				items.Add(c.City);
				items.Add(c.DifferenceToWinner);
				items.Add(c.Reserved4);
			}


			return string.Join(FinishLynxColumnSeparator.Sep,items);
		}
	}
}

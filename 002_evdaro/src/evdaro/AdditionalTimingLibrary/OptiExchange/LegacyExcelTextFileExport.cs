using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Competition;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Provides legacy Excel Text File export
    /// </summary>
    public class LegacyExcelTextFileExport
    {
        OptiExchange owner;
        LegacyExcelTextFileExportSettings settings;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="optiExchange">optiExchange</param>
        public LegacyExcelTextFileExport(OptiExchange optiExchange)
        {
            owner = optiExchange;
            settings = optiExchange.Settings.LegacyExcelTextFileExport;
        }
        /// <summary>
        /// Shows save file after heat is finished and export accordingly
        /// </summary>
        /// <param name="heat">heat to export</param>
        public void ExportResults(OptiHeat heat)
        {
            // When the export is turned off, no dialog appears and nothing is written.
            if (!settings.Enabled)
                return;
            QueryFilenameAndExportResults(heat);
        }

        /// <summary>
        /// Asks for the file. A method of its own, so that a disabled export also returns where
        /// WPF's dialogs are missing (Mono).
        /// </summary>
        void QueryFilenameAndExportResults(OptiHeat heat)
        {
            SaveFileDialog dlg = new SaveFileDialog { Title = Localization.Strings.epzdrh, Filter = Localization.Strings.euafwl };
            // The suggested file name comes from the heat name, so characters that are illegal in
            // paths could make the dialog reject it.
            dlg.FileName = heat.HeatName + Localization.Strings.hkpkuy;
            dlg.InitialDirectory = FinishLynxExport.GetSaveDirectory(settings.MostRecentDirectory);
            if (dlg.ShowDialog() == true)
            {
                ProcessResults(heat, dlg.FileName);
                // The directory is stored right after the write is queued, before the background
                // write has finished or possibly failed.
                settings.MostRecentDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
            }

        }
        /// <summary>
        /// Asynchronously saves heat to legacy Excel text file
        /// </summary>
        /// <param name="heat">heat to save</param>
        /// <param name="filename">filename to save to</param>
        void ProcessResults(OptiHeat heat, string filename)
        {
            // The write runs on a worker thread so the UI does not block; errors cannot reach the
            // caller and are only logged.
            Task.Run(() =>
            {
                try
                {
                    // false overwrites an existing file instead of appending to it.
                    using (StreamWriter sw = new StreamWriter(filename, false, Encoding.GetEncoding(Localization.Strings.jvqzby)))
                    {
                        foreach (OptiCompetitorResults comp in heat.Competitors)
                            WriteCompetitor(comp, sw);
                    }
                }
                catch (Exception ex)
                {
                    owner.RaiseLogEvent(LogLevels.Exception, Localization.Strings.uvybzg + ex.Message, ex);
                }
            });
        }
        /// <summary>
        /// Writes single legacy line for competitor to text file
        /// </summary>
        /// <param name="comp">competitor to save</param>
        /// <param name="stream">stream to use</param>
        void WriteCompetitor(OptiCompetitorResults comp, StreamWriter stream)
        {
            // A disqualification text takes the place of the time; a time shows only when it is
            // positive and under 24 hours, otherwise the field stays empty.
            string time = comp.Disqualification;
            if (string.IsNullOrEmpty(comp.Disqualification))
            {
                if (comp.RuntimeDisplay != null)
                {
                    if (comp.RuntimeDisplay.Value > 0 && comp.RuntimeDisplay.Hours < 24)
                        time = comp.RuntimeDisplay.ToString(comp.RuntimeDisplayPrecision, false, evdaro.Competition.RoundingMode.Trim);
                }
            }
            if (time == null)
                time = "";

            // Rank 0 and int.MaxValue both give an empty rank field. The time's separator is
            // swapped for the current culture's decimal separator so spreadsheets read it as a
            // number, while distance uses the fixed culture. The empty last element leaves a
            // trailing separator.
            string line = string.Join(Localization.Strings.ynvpyy, new string[]
            {
                comp.Rank > 0 && comp.Rank != int.MaxValue ? comp.Rank.ToString() : "", time.Replace(Localization.Strings.dyycil, Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator), comp.Bib.ToString(), comp.Lane.ToString(), comp.Lastname, comp.Firstname,
                comp.Club, comp.YearOrBirthday, comp.Distance.ToString(OptiExchange.Culture), comp.KilometerTime, comp.AverageSpeed, comp.DifferenceToWinner, comp.HorseUnits, comp.MissingLaps.ToString(), ""
            });
            stream.WriteLine(line);
        }
    }
}

/*
 * Writes a heat's results as semicolon-separated text files in ISO-8859-1 once a heat is complete.
 * ExportResults checks the enabled flag; the dialogs then locate the heat's tag file, from the
 * heat's Tag or by asking the user, and an output path. exportAsync does the file work on a
 * background task. That task first writes the heat's wind into the tag file, then writes the
 * result list next to the tag file, and finally to the chosen path. The settings object comes from
 * OptiExchange and remembers the last directory used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using System.Windows;
using Microsoft.Win32;
using System.IO;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Exports athletica-compatible files upon a heat completion
    /// </summary>
    public class AthleticaFileExport
    {
        /// <summary>
        /// Used here only to raise log events.
        /// </summary>
        private OptiExchange optiExchange;
        private AthleticaFileExportSettings settings;
        

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="optiExchange">OptiExchange instance to use for logging etc</param>
        public AthleticaFileExport(OptiExchange optiExchange)
        {
            this.optiExchange = optiExchange;
            // The settings object is kept by reference, so MostRecentDirectory written by this
            // class changes the exchange's settings.
            this.settings = optiExchange.Settings.AthleticaFileExport;
        }

        /// <summary>
        /// Exports results
        /// </summary>
        /// <param name="heat">Heat to export</param>
        public void ExportResults(OptiHeat heat)
        {
            if (settings.Enabled == false)
                return;
            QueryFilenamesAndExportResults(heat);
        }

        /// <summary>
        /// Asks for the files. A method of its own, so that a disabled export also returns where
        /// WPF's dialogs are missing (Mono).
        /// </summary>
        private void QueryFilenamesAndExportResults(OptiHeat heat)
        {
            string tag = heat.Tag;
            
            // Without a Tag the user can pick the tag file. Cancelling leaves tag empty, and the
            // export then stops without writing anything.
            if (string.IsNullOrEmpty(tag))
            {
                this.optiExchange.RaiseLogEvent(LogLevels.Warning, "Heat cannot be exported to athletica as the Tag property is not set", null);

                OpenFileDialog openFileDialog = new OpenFileDialog();

                openFileDialog.Title = "Select athletica file";
                openFileDialog.Filter = "Todos os ficheiros (*.*)|*.*";

                openFileDialog.InitialDirectory = FinishLynxExport.GetSaveDirectory(settings.MostRecentDirectory);

                bool? result = openFileDialog.ShowDialog();

                if (result == true)
                    tag = openFileDialog.FileName;
            }

            if (!string.IsNullOrEmpty(tag))
            {
                string tagDirectory = Path.GetDirectoryName(tag);

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = "Save athletica file";
                saveFileDialog.Filter = "Ficheiros athletica|*.txt";
                

                // The proposed output name is derived from the tag file's name without its
                // extension.
                saveFileDialog.FileName = Path.GetFileNameWithoutExtension(tag).Trim(3, StringExtensions.enumAlignment.Left, "0");

                // Falls back to the last used directory when the tag file's directory does not
                // exist.
                saveFileDialog.InitialDirectory = Directory.Exists(tagDirectory) ? tagDirectory : settings.MostRecentDirectory;

                bool? result = saveFileDialog.ShowDialog();

                if (result == true)
                {
                    // The export runs in the background and this call returns at once, so the
                    // directory below is stored while the files may still be written.
                    exportAsync(heat, saveFileDialog.FileName, tag);

                    settings.MostRecentDirectory = Path.GetDirectoryName(saveFileDialog.FileName);
                }
            }
        }

        internal void exportAsync(OptiHeat heat, string fileName, string tag)
        {
            // Nothing awaits this task; failures are reported only through the log events raised
            // inside it.
            Task.Run(() =>
            {
                // first update tag
                try
                {
                    this.updateTagContentWind(heat, tag);
                }
                catch (Exception e)
                {
                    this.optiExchange.RaiseLogEvent(LogLevels.Exception, "Exception occured when updating tag: " + e.Message, e);
                }

                // The extra copy is written only when the tag file exists, with ".Tags.txt"
                // replacing the extension: "races/0012.txt" gives "races/0012.Tags.txt".
                if (File.Exists(tag))
                {
                    string tagTags = Path.Combine(Path.GetDirectoryName(tag), Path.GetFileNameWithoutExtension(tag) + ".Tags.txt");
                    this.writeTxt(heat, tagTags);
                }

                // The chosen file is written last, and even when the tag file is missing.
                this.writeTxt(heat, fileName);
            });
        }

        private void updateTagContentWind(OptiHeat heat, string fileName)
        {
            // The new content is built in memory and replaces the tag file only after every line
            // has been processed.
            MemoryStream outputStream = new MemoryStream();
            StreamWriter outputWriter = new StreamWriter(outputStream, Encoding.GetEncoding("ISO-8859-1"));

            if (File.Exists(fileName))
            {
                // Without a wind value the tag file is left as it is.
                if (heat.Wind.HasValue)
                {
                    string[] lines = File.ReadAllLines(fileName);

                    // True when any line starts with "wind:", in any case. Every such line is then
                    // replaced; otherwise a wind line is inserted after each line starting with
                    // "date:". A file with neither is written back unchanged.
                    bool windNotFound = lines.FirstOrDefault(s => s.ToLower().StartsWith("wind:")) != null;
                    
                    foreach (var line in lines)
                    {
                        if (windNotFound)
                        {
                            // The value is formatted with one decimal in the invariant culture, so
                            // a wind of 2 is written as "wind: 2.0" and -0.4 as "wind: -0.4".
                            if (line.ToLower().StartsWith("wind:"))
                                outputWriter.WriteLine("wind: " + heat.Wind.Value.ToString("0.0", OptiExchange.InvariantFormat));
                            else
                                outputWriter.WriteLine(line);
                        }
                        else
                        {
                            outputWriter.WriteLine(line);

                            if (line.ToLower().StartsWith("date:"))
                                outputWriter.WriteLine("wind: " + heat.Wind.Value.ToString("0.0", OptiExchange.InvariantFormat));
                        }
                    }
                    
                    // Flush pushes the buffered text into the stream before its bytes are copied
                    // out.
                    outputWriter.Flush();
                    outputStream.Position = 0;

                    byte[] content = outputStream.ToArray();

                    File.WriteAllBytes(fileName, content);
                }

                return;
            }

            // Reached only when the tag file does not exist; exportAsync still writes the result
            // files afterwards.
            this.optiExchange.RaiseLogEvent(LogLevels.Warning, "Heat cannot be exported to athletica as the Tag file " + fileName + " was not found", null);
        }
        
        private void writeTxt(OptiHeat heat, string fileName)
        {
            try
            {
                // Because append is false, an existing file is overwritten. Exceptions are logged
                // instead of thrown, so one failed file does not stop the other write in
                // exportAsync.
                using (StreamWriter w = new StreamWriter(fileName, false, Encoding.GetEncoding("ISO-8859-1")))
                {
                    // One line per competitor, in the order of heat.Competitors.
                    foreach (var comp in heat.Competitors)
                        writeCompetitor(comp, w);

                }
            }
            catch (Exception e)
            {
                this.optiExchange.RaiseLogEvent(LogLevels.Exception, "Exception occured when writing txt: " + e.Message, e);
            }
        }

        private void writeCompetitor(OptiCompetitorResults comp, StreamWriter w)
        {
            // The result field holds the disqualification text when present. Otherwise it holds
            // the display runtime, but only when that is positive and under 24 hours.
            string runtime = comp.Disqualification;
            if (string.IsNullOrEmpty(comp.Disqualification))
                if (comp.RuntimeDisplay != null)
                    if (comp.RuntimeDisplay.Value > 0 && comp.RuntimeDisplay.TotalHours < 24)
                        runtime = comp.RuntimeDisplay.ToString(comp.RuntimeDisplayPrecision, false, Competition.RoundingMode.Trim);

            // With no disqualification and no usable runtime, runtime is still null here, and
            // Replace below would throw.
            if (runtime == null)
                runtime = "";

            // Fields are written in a fixed order, and the rank is blank for 0 or int.MaxValue.
            // Commas in the result become dots, so "12,34" is written as "12.34".
            List<string> csv = new List<string>() {
               /* 01 Place               */ (comp.Rank > 0 && comp.Rank < int.MaxValue ? comp.Rank.ToString() : ""),
               /* 02 Starting Number     */ comp.Bib.ToString(),
               /* 03 Lane                */ comp.Lane.ToString(),
               /* 04 Family Name         */ comp.Lastname,
               /* 05 First Name          */ comp.Firstname,
               /* 06 Team Name           */ comp.Club,
               /* 07 YOB                 */ comp.YearOrBirthday,
               /* 08 Result              */ runtime.Replace(",", "."),
               /* 09 R                   */ "",
               /* 10 Run time (Official) */ comp.RuntimeInternal != null ? comp.RuntimeInternal.Value.ToString() : "",
               /* 11 R                   */ "",
               /* 12 SO                  */ comp.AthleticaStatus.ToString(),
               /* 13 Distance            */ comp.Distance.ToString(OptiExchange.Culture),
               /* 14 Kilometer time      */ comp.KilometerTime,
               /* 15 Speed               */ comp.AverageSpeed,
               /* 16 Diff. to winner     */ comp.DifferenceToWinner,
               /* 17 (empty)             */ "",
               /* 18 Odds                */ comp.HorseUnits,
               /* 19 Missing laps        */ comp.MissingLaps.ToString(),
               /* 20 Wind speed          */ ""};

            // The list holds 20 entries, so one empty field is added to reach 21, and each joined
            // line therefore ends with a semicolon.
            while (csv.Count < 21)
                csv.Add("");

            string line = String.Join(";", csv);

            w.WriteLine(line);
        }
    }
}

/*
 * Imports a heat from a pair of legacy race files that share one base name. The .rac file holds
 * "Key: value" lines with the event number, scheduled start, wind mode, distance and name. The
 * .txt file holds quoted, comma-separated competitor lines. A path can arrive from a
 * FileSystemWatcher event, from an open-file dialog or by a direct call; _Watcher derives the
 * partner file and, when both files exist, GetHeatFromRaceFile builds the OptiHeat. ProcessHeat
 * reads a result file separately through the FinishLynx helpers.
 */
using evdaro.Assorted;
using evdaro.Settings;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using Microsoft.Win32;
using System;
using System.IO;
using System.ComponentModel;
using System.Text;
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Numeric wind codes as they appear after "windmeasurement: " in a .rac file;
    /// TranslateWindMeasurement maps each one to a WindMeasurements value.
    /// </summary>
    public enum LegacyWindMeasurements
    {
        Unknown = -1,
        NoFunction1 = 0,
        TwentySeconds = 1,
        ThirteenSeconds = 2,
        TenSeconds = 3,
        FiveSeconds = 4,
        NoFunction2 = 5,
        NoMeasurement = 6
    }

    public class LegacyRaceFilesImport
    {
        private OptiExchange _owner;
        /// <summary>
        /// Captured once in the constructor. If the owner's settings later get a new
        /// LegacyRaceFilesImport object, _settings still points at the old one, while the eventname
        /// branch of GetHeatFromRaceFile reads through _owner each time.
        /// </summary>
        private LegacyRaceFilesImportSettings _settings;
        /// <summary>
        /// Null whenever no folder is watched. MonitorForRaceFiles sets it, and StopMonitoring
        /// disposes and clears it.
        /// </summary>
        private FileSystemWatcher _FileWatcher;

        public LegacyRaceFilesImport(OptiExchange optiExchange)
        {
            _owner = optiExchange;
            _settings = optiExchange.Settings.LegacyRaceFilesImport;
        }

        private void MonitorForRaceFiles()
        {
            // Releases any earlier watcher first, so calling this again never leaves two watchers
            // raising events.
            StopMonitoring();

            // Runs once. The early returns leave monitoring off when it is disabled in the
            // settings or when the folder does not exist; the break goes on to hook up the new
            // watcher.
            while (true)
            {
                bool monitor = _settings.MonitorForRaceFileChanges;

                if (!monitor) { return; }

                if (!Directory.Exists(_settings.RaceFilesFolder)) { return; }

                _FileWatcher = new FileSystemWatcher(_settings.RaceFilesFolder);
                _FileWatcher.IncludeSubdirectories = false;

                break;
            }

            // Changed events pass false to _Watcher, while Created and Renamed pass true; all
            // three go through the same path matching.
            _FileWatcher.Changed += _FileWatcher_Changed;
            _FileWatcher.Created += _FileWatcher_Created;
            _FileWatcher.Renamed += _FileWatcher_Renamed;
            _FileWatcher.EnableRaisingEvents = true;
            _FileWatcher.NotifyFilter =
                NotifyFilters.FileName |
                NotifyFilters.DirectoryName |
                NotifyFilters.Size |
                NotifyFilters.LastWrite;

        }

        public void StopMonitoring()
        {
            // Single-pass block: with no watcher it only falls through to the null assignment
            // below, so StopMonitoring can be called any number of times.
            while (true)
            {
                FileSystemWatcher fw = _FileWatcher;

                if (fw == null) { break; }

                _FileWatcher.Changed -= _FileWatcher_Changed;
                _FileWatcher.Created -= _FileWatcher_Created;
                _FileWatcher.Renamed -= _FileWatcher_Renamed;
                _FileWatcher.EnableRaisingEvents = false;

                _FileWatcher.Dispose();
                break;                
            }

            _FileWatcher = null;
        }

        private void _FileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            _Watcher(e.FullPath, true);
        }

        private void _FileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            _Watcher(e.FullPath, true);
        }

        private void _FileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            _Watcher(e.FullPath, false);
        }

        /// <summary>
        /// Takes either half of the pair and swaps the last four characters for the other
        /// extension. For example, C:\races\heat1.txt gives the rac path C:\races\heat1.rac, and
        /// the reverse. EndsWith here is case-sensitive, so a path ending in .RAC, or in any other
        /// extension, returns null.
        /// </summary>
        internal OptiHeat _Watcher(string lastUpdated, bool sendToScreen)
        {
            string raceFileName;
            string txtFileName;

            while (true)
            {
                if (lastUpdated.EndsWith(".txt"))
                {
                    txtFileName = lastUpdated;

                    raceFileName = lastUpdated.Substring(0, lastUpdated.Length - 4) + ".rac";
                    break;
                }


                if (lastUpdated.EndsWith(".rac"))
                {
                    txtFileName = lastUpdated.Substring(0, lastUpdated.Length - 4) + ".txt";

                    raceFileName = lastUpdated;
                    break;
                }

                return null;
            }            


            // Both files must exist; if either is missing the result is null and nothing is read.
            if (File.Exists(raceFileName))
            {
                if (File.Exists(txtFileName))
                {
                    return GetLiveHeatFromTextFile(raceFileName, txtFileName, sendToScreen);
                }
            }

            return null;
        }

        /// <summary>
        /// Lets the user pick a .rac file, starting in the last used folder, and imports it through
        /// _Watcher with sendToScreen true.
        /// </summary>
        public OptiHeat QueryForRaceFile()
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Title = "Select Start List File (*.rac)";

            ofd.Filter = "Start List (*.rac) Files|*.rac";
            ofd.InitialDirectory = _settings.MostRecentDirectory;

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel
            // (false) and null as no selection.
            if (ofd.ShowDialog() == true)
            {
                OptiHeat h = _Watcher(ofd.FileName, true);

                // The folder is remembered whenever a file was picked, even when _Watcher returned
                // null because the .txt partner was missing.
                _settings.MostRecentDirectory = Path.GetDirectoryName(ofd.FileName);

                return h;
            }

            return null;
        }

        /// <summary>
        /// Reads a FinishLynx result file (.lif) in the layout FinishLynxExport writes: a header
        /// line "event,round,heat,name,..." and then one line per competitor,
        /// "place,id,lane,last name,first name,affiliation,time,...". A place that is no number
        /// is the disqualification code. Times take the heat's precision.
        /// </summary>
        public OptiHeat ProcessHeat(string fileName, bool sendToScreen)
        {
            // Needs at least the header line, since lines[0] is read unconditionally. The header
            // columns supply both the tag and the heat itself.
            string[] lines = File.ReadAllLines(fileName, Encoding.GetEncoding("ISO-8859-1"));
            string[] header = lines[0].Split(new[] { FinishLynxColumnSeparator.Sep }, StringSplitOptions.None);
            FinishLynxTag tag = FinishLynxTag.HeatFromEventFile(_owner, header);
            OptiHeat h = FinishLynxImport.Heat(tag, header);

            for (int i = 1; i < lines.Length; i++)
            {
                string[] splits = lines[i].Split(new[] { FinishLynxColumnSeparator.Sep }, StringSplitOptions.None);
                // Lines with fewer than seven columns are skipped, such as a blank trailing line
                // that splits into one empty field, because column 6 holds the time.
                if (splits.Length < 7) continue;
                OptiCompetitorResults c = FinishLynxImport.Entrant(splits);
                c.RuntimeDisplay = new Time(splits[6], false);
                c.RuntimeDisplayPrecision = h.RuntimePrecision;
                int rank;
                // For example, "3" sets Rank 3 and "DNF" becomes Disqualification. An empty place
                // also fails to parse, so Disqualification becomes "" and the next line clears
                // DisqualificationIndex.
                if (int.TryParse(splits[0], out rank)) c.Rank = rank; else c.Disqualification = splits[0];
                if (c.Disqualification == "") c.DisqualificationIndex = null;
                h.Competitors.Add(c);
            }
            return h;
        }

        private OptiHeat GetLiveHeatFromTextFile(string raceFileName, string txtFileName, bool sendToScreen)
        {
            return  GetHeatFromRaceFile(raceFileName, txtFileName);
        }

        public OptiHeat GetHeatFromRaceFile(string raceFilename, string txtFilename)
        {
            // Single-pass check: a missing file and an existing file without the .rac ending both
            // throw FileNotFoundException with the same message.
            while (true)
            {
                if (File.Exists(raceFilename))
                {
                    if (raceFilename.EndsWith(".rac"))
                    {
                        break;
                    }
                }

                throw new FileNotFoundException("To process a race file, the given filename must end with .rac");
            }

            OptiHeat h = new OptiHeat();
            // The file name is the default heat name and the full path goes into Tag; an eventname
            // line can replace the name later.
            h.HeatName = Path.GetFileNameWithoutExtension(raceFilename);
            h.Tag = raceFilename;

 

            // Each .rac line is split as "Key: value". Keys are matched in lower case and unknown
            // keys are ignored. Only splits[1] is read, so a value is cut at any further ": ".
            string[] delimiter = new string[] { ": " };

            using (StreamReader sr = new StreamReader(raceFilename, Encoding.Default))
            {
                while (sr.Peek() > -1)
                {
                    var line = sr.ReadLine();
                    string[] splits = line.Split(delimiter, StringSplitOptions.None);
                    string key = splits[0].ToLower();
                    LegacyWindMeasurements lwm;

                    switch (key)
                    {
                        case "event":
                            h.Nr = splits[1].ToBib();
                            break;
                        
                        case "heatstarttime":

                            h.ScheduledStarttime = new Time(splits[1] , true);
                            break;
                        
                        case "windmeasurement":
                            // A code outside -1 to 6 has no enum member and reaches the default
                            // branch of TranslateWindMeasurement, which throws
                            // ArgumentOutOfRangeException.
                            lwm = (LegacyWindMeasurements)splits[1].ToBib();
                            h.WindMeasurement = TranslateWindMeasurement(lwm);
                            break;

                        case "distance":
                            h.DistanceMeters = splits[1].ToBib();
                            break;

                        case "eventname":
                            // Replaces the file-based name only when UseFilenameAsHeatName is
                            // false; it defaults to true.
                            if (_owner.Settings.LegacyRaceFilesImport.UseFilenameAsHeatName == false)
                            { 
                                h.HeatName = splits[1];
                            }

                            break;
                    }
                }
            }

            // Competitor lines are quoted and comma-separated, so splitting on quote-comma-quote
            // yields the fields. The first field keeps its opening quote and the last its closing
            // quote; index 0 is not read here.
            delimiter = new string[] { "\",\"" };

            using (StreamReader sr = new StreamReader(txtFilename, Encoding.GetEncoding("ISO-8859-1")))
            {
                while (sr.Peek() > -1)
                {
                    var line = sr.ReadLine();
                    string[] splits = line.Split(delimiter, StringSplitOptions.None);
                    // Lines with fewer than seven fields are skipped. For a line starting
                    // "1","245","3", Bib becomes 245 and Lane 3; a field that does not parse
                    // leaves 0.
                    if (splits.Length >= 7)
                    {
                        OptiCompetitorResults c = new OptiCompetitorResults();
                        h.Competitors.Add(c);

                        int i = 0;
                        int.TryParse(splits[1], out i);
                        c.Bib = i;

                        i = 0;
                        int.TryParse(splits[2], out i);
                        c.Lane = i;

                        c.Lastname = splits[3];
                        c.Firstname = splits[4];
                        c.Club = splits[5];
                        c.YearOrBirthday = splits[6];
                        
                        // Nation is read only when the line has at least 20 fields.
                        if (splits.Length > 19)
                        {
                            c.Nation = splits[19];
                        }
                    }
                }
            }
            return h; 
        }



        /// <summary>
        /// Every code without a real measurement, including Unknown, falls back to measuring
        /// according to parameters. TwentySeconds maps to ten seconds after a ten-second delay.
        /// </summary>
        private static WindMeasurements TranslateWindMeasurement(LegacyWindMeasurements messWert)
        {
            switch (messWert)
            {
                case LegacyWindMeasurements.Unknown:
                case LegacyWindMeasurements.NoFunction1:
                case LegacyWindMeasurements.NoFunction2:
                case LegacyWindMeasurements.NoMeasurement:
                    return WindMeasurements.Measurement_AccordingToParameters;
                case LegacyWindMeasurements.TwentySeconds:
                    return WindMeasurements.Measurement_10SecondsWith10SecondsDelay;
                case LegacyWindMeasurements.ThirteenSeconds:
                    return WindMeasurements.Measurement_13Seconds;
                case LegacyWindMeasurements.TenSeconds:
                    return WindMeasurements.Measurement_10Seconds;
                case LegacyWindMeasurements.FiveSeconds:
                    return WindMeasurements.Measurement_5Seconds;
                default:
                    throw new ArgumentOutOfRangeException(nameof(messWert), messWert, null);
            }
        }
    }

    /// <summary>
    /// Import settings expanded through ExpandableConverter. The ReadOnly attributes mark three
    /// properties read-only for property-editing UI, though code still assigns MostRecentDirectory;
    /// UseFilenameAsHeatName stays editable.
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<LegacyRaceFilesImportSettings>))]
    public class LegacyRaceFilesImportSettings
    {
        [ReadOnly(true)]
        public string MostRecentDirectory { get; set; }

        [ReadOnly(true)]
        public bool MonitorForRaceFileChanges { get; set; }

        [ReadOnly(true)]
        public string RaceFilesFolder { get; set; }

        /// <summary>
        /// Returns an empty string, so the object's text form is blank.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        public bool UseFilenameAsHeatName { get; set; } = true;
    }
}

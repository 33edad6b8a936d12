/*
 * Writes a heat's results to an XML file using XmlSerializer. ExportResults logs the attempt,
 * checks that export is enabled and builds a filename from the configured template. It writes
 * straight into the automatic export directory when that directory is set and exists, and
 * otherwise asks for a location with a save dialog. The file is written on a background task, and
 * failures are reported through OptiExchange.RaiseLogEvent instead of being thrown. The static
 * ToXml methods map OptiHeat, OptiCompetitorResults and OptiCompetitor onto the Exchange types,
 * copying a field only when it holds a positive number or a non-empty string, so empty values stay
 * unset in the output.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Competition;
using Microsoft.Win32;
using OptiCx.Exchange.Xml;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class OptiXmlExport
    {

        private OptiExchange optiExchange;

        public OptiXmlExport(OptiExchange optiExchange)
        {
            this.optiExchange = optiExchange;
        }


        public void ExportResults(OptiHeat heat)
        {
            // The log entry is raised before the enabled check, so it appears even when export is
            // switched off.
            optiExchange.RaiseLogEvent(LogLevels.Information, "Exporting Opti XML results", null);

            if (!optiExchange.Settings.OptiXmlExport.Enabled)
            {
                return;
            }

            string fn = GetFilename(heat);

            // A direct write needs a directory that is both non-empty and existing; a configured
            // directory that is missing on disk falls through to the dialog.
            if (!string.IsNullOrEmpty(optiExchange.Settings.OptiXmlExport.AutomaticExportDirectory) && Directory.Exists(optiExchange.Settings.OptiXmlExport.AutomaticExportDirectory))
            {
                ExportResults(heat, Path.Combine(optiExchange.Settings.OptiXmlExport.AutomaticExportDirectory, fn));
                return;
            }
            QueryFilenameAndExportResults(heat, fn);
        }

        /// <summary>
        /// Asks for the file. A method of its own, so that the export without a dialog also runs
        /// where WPF's dialogs are missing (Mono).
        /// </summary>
        private void QueryFilenameAndExportResults(OptiHeat heat, string fn)
        {
            var sw = new SaveFileDialog();
            sw.Title = Strings.SaveCurrentHeatAs;
            // The filter is the description text, " *" and the extension, then
            // OptiExchange.ExtensionSeparator, then "*" and the extension again.
            sw.Filter = Strings.FileTypeDescription + " *" + ExchangeHeatResult.FileExtension + OptiExchange.ExtensionSeparator + "*" + ExchangeHeatResult.FileExtension;
            sw.FileName = fn;
            // The dialog opens in the folder that FinishLynxExport.GetSaveDirectory returns for
            // the most recently used directory.
            sw.InitialDirectory = FinishLynxExport.GetSaveDirectory(optiExchange.Settings.OptiXmlExport.MostRecentDirectory);


            // If an automatic directory is configured (reaching here means it does not exist), a
            // confirmed choice also becomes the new automatic directory, so later exports skip the
            // dialog as long as that folder exists.
            if (!string.IsNullOrEmpty(optiExchange.Settings.OptiXmlExport.AutomaticExportDirectory))
            {
                // ShowDialog returns a nullable bool, and only true counts; cancelling exports
                // nothing and leaves the settings unchanged.
                if (sw.ShowDialog() == true)
                {
                    ExportResults(heat, sw.FileName);
                    optiExchange.Settings.OptiXmlExport.MostRecentDirectory = Path.GetDirectoryName(sw.FileName);
                    optiExchange.Settings.OptiXmlExport.AutomaticExportDirectory = optiExchange.Settings.OptiXmlExport.MostRecentDirectory;
                    return;
                }
            }
            else
                if (sw.ShowDialog() == true)
            {
                ExportResults(heat, sw.FileName);
                // In this branch only the most recent directory is remembered, and the automatic
                // directory stays empty.
                optiExchange.Settings.OptiXmlExport.MostRecentDirectory = Path.GetDirectoryName(sw.FileName);
            }
        }

        private string GetFilename(OptiHeat heat)
        {

            string fn = optiExchange.Settings.OptiXmlExport.DefaultFilename;

            // The template goes through Assorted.Environment.GetSafeFilename with the heat name
            // before any placeholders are replaced.
            fn = Assorted.Environment.GetSafeFilename(fn,heat.HeatName);
            // The name, number and tag placeholders come from Strings; a null tag is replaced by
            // an empty string.
            fn = fn.Replace(Strings.FilenameTemplateSequenceName, heat.HeatName).Replace(Strings.FilenameTemplateSequenceCount, heat.Nr.ToString()).Replace(Strings.FilenameTemplateSequenceTag, heat.Tag?.ToString() ?? "");
            // The extension check ignores case, so a template that already ends in the extension
            // in any case does not get it twice.
            if (!fn.EndsWith(ExchangeHeatResult.FileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                fn += ExchangeHeatResult.FileExtension;
            }

            return fn;
        }


        private XmlWriterSettings GetSettings()
        {
            return new XmlWriterSettings() { Indent = true };
        }

        /// <summary>
        /// Task.Run returns at once and the caller is not told when writing ends; the heat is
        /// converted inside the task, so it reflects the heat's state when the task runs.
        /// </summary>
        private void ExportResults(OptiHeat heat, string filename)
        {
            Task.Run(() => {
                try
                {
                    ExchangeHeatResult hr = ToXmlHeatResult(heat);
                    // Passing false overwrites any existing file, and the text is written as
                    // UTF-8.
                    using (var writer = new StreamWriter(filename, false, Encoding.UTF8))
                    {
                        XmlSerializer s = new XmlSerializer(hr.GetType());
                        s.Serialize(writer, hr);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including one during conversion, is logged with
                    // Strings.UnableToExport in front of the exception message.
                    optiExchange.RaiseLogEvent(LogLevels.Exception, Strings.UnableToExport + ex.Message, ex);
                }
            });
        }



        /// <summary>
        /// Builds the heat element; numeric ids and numbers are copied only when positive, so zero
        /// values stay absent.
        /// </summary>
        internal static ExchangeHeatResult ToXmlHeatResult(OptiHeat heat)
        {
            ExchangeHeatResult heatResult = new ExchangeHeatResult();
            if (heat.Id > 0)
            {
                heatResult.Id = heat.Id.ToString();
            }

            heatResult.Name = heat.HeatName;

            // A non-empty Tag runs after the numeric Id and replaces it; for example, Id 12 with
            // Tag "A" gives Id "A".
            if (!string.IsNullOrEmpty(heat.Tag))
            {
                heatResult.Id = heat.Tag;
            }

            if (heat.Nr > 0)
            {
                heatResult.Nr = heat.Nr.ToString();
            }

            if (heat.SessionId > 0)
            {
                heatResult.SessionId = heat.SessionId.ToString();
            }

            if (heat.SessionNr> 0)
            {
                heatResult.SessionNr = heat.SessionNr.ToString();
            }

            if (heat.EventId > 0)
            {
                heatResult.EventId = heat.EventId.ToString();
            }

            if (heat.EventNr > 0)
            {
                heatResult.EventNr = heat.EventNr.ToString();
            }

            if (heat.Runtime != null && heat.Runtime.Value > 0)
            {
                // The heat runtime is cut rather than rounded to the heat's own precision.
                heatResult.Runtime = heat.Runtime.ToString(heat.RuntimePrecision, false, RoundingMode.Trim);
            }

            if (heat.Starttime!= null && heat.Starttime.Value > 0)
            {
                heatResult.Starttime = heat.Starttime.ToString();
            }

            if(heat.Wind != null)
            {
                // Wind is written with three decimals in the invariant format, so 1.2 becomes
                // "1.200"; the unit is written only when wind is present.
                heatResult.Wind = heat.Wind.Value.ToString("F3", OptiExchange.InvariantFormat);
                heatResult.WindUnit = heat.WindUnit.ToString();
            }

            if (heat.DistanceMeters != null && heat.DistanceMeters > 0)
            {
                heatResult.DistanceMeters = heat.DistanceMeters.Value.ToString(OptiExchange.InvariantFormat);
            }

            // Every competitor is added in list order, unranked ones included, unlike the
            // scoreboard output.
            foreach (OptiCompetitorResults result in heat.Competitors)
            {
                heatResult.Results.Add(ToXmlResult(result));
            }


            return heatResult;
        }

        internal static ExchangeCompetitorHeatResult ToXmlResult(OptiCompetitorResults result)
        {
            ExchangeCompetitorHeatResult celement = new ExchangeCompetitorHeatResult();

            // Rank is left out for 0 or less and for int.MaxValue, the same test used by the
            // scoreboard output.
            if (result.Rank > 0 && result.Rank < int.MaxValue)
            {
                celement.Rank = result.Rank.ToString();
            }

            // State is written only when it is not OK, so an OK result carries no State value.
            if (result.State != States.OK)
            {
                celement.State = result.State.ToString();
            }

            if (!string.IsNullOrEmpty(result.Disqualification))
            {
                celement.Disqualification = result.Disqualification;
            }

            // Each time field is written only when its value is positive and under 24 hours.
            if (result.RuntimeDisplay != null && result.RuntimeDisplay.Value > 0 && result.RuntimeDisplay.TotalHours < 24)
            {
                celement.Runtime = result.RuntimeDisplay.ToString(result.RuntimeDisplayPrecision, false, RoundingMode.Trim);
            }

            if (result.RuntimeInternal != null && result.RuntimeInternal.Value > 0 && result.RuntimeInternal.TotalHours < 24)
            {
                // The full-precision runtime always uses p1_10000 and is cut, whatever display
                // precision the result uses.
                celement.RuntimeFullPrecision = result.RuntimeInternal.ToString(Precision.p1_10000, false, RoundingMode.Trim);
            }

            if (result.Starttime != null && result.Starttime.Value > 0 && result.Starttime.TotalHours < 24)
            {
                celement.Starttime = result.Starttime.ToString(true);
            }
           
            if (result.Finishtime != null && result.Finishtime.Value > 0 && result.Finishtime.TotalHours < 24)
            {
                celement.Finishtime = result.Finishtime.ToString(true);
            }

            if (result.Distance > 0)
            {
                celement.Distance = result.Distance.ToString(OptiExchange.InvariantFormat);
            }

            if (!string.IsNullOrEmpty(result.DifferenceToWinner))
            {
                celement.DifferenceToWinner = result.DifferenceToWinner;
            }

            if (!string.IsNullOrEmpty(result.DifferenceToPrevious))
            {
                celement.DifferenceToPrevious = result.DifferenceToPrevious;
            }

            // The result's Reserved4 value is written as Reaction.
            if (!string.IsNullOrEmpty(result.Reserved4))
            {
                celement.Reaction = result.Reserved4;
            }

            if (!string.IsNullOrEmpty(result.HorseUnits))
            {
                celement.HorseUnits = result.HorseUnits;
            }

            // The result is passed in as the competitor, so its competitor fields are filled into
            // the same element.
            ToXmlCompetitor(result, celement);


            return celement;
        }

        /// <summary>
        /// Copies competitor fields onto an Exchange element: ids, bib and lane only when positive,
        /// and strings only when non-empty. YearOrBirthday is written as Year and Reserved5 as
        /// Comment; the other fields keep their names.
        /// </summary>
        internal static void ToXmlCompetitor(OptiCompetitor competitor, ExchangeCompetitor celement)
        {
            if (competitor.Id > 0)
            {
                celement.Id = competitor.Id.ToString();
            }


            if (competitor.Bib > 0)
            {
                celement.Bib = competitor.Bib.ToString();
            }
            

            if (competitor.Lane > 0)
            {
                celement.Lane = competitor.Lane.ToString();
            }


            if (!string.IsNullOrEmpty(competitor.Class))
            {
                celement.Class = competitor.Class;
            }

            if (!string.IsNullOrEmpty(competitor.Lastname))
            {
                celement.Lastname = competitor.Lastname;
            }

            if (!string.IsNullOrEmpty(competitor.Firstname))
            {
                celement.Firstname = competitor.Firstname;
            }

            if (!string.IsNullOrEmpty(competitor.Nation))
            {
                celement.Nation = competitor.Nation;
            }

            if (!string.IsNullOrEmpty(competitor.Club))
            {
                celement.Club = competitor.Club;
            }

            if (!string.IsNullOrEmpty(competitor.Team))
            {
                celement.Team = competitor.Team;
            }
            
            if (!string.IsNullOrEmpty(competitor.YearOrBirthday))
            {
                celement.Year = competitor.YearOrBirthday;
            }

            if (!string.IsNullOrEmpty(competitor.Gender))
            {
                celement.Gender = competitor.Gender;
            }

            if (!string.IsNullOrEmpty(competitor.City))
            {
                celement.City = competitor.City;
            }

            if (!string.IsNullOrEmpty(competitor.Code))
            {
                celement.Code = competitor.Code;
            }

            if (!string.IsNullOrEmpty(competitor.HorseDriver))
            {
                celement.HorseDriver = competitor.HorseDriver;
            }


            if (!string.IsNullOrEmpty(competitor.HorseOwner))
            {
                celement.HorseOwner = competitor.HorseOwner;
            }


            if (!string.IsNullOrEmpty(competitor.Horse))
            {
                celement.Horse = competitor.Horse;
            }

            if (!string.IsNullOrEmpty(competitor.Reserved1))
            {
                celement.Reserved1 = competitor.Reserved1;
            }

            if (!string.IsNullOrEmpty(competitor.Reserved2))
            {
                celement.Reserved2 = competitor.Reserved2;
            }

            if (!string.IsNullOrEmpty(competitor.Reserved3))
            {
                celement.Reserved3 = competitor.Reserved3;
            }

            if (!string.IsNullOrEmpty(competitor.Reserved4))
            {
                celement.Reserved4 = competitor.Reserved4;
            }

            if (!string.IsNullOrEmpty(competitor.Reserved5))
            {
                celement.Comment = competitor.Reserved5;
            }

            

        }
    }
}

/*
 * Publishes a heat's results as text lines over a communication channel set up from the owner's
 * legacy-columns settings. The constructor connects at once. SendResults(heat) sends header lines
 * first, then calls the per-competitor overload once for each competitor in list order. Both
 * overloads return without sending when the channel is disabled.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.Communication;
using System;
using System.Linq;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Send heat by legacy COLUMNS
    /// </summary>
    public class LegacyColumnsOutput : Communication.Communication
    {
        OptiExchange owner;
        LegacyColumnsOutputSettings settings;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="optiExchange">optiExchange</param>
        public LegacyColumnsOutput(OptiExchange optiExchange) : base(optiExchange.Settings.LegacyColumnsOutput)
        {
            // The settings object kept here is the same one handed to the base constructor.
            owner = optiExchange;
            settings = optiExchange.Settings.LegacyColumnsOutput;
            Connect();
        }
        /// <summary>
        /// Sends OptiHeat results in LegacyColumns format
        /// </summary>
        /// <param name="heat">OptiHeat to publish</param>
        public void SendResults(OptiHeat heat)
        {
            // Stops before any header line goes out, so a disabled channel receives nothing for
            // the heat.
            if (!Settings.Enabled) return;
            SendEncapsulated(Localization.Strings.aayggj + heat.HeatName + "");
            SendEncapsulated(Localization.Strings.egghlk + heat.HeatName);
            SendEncapsulated(Localization.Strings.tzjiur + heat.MeetingName);
            // The date part is left empty when Date is DateTime.MinValue. The start time is left
            // empty when it is null or its hours are 24 or more, so a 25-hour value prints
            // nothing.
            SendEncapsulated(Localization.Strings.mwgmjg + (heat.Date > DateTime.MinValue ? heat.Date.ToString(Localization.Strings.dgzbuj) : "") + "" + (heat.ScheduledStarttime != null && heat.ScheduledStarttime.Hours < 24 ? heat.ScheduledStarttime.ToString(Precision.p1_1, true, evdaro.Competition.RoundingMode.Trim) : ""));
            SendEncapsulated(Localization.Strings.iagxdy + heat.EventNr.ToString() + Localization.Strings.tzsclx + heat.Nr.ToString());
            // Value and unit are joined and then trimmed to 13 characters, aligned right. With no
            // wind value, a fixed text is sent instead.
            SendEncapsulated(Localization.Strings.glstsf + (heat.Wind.HasValue ? (heat.Wind.Value.ToString(Localization.Strings.thpnqh) + Localization.Strings.kiywbj + heat.WindUnitString).Trim(13, StringExtensions.enumAlignment.Right, Localization.Strings.kiywbj, false) : Localization.Strings.mmfjgh));
            SendEncapsulated(Localization.Strings.eepnpk);
            foreach (OptiCompetitorResults comp in heat.Competitors)
                SendResults(comp);
        }
        /// <summary>
        /// Sends OptiCompetitorResult in LegacyColumns format
        /// </summary>
        /// <param name="comp">OptiCompetitienResult to publish</param>
        public void SendResults(OptiCompetitorResults comp)
        {
            if (!Settings.Enabled) return;
            // A disqualification text takes the place of the time. Otherwise a runtime is shown
            // only when it is positive and under 24 hours, and a zero runtime leaves the field
            // empty.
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
            // The rank is blank when it is zero, negative or int.MaxValue. The final empty element
            // makes each line end with the separator.
            string s = string.Join(Localization.Strings.ogibff, new string[]
            {
                comp.Rank > 0 && comp.Rank != int.MaxValue ? comp.Rank.ToString() : "", time, comp.Bib.ToString(), comp.Lane.ToString(), comp.Lastname, comp.Firstname,
                comp.Club, comp.YearOrBirthday, "", Localization.Strings.cucurt, Localization.Strings.zdizp, Localization.Strings.zdizp, comp.Distance.ToString(OptiExchange.Culture), comp.KilometerTime, comp.AverageSpeed, comp.DifferenceToWinner, Localization.Strings.cucurt, comp.HorseUnits, comp.MissingLaps.ToString(), ""
            });
            SendEncapsulated(s);
        }
    }
}

/*
 * Sends a heat's start list as text lines over the connection inherited from Communication, which
 * the constructor opens at once using the OptiExchange settings. SendStartlist first sends a
 * single title line for the heat, then one line per competitor in the heat's own order, with no
 * filtering or sorting. Each line goes through SendEncapsulated.
 */
using System;
using System.Collections.Generic;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Communication;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class NSWHarnessStartlistcoreboardOutput : evdaro.Communication.Communication
    {
        private OptiExchange optiExchange;
        private NSWHarnessStartlistScoreboardOutputSettings settings;

        public NSWHarnessStartlistcoreboardOutput(OptiExchange optiExchange)
            : base(optiExchange.Settings.NSWHarnessStartlistScoreboardOutput)
        {
            this.optiExchange = optiExchange;
            settings = optiExchange.Settings.NSWHarnessStartlistScoreboardOutput;
            Connect();
        }

        public void SendStartlist(OptiHeat heat)
        {
            if (!Settings.Enabled)
            {
                return;
            }
            // The title line goes out before the competitor lines, so the board receives the heat
            // name first.
            SendHeatStatus(heat);
            List<OptiCompetitorResults> startlist = new List<OptiCompetitorResults>(heat.Competitors);
            SendStartlist(startlist);
        }

        private void SendHeatStatus(OptiHeat r)
        {
            // The title uses the name from the FinishLynxTag built from the heat, and falls back
            // to HeatName when that name is null.
            FinishLynxTag tagData = FinishLynxTag.FromOptiHeat(r);

            // The title line is "32" followed by the name, passed through Trim with width 65.
            string str = "32" + (tagData.Name ?? r.HeatName).Trim(65, StringExtensions.enumAlignment.Left, "12", false);
            SendEncapsulated(str);
        }

        private void SendStartlist(List<OptiCompetitorResults> competitors)
        {
            int rank = 1;

            // Every competitor is dereferenced without a null check, and Lastname and Club are
            // passed to Trim as they are.
            foreach (OptiCompetitorResults competitor in competitors)
            {
                string line = "";
                // The bib field is blank when the bib is 0 or less; the bib, last name and club
                // fields have widths 4, 21 and 21.
                line += (competitor.Bib > 0 ? competitor.Bib.ToString() : "").Trim(4, StringExtensions.enumAlignment.Left, " ", false); 
                line += competitor.Lastname.Trim(21, StringExtensions.enumAlignment.Left, " ", false); 
                line += competitor.Club.Trim(21, StringExtensions.enumAlignment.Left, " ", false);
                SendEncapsulated(line);
                rank += 1;
            }


        }
    }
}

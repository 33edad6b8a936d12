/*
 * Sends a heat's ranked results as fixed-layout text lines over the connection inherited from
 * Communication. The constructor takes its settings from the OptiExchange settings and connects at
 * once, so the output is ready before the first SendResults call. The public SendResults keeps
 * only competitors with a real rank, orders them by rank, limits them to 21 and pads with nulls to
 * exactly 21. The private overload then turns each of the 21 slots into one line and hands it to
 * SendEncapsulated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class NSWHarnessScoreboardOutput : evdaro.Communication.Communication
    {
        private OptiExchange optiExchange;
        private NSWHarnessScoreboardOutputSettings settings;

        public NSWHarnessScoreboardOutput(OptiExchange optiExchange)
            : base(optiExchange.Settings.NSWHarnessScoreboardOutput)
        {
            this.optiExchange = optiExchange;
            settings = optiExchange.Settings.NSWHarnessScoreboardOutput;
            Connect();
        }

        public void SendResults(OptiHeat heat)
        {
            // When the output is disabled, nothing is sent, not even blank lines.
            if (!Settings.Enabled)
            {
                return;
            }

            // Ranks of 0 or less and int.MaxValue are dropped, so unranked competitors never reach
            // the board.
            List<OptiCompetitorResults> competitors = new List<OptiCompetitorResults>(heat.Competitors.Where(c => c.Rank > 0 && c.Rank < int.MaxValue).OrderBy(c => c.Rank));
            var length = competitors.Count;

            // Take(21) leaves at most 21 entries, so this loop ends after one pass; for example,
            // 30 ranked competitors become the first 21 by rank.
            while (length > 21)
            {
                competitors = competitors.Take(21).ToList();
                length = competitors.Count;
                
            }

            // Null entries fill the remaining slots so the board always gets 21 lines; the line
            // builder turns each null into blank fields.
            while(competitors.Count < 21)
            {
                competitors.Add(null);
            }

            SendResults(competitors);
        }


        private void SendResults(List<OptiCompetitorResults> competitors)
        {

            // The slot counter runs from 1 to 21 regardless of competitor.Rank, so tied ranks
            // still go to distinct slots.
            int rank = 1;

            foreach (OptiCompetitorResults competitor in competitors)
            {
                // Each line is the prefix "01" followed by the slot number, rank, bib and runtime
                // fields, each passed through Trim with widths 2, 2, 2 and 7.
                string line = "01";
                line += rank.ToString().Trim(2, StringExtensions.enumAlignment.Left," ",false); 
                line += (competitor != null  && competitor.Rank > 0 && competitor.Rank < int.MaxValue ? competitor.Rank.ToString() : "").Trim(2, StringExtensions.enumAlignment.Right, " ", false); 
                line += (competitor != null ? competitor.Bib.ToString() : "").Trim(2, StringExtensions.enumAlignment.Right, " ", false);
                Precision precision = settings.DisplayPrecision;
                // The runtime field is empty when there is no competitor or no RuntimeDisplay;
                // otherwise it is rounded to the configured display precision.
                line += (competitor?.RuntimeDisplay?.ToString(precision, false, RoundingMode.Round) ?? "").Trim(7, StringExtensions.enumAlignment.Right, " ", false);
                // With margins on, HorseUnits is appended (nothing when it is null); otherwise the
                // four characters "CRLF" are appended as text.
                if (settings.IncludeMargins)
                {
                    line += competitor?.HorseUnits;
                }
                else
                {
                    line += "CRLF";
                }

                SendEncapsulated(line);
                rank += 1;
            }


        }
    }
}

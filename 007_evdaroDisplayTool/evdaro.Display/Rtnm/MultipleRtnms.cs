using System;
using System.Linq;

namespace evdaro.Display.Rtnm
{
    /// <summary>
    /// A wall of RTNMs that shows lines of text together: each RTNM shows its share of the lines
    /// (by its row) and of their characters (by its column).
    /// </summary>
    public class MultipleRtnms
    {
        /// <summary>
        /// One Rtnm for each settings entry, in the same order.
        /// </summary>
        public Rtnm[] rtnms;
        private readonly RtnmSettings[] places;
        private readonly int columns;
        private readonly int linesPerRtnm;
        private readonly int charactersPerLine;

        /// <param name="rows">Rows of the wall</param>
        /// <param name="columns">Columns of the wall; a line is as wide as all of them</param>
        /// <param name="places">For each settings entry, the settings whose Row and Column place it on the wall</param>
        public MultipleRtnms(RtnmSettings[] settings, int rows, int columns, int linesPerRtnm, int charactersPerLine, RtnmSettings[] places)
        {
            rtnms = settings.Select(s => new Rtnm(s)).ToArray();
            this.places = places;
            this.columns = columns;
            this.linesPerRtnm = linesPerRtnm;
            this.charactersPerLine = charactersPerLine;
        }

        /// <summary>
        /// Shows the lines on the wall. Lines are blank-padded to the wall's width, and missing
        /// lines are blank, so each RTNM's rows are overwritten whole.
        /// </summary>
        public void RtnmLines(string[] lines)
        {
            for (int r = 0; r < rtnms.Length; r++)
            {
                string[] part = new string[linesPerRtnm];
                for (int i = 0; i < linesPerRtnm; i++)
                {
                    int line = (places[r].Row - 1) * linesPerRtnm + i;
                    string text = (line < lines.Length ? lines[line] : "").PadRight(columns * charactersPerLine);
                    int start = Math.Min((places[r].Column - 1) * charactersPerLine, text.Length);
                    part[i] = text.Substring(start, Math.Min(charactersPerLine, text.Length - start));
                }
                rtnms[r].SendLines(part);
            }
        }
    }
}

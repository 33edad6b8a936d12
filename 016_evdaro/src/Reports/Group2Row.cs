/*
 * Draws a subheading row: a silver band across the printable width with bold black text indented
 * by five spaces, and no bookmark.
 */
using System.Drawing;

namespace evdaro.Reports {
    public class Group2Row : Row {
        string text;
        public Group2Row(Report report, string text)
            : this(report, text, false) {
        }

        public Group2Row(Report report, string text, bool requiresPageBreakBefore)
            : base(report) {
            this.text = text;
            this.RequiresPageBreakBefore = requiresPageBreakBefore;
        }

        /// <summary>
        /// Asks for a new page when offY plus four row heights passes the printable bottom, which
        /// keeps the heading from ending up alone at the page bottom.
        /// </summary>
        internal override bool RequiresPageBreak(Report report, float offY) {
            float h = report.Settings.RowLineHeight;
            return offY + h * 4 > report.PrintableAreaRows.Bottom;
        }

        /// <summary>
        /// Draws starting at offY and returns offY plus one row height.
        /// </summary>
        internal override float Draw(Report report, float offY) {
            float x = report.Settings.MarginLeft;
            float ny = offY;
            float w = report.PrintableAreaRows.Width;
            float h = report.Settings.RowLineHeight;
            report.FillRectangle(Color.Silver, x, ny, w, h);
            report.DrawString("     " + text, report.Settings.RowFont, Color.Black, StringAlignment.Near, x, ny, w, h, FontStyle.Bold);
            offY = ny + h;
            return offY;
        }
    }
}

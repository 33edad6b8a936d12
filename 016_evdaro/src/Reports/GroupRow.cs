/*
 * Draws a group heading row: it registers a level-0 bookmark with its text at the incoming offset,
 * then paints a silver band with bold black text indented by five spaces.
 */
using System.Drawing;

namespace evdaro.Reports {
    public class GroupRow : Row {
        private string text;
        public GroupRow(Report report, string text)
            : this(report, text, false) {
        }

        public GroupRow(Report report, string text, bool requiresPageBreakBefore)
            : base(report) {
            this.text = text;
            this.RequiresPageBreakBefore = requiresPageBreakBefore;
        }

        /// <summary>
        /// A new page is needed when offY plus four row heights passes the printable bottom.
        /// </summary>
        internal override bool RequiresPageBreak(Report report, float offY) {
            float h = report.Settings.RowLineHeight;
            return offY + h * 4 > report.PrintableAreaRows.Bottom;
        }

        internal override float Draw(Report report, float offY) {
            report.AddBookmark(0, text, offY);
            float x = report.Settings.MarginLeft;
            // The band starts one unit below offY, so with RowLineHeight 4 the returned offset is
            // offY + 5.
            float ny = offY + 1;
            float w = report.PrintableAreaRows.Width;
            float h = report.Settings.RowLineHeight;
            report.FillRectangle(Color.Silver, x, ny, w, h);
            report.DrawString("     " + text, report.Settings.RowFont, Color.Black, StringAlignment.Near, x, ny, w, h, FontStyle.Bold);
            offY = ny + h;
            return offY;
        }
    }
}

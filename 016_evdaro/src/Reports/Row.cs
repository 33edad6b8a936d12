/*
 * Rows add themselves to a report's Rows or to a parent row's SubRows when constructed, so
 * creating a row is enough to place it in the output. Report drives printing through
 * RequiresPageBreak and Draw, both working on the shared vertical offset in millimetres. SingleRow
 * draws one line of cells aligned to a column header row, then its subrows, opening pages through
 * Report.PrintPagePdf as they overflow.
 */
using System.Collections.Generic;
using System.Drawing;
using C1.C1Excel;

namespace evdaro.Reports
{
    public abstract class Row
    {
        /// <summary>
        /// Forces a new page before this row; for a subrow it is ignored when the row would already
        /// start the page band.
        /// </summary>
        public bool RequiresPageBreakBefore = false;
        public Color BackgroundColor { get; set; }
        public ColumnHeaderRow ColumnHeader { get; set; }
        public List<Cell> Cells = new List<Cell>();
        public List<Row> SubRows = new List<Row>();

        abstract internal bool RequiresPageBreak(Report report, float offY);
        abstract internal float Draw(Report report, float offY);

        public Row(Report report)
        {
            report.Rows.Add(this);
        }
        
        public Row(Report report, params Cell[] cells)
        {
            Cells.AddRange(cells);
            report.Rows.Add(this);
        }
        
        public Row(Row parent, params Cell[] cells)
        {
            Cells.AddRange(cells);
            parent.SubRows.Add(this);
        }

        /// <summary>
        /// Leaves every cell with empty colours, no font and a regular style.
        /// </summary>
        public void DisableStyles()
        {
            foreach (Cell cell in Cells)
            {
                cell.BackgroundColor = Color.Empty;
                cell.Font = null;
                cell.FontStyle = FontStyle.Regular;
                cell.ForegroundColor = Color.Empty;
            }
        }
    }

    public class SingleRow : Row
    {
        public SingleRow(Report report, params Cell[] cells) : base(report, cells)
        {
        }
        
        public SingleRow(Row parent, params Cell[] cells) : base(parent, cells)
        {
        }

        /// <summary>
        /// Reserves one line for this row, one per direct subrow and one more. Example:
        /// RowLineHeight 5 with 2 subrows needs 20 mm between offY and PrintableAreaRows.Bottom.
        /// </summary>
        internal override bool RequiresPageBreak(Report report, float offY)
        {
            float height = report.Settings.RowLineHeight;
            int cellLines = 1+ SubRows.Count;
            return (offY + height * (cellLines+1) > report.PrintableAreaRows.Bottom);
        }
        
        /// <summary>
        /// Uses its own ColumnHeader, else the report's first header row. Without its own
        /// background, odd CurrentRowInGroup values get a light shade. Cells beyond the header's
        /// column count are skipped, though their index still advances.
        /// </summary>
        internal override float Draw(Report report, float offY)
        {
            ColumnHeaderRow columnHeaders = ColumnHeader ?? report.ColumnHeaders[0];
            float x, y, w, h;
            x = report.Settings.MarginLeft;
            y = offY;
            w = report.PrintableAreaRows.Width;
            h = report.Settings.RowLineHeight;
            if (BackgroundColor.IsEmpty) {
                if (report.CurrentRowInGroup % 2 == 1){
                    report.FillRectangle(Color.WhiteSmoke, x, y, w, h);
                }
            }
            else {
                report.FillRectangle(BackgroundColor, x, y, w, h);
            }

            int i = 0;
            foreach (Cell singleLine in Cells) { 
                if (columnHeaders.Columns.Count > i) {
                    Column column = columnHeaders.Columns[i];
                    singleLine.Draw(report, x, offY, column);
                    x += column.Width + (column.Width > 0 ? report.SpaceX : 0);
                }

                i++;
            }
            offY += report.Settings.RowLineHeight;

            foreach (Row singleLine in SubRows) {
                // Only breaks when something is already on the page, so a forced break never
                // leaves an empty page.
                if (singleLine.RequiresPageBreakBefore && offY > report.PrintableAreaRows.Top)
                {
                    report.PrintableAreaRows = report.PrintPagePdf();
                    offY = report.PrintableAreaRows.Top;
                }
                offY = singleLine.Draw(report, offY);
                // The space check comes after each subrow is drawn, so the page break applies to the
                // next subrow, not the one just printed.
                if (report.PrintableAreaRows == RectangleF.Empty || singleLine.RequiresPageBreak(report, offY))
                {
                    report.PrintableAreaRows = report.PrintPagePdf();
                    offY = report.PrintableAreaRows.Top;
                }
            }
            return offY;
        }
    }
}

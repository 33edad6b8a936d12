/*
 * Holds one report cell value with optional formatting that overrides its column when drawn. Any
 * unset style or alignment, and any colour left as Color.Empty, falls back to the Column passed to
 * Draw, and a null Font falls back to the report's row font. Each constructor copies the static
 * ScaleGlobal into Scale, so the flag must be set before cells are created, and existing cells
 * keep the value they got.
 */
using System.Drawing;

namespace evdaro.Reports {
    public class Cell {
        public object Text = "";
        public Color BackgroundColor = Color.Empty;
        public Color ForegroundColor = Color.Empty;
        public FontStyle? FontStyle;
        public Font Font;
        public StringAlignment? Alignment;
        public static bool ScaleGlobal;
        public bool Scale;


        public Cell(object text, FontStyle fontStyle, StringAlignment alignment) {
            Text = text;
            FontStyle = fontStyle;
            Alignment = alignment;
            this.Scale = ScaleGlobal;
        }

        /// <summary>
        /// Adds itself to parent.Cells, so cells appear in the row in creation order; parent must
        /// not be null.
        /// </summary>
        public Cell(Row parent, object text) {
            Text = text;
            parent.Cells.Add(this);
            this.Scale = ScaleGlobal;
        }

        public Cell(object text) {
            Text = text;
            this.Scale = ScaleGlobal;
        }

        public Cell(object text, Color backgroundColor, Color foregroundColor) {
            Text = text;
            BackgroundColor = backgroundColor;
            ForegroundColor = foregroundColor;
            this.Scale = ScaleGlobal;
        }

        public Cell(object text, FontStyle fontStyle) {
            Text = text;
            FontStyle = fontStyle;
            this.Scale = ScaleGlobal;
        }

        public Cell(object text, Font font, StringAlignment? alignment = null) {
            Text = text;
            Font = font;
            Alignment = alignment;
            this.Scale = ScaleGlobal;
        }

        public Cell(object text, FontStyle fontStyle, StringAlignment alignment, Color foregroundColor) {
            Text = text;
            FontStyle = fontStyle;
            Alignment = alignment;
            ForegroundColor = foregroundColor;
            this.Scale = ScaleGlobal;
        }

        public override string ToString() {
            return Text.ToString();
        }

        /// <summary>
        /// Resolves each attribute cell first, then column, then fills the background and draws the
        /// text in a box of column.WidthToUse by RowLineHeight whose corner is at (x, offY).
        /// </summary>
        internal void Draw(Report report, float x, float offY, Column column) {
            StringAlignment a = Alignment.HasValue ? Alignment.Value : column.Alignment;
            FontStyle fst = FontStyle.HasValue ? FontStyle.Value : column.FontStyle;
            Color c = BackgroundColor != Color.Empty ? BackgroundColor : column.BackgroundColor;
            Color fc = ForegroundColor != Color.Empty ? ForegroundColor : column.ForegroundColor;
            Font font = Font != null ? Font : report.Settings.RowFont;
            // A null Text is drawn as "???".
            string t = Text?.ToString() ?? "???";
            // When Scale is set, the font becomes the one GetAdjustedFont chooses for this text
            // and cell box, with both box sizes passed through Report.mm2point.
            if (Scale)
                font = report.GetAdjustedFont(t, font, new SizeF(Report.mm2point(column.WidthToUse), Report.mm2point(report.Settings.RowLineHeight)));

            // No fill is drawn when neither the cell nor the column has a colour.
            if (c != Color.Empty)
                report.FillRectangle(c, x, offY, column.WidthToUse, report.Settings.RowLineHeight);

            // The text is drawn in the resolved foreground colour fc, or black when none is set.
            report.DrawString(t, font, fc != Color.Empty ? fc : Color.Black, a, x, offY, column.WidthToUse, report.Settings.RowLineHeight, fst);
        }

        /// <summary>
        /// Created on first read and then shared, so every caller of Cell.Empty gets the same
        /// instance and a change to its fields shows for all of them.
        /// </summary>
        private static Cell empty;
        public static Cell Empty {
            get {
                if (empty == null)
                    empty = new Cell("");
                return empty;
            }
        }
    }
}

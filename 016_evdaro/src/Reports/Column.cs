/*
 * Describes one report column: caption, width, alignment, font style and colours, which cells fall
 * back to. The constructor remembers the starting width, and WidthToUse derives the drawn width
 * from it. Near and Center use the current Width, while Far uses the midpoint of original and
 * current width: original 20 and Width 30 give (30-20)/2+20 = 25.
 */
using System;
using System.Drawing;

namespace evdaro.Reports {
    public class Column {

        public string Caption;
        public StringAlignment Alignment;
        public FontStyle FontStyle;
        public Color BackgroundColor;
        public Color ForegroundColor;
        public float Width;
        /// <summary>
        /// Set once in the constructor, while Width stays public and can move away from it.
        /// </summary>
        float widthOriginal;
        public bool AllowWidthAdjust;
        public float WidthToUse {
            get {
                switch (Alignment) {
                    case StringAlignment.Near:
                        return Width;
                    case StringAlignment.Center:
                        return Width;
                    case StringAlignment.Far:
                        break;
                    default:
                        throw new NotSupportedException();
                }
                return (Width - widthOriginal) / 2 + widthOriginal;
            }
        }

        public Column(string caption, float width, bool allowWidthAdjust, StringAlignment alignment, FontStyle style,
            Color backgroundColor, Color foregroundColor)
            : this(null, caption, width, allowWidthAdjust, alignment, style, backgroundColor, foregroundColor) {
        }

        /// <summary>
        /// With a header row given, the column appends itself to that row's Columns.
        /// </summary>
        public Column(ColumnHeaderRow columnHeaderRow, string caption, float width, bool allowWidthAdjust, StringAlignment alignment, FontStyle style,
            Color backgroundColor, Color foregroundColor) {
            Caption = caption;
            Width = width;
            widthOriginal = width;
            AllowWidthAdjust = allowWidthAdjust;
            Alignment = alignment;
            FontStyle = style;
            BackgroundColor = backgroundColor;
            ForegroundColor = foregroundColor;
            if (columnHeaderRow != null)
                columnHeaderRow.Columns.Add(this);
        }

        public override string ToString() {
            return Caption + " - " + Width.ToString() + " - " + Alignment.ToString() + " - " + FontStyle.ToString();
        }

        /// <summary>
        /// The caption is always drawn white and bold in the row font, one RowLineHeight high and
        /// WidthToUse wide.
        /// </summary>
        internal void Draw(Report report, float x, float y) {
            float h = report.Settings.RowLineHeight;
            report.DrawString(Caption, report.Settings.RowFont, Color.White, Alignment, x, y, WidthToUse, h, FontStyle.Bold);
        }

        /// <summary>
        /// The clone goes through the header-less constructor, so it joins no row, and its original
        /// width becomes the current Width, which changes WidthToUse for Far columns.
        /// </summary>
        public Column Clone(bool withCaption) {
            return new Column(withCaption ? Caption : "", Width, AllowWidthAdjust, Alignment, FontStyle, BackgroundColor, ForegroundColor);
        }
    }
}

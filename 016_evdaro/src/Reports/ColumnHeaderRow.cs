/*
 * Keeps an ordered list of columns for one header row and registers itself in report.ColumnHeaders
 * on construction.
 */
using System.Collections.Generic;

namespace evdaro.Reports {
    public class ColumnHeaderRow {
        public List<Column> Columns = new List<Column>();
        Report report;
        public ColumnHeaderRow(Report report) : this(report, null) { }
        public ColumnHeaderRow(Report report, params Column[] columns) {
            this.report = report;
            if (columns != null)
                Columns.AddRange(columns);
            report.ColumnHeaders.Add(this);
        }

        /// <summary>
        /// Adds report.SpaceX after each column of positive width: widths 20, 0 and 30 with SpaceX
        /// 2 give 54.
        /// </summary>
        public float WidthIncludingSpace {
            get {
                float w = 0;
                foreach (Column c in Columns)
                    w += c.Width + (c.Width > 0 ? report.SpaceX : 0);
                return w;
            }
        }

        /// <summary>
        /// The copy's constructor registers it with the same report, so each clone adds another
        /// header row there.
        /// </summary>
        public ColumnHeaderRow Clone(bool withCaptions) {
            ColumnHeaderRow row = new ColumnHeaderRow(report);
            foreach (Column c in Columns)
                row.Columns.Add(c.Clone(withCaptions));
            return row;
        }
    }

}

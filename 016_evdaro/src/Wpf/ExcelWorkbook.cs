/*
 * Reads the first worksheet of a spreadsheet file into memory as a grid of raw cell values and
 * offers typed, forgiving accessors over it. The ExcelWorkbook constructor does all the loading:
 * it builds one ExcelWorkbookColumn per sheet column and one ExcelWorkbookRow per sheet row, and
 * each row keeps a back-reference to the workbook. A row resolves a cell by column index, by
 * column object or by the MenuItem attached to a column. The MenuItem overloads search the
 * workbook's Columns list, so a MenuItem must be assigned to a column before they return anything
 * but defaults. Missing or unconvertible cells give a default value rather than an exception.
 */
using C1.C1Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace evdaro.Wpf
{
    public class ExcelWorkbook
    {
        private string _filename;
        private List<ExcelWorkbookColumn> _columns;
        private List<ExcelWorkbookRow> _rows;

        public List<ExcelWorkbookColumn> Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        public List<ExcelWorkbookRow> Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }

        /// <summary>
        /// Loading happens eagerly here, and Load failures propagate out of the constructor. Only
        /// Sheets[0] is read, and the grid is capped at 1000 rows by 100 columns, so a 5000 by 120
        /// sheet yields 1000 rows of 100 cells. The first sheet row is kept as data, not treated as
        /// a header.
        /// </summary>
        public ExcelWorkbook(string filename)
        {
            _filename = filename;

            C1XLBook book = new C1XLBook();
            book.Load(filename);

            XLSheet sheet = book.Sheets[0];
            int rows = sheet.Rows.Count;
            int cols = sheet.Columns.Count;
            if (rows > 1000)
                rows = 1000;

            if (cols > 100)
                cols = 100;

            Rows = new List<ExcelWorkbookRow>();
            Columns = new List<ExcelWorkbookColumn>();
            for (int i = 0; i < cols; i++)
            {
                // Captions are one-based while Index stays zero-based: index 0 gets the caption
                // "Column1".
                Columns.Add(new ExcelWorkbookColumn(i, "Column" + (i + 1)));
            }
            for (int i = 0; i < rows; i++)
            {
                // Every row gets exactly cols cells, so all rows have the same length even where
                // trailing sheet cells are empty.
                ExcelWorkbookRow row = new ExcelWorkbookRow(this, cols);
                for (int j = 0; j < cols; j++)
                    row.Cells[j] = sheet[i, j].Value;

                Rows.Add(row);
            }
        }
    }

    public class ExcelWorkbookRow
    {
        private ExcelWorkbook _workbook;
        private object[] _cells;
        private bool isSelected;

        public static DateTime DefaultDateTime = new DateTime(1900, 1, 1);
        public object[] Cells
        {
            get { return _cells; }
            set { _cells = value; }
        }

        public bool IsSelected { get => isSelected; set => isSelected = value; }

        public ExcelWorkbookRow(ExcelWorkbook workbook, int cellsCount)
        {
            _workbook = workbook;
            Cells =  new object[cellsCount];
        }

        /// <summary>
        /// An index at or past the end of Cells, a null or a DBNull gives an empty string; any
        /// other value uses its own ToString.
        /// </summary>
        public string GetString(int columnIndex)
        {
            if (Cells.Length <= columnIndex)
                return "";

            object o = Cells[columnIndex];
            if (o == null || o is DBNull)
                return "";
            return o.ToString();
        }

        public string GetString(ExcelWorkbookColumn excelWorkbookColumn)
        {
            return GetString(excelWorkbookColumn.Index);
        }

        public string GetString(MenuItem menuItem)
        {
            // Columns are matched by MenuItem reference and the first match wins; a null menuItem
            // matches the first column with no MenuItem assigned.
            ExcelWorkbookColumn excelWorkbookColumn = _workbook.Columns.FirstOrDefault(a => a.MenuItem == menuItem);
            if (excelWorkbookColumn != null)
            {
                return GetString(excelWorkbookColumn);
            }
            return "";
        }

        /// <summary>
        /// The casts truncate toward zero, so 3.9 gives 3 and -3.9 gives -3. A string such as "12"
        /// parses to 12, while "12.5" or unparsable text gives 0, as do types not listed here, such
        /// as DateTime.
        /// </summary>
        public int GetInt(int columnIndex)  
        {
            if (Cells.Length <= columnIndex)
                return 0;

            object o = Cells[columnIndex];
            if (o == null || o is DBNull)
                return 0;

            if (o is Int32)
                return (int)o;
            else if (o is Double)
                return (int)(Double)o;
            else if (o is Single)
                return (int)(Single)o;
            else if (o is Decimal)
                return (int)(Decimal)o;
            else if (o is string)
            {
                int i = 0;
                int.TryParse(o as string, out i);
                return i;
            }
            return 0;
        }

        public int GetInt(ExcelWorkbookColumn excelWorkbookColumn)
        {
            return GetInt(excelWorkbookColumn.Index);
        }

        public int GetInt(MenuItem menuItem)
        {
            ExcelWorkbookColumn excelWorkbookColumn = _workbook.Columns.FirstOrDefault(a => a.MenuItem == menuItem);
            if (excelWorkbookColumn != null)
            {
                return GetInt(excelWorkbookColumn);
            }
            return 0;
        }

        public decimal GetDecimal(MenuItem menuItem)
        {
            ExcelWorkbookColumn excelWorkbookColumn = _workbook.Columns.FirstOrDefault(a => a.MenuItem == menuItem);
            if (excelWorkbookColumn != null)
            {
                return GetDecimal(excelWorkbookColumn.Index);
            }
            return 0;
        }

        /// <summary>
        /// Follows the same rules as GetInt but keeps fractions: 3.9 stays 3.9 and "12.5" parses to
        /// 12.5. String parsing uses the current culture's number format.
        /// </summary>
        public decimal GetDecimal(int columnIndex)
        {
            if (Cells.Length <= columnIndex)
                return 0;

            object o = Cells[columnIndex];
            if (o == null || o is DBNull)
                return 0;

            if (o is Decimal)
                return (decimal)o;
            else if (o is Double)
                return (decimal)(Double)o;
            else if (o is Single)
                return (decimal)(Single)o;
            else if (o is Int32)
                return (decimal)(Int32)o;
            else if (o is string)
            {
                decimal i = 0;
                decimal.TryParse(o as string, out i);
                return i;
            }
            return 0;
        }

        /// <summary>
        /// Numeric cells and strings are read as the year itself, so 2021 or "2021" gives 2021. A
        /// date string such as "2021-05-01" fails the integer parse and gives 0 without reaching
        /// the date parse below. Only types not matched here, such as DateTime or Decimal, go on to
        /// GetDateTime.
        /// </summary>
        public int GetYearFromDate(int columnIndex)
        {
            if (Cells.Length <= columnIndex)
                return 0;

            object o = Cells[columnIndex];
            if (o == null || o is DBNull)
                return 0;

            if (o is String)
            {
                int year = 0;
                int.TryParse(o as string, out year);
                return year;
            }
            else if (o is Int32)
                return (int)o;
            else if (o is Single)
                return (int)(Single)o;
            else if (o is Double)
                return (int)(Double)o;

            // MinValue serves as the not-found marker, so a cell holding exactly DateTime.MinValue
            // also yields 0, and a Decimal cell ends here with 0.
            DateTime dateTime = GetDateTime(columnIndex, DateTime.MinValue);
            if (dateTime != DateTime.MinValue)
                return dateTime.Year;
            return 0;
        }

        /// <summary>
        /// Only DateTime cells and parsable strings produce a date; numeric cells, including date
        /// serial numbers, return defaultDate. String parsing uses the current culture.
        /// </summary>
        public DateTime GetDateTime(int columnIndex, DateTime defaultDate)
        {
            if (Cells.Length <= columnIndex)
                return defaultDate;

            object o = Cells[columnIndex];
            if (o == null || o is DBNull)
                return defaultDate;

            if (o is DateTime)
                return (DateTime)o;
            else if (o is string)
            {
                DateTime dateTime = DateTime.MinValue;
                return DateTime.TryParse(o as string, out dateTime) ? dateTime : defaultDate;
            }
            return defaultDate;
        }

        public DateTime GetDateTime(ExcelWorkbookColumn excelWorkbookColumn, DateTime defaultDate)
        {
            return GetDateTime(excelWorkbookColumn.Index, defaultDate);
        }

        public DateTime GetDateTime(MenuItem menuItem, DateTime defaultDate)
        {
            ExcelWorkbookColumn excelWorkbookColumn = _workbook.Columns.FirstOrDefault(a => a.MenuItem == menuItem);
            if (excelWorkbookColumn != null)
            {
                return GetDateTime(excelWorkbookColumn, defaultDate);
            }
            return defaultDate;
        }
    }

    public class ExcelWorkbookColumn
    {
        private int _index;
        private string _caption;
        private MenuItem _menuItem;
        
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        private string _Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        public MenuItem MenuItem { get => _menuItem; set => _menuItem = value; }

        public ExcelWorkbookColumn(int index, String caption)
        {
            Index = index;
            _Caption = caption;
        }

        /// <summary>
        /// An attached MenuItem's Header takes precedence over the constructor caption, so
        /// assigning a MenuItem changes the displayed column name.
        /// </summary>
        public string Caption { get
            {
                if (MenuItem == null)
                    return _Caption;
                else
                    return MenuItem.Header.ToString();
            }
        }
    }
}

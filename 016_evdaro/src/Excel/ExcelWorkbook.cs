/*
 * Loads the first worksheet of an Excel file through C1XLBook into an in-memory grid and offers
 * typed reads of its cells. ExcelWorkbook builds one ExcelWorkbookColumn per sheet column and one
 * ExcelWorkbookRow per sheet row. Each row keeps a reference to the workbook so it can resolve
 * columns. A WPF MenuItem can be attached to a column, and the MenuItem overloads find that column
 * and read the cell at its index. The typed getters return a fallback for null or DBNull cells and
 * for values they cannot convert.
 */
using System.Collections.Generic;
using C1.C1Excel;
using evdaro.Excel;
using System;
using System.Windows.Controls;
using System.Linq;
using System.Windows;

namespace evdaro.Excel {
    public class ExcelWorkbook {
        string filename;

        public List<ExcelWorkbookColumn> Columns { get; set; }
        public List<ExcelWorkbookRow> Rows { get; set; }


        /// <summary>
        /// The whole load happens synchronously and reads only the first sheet. The first sheet row
        /// is stored as data like any other, so a header row ends up in Rows.
        /// </summary>
        public ExcelWorkbook(string filename) {
            this.filename = filename;
            C1XLBook book = new C1XLBook();
            book.Load(filename);
            XLSheet sheet = book.Sheets[0];

            // The sheet's counts are capped, so a sheet of 5000 rows and 250 columns yields 1000
            // rows of 100 cells each.
            int R = sheet.Rows.Count;
            int C = sheet.Columns.Count;

            // Limit Import
            if (R > 1000) R = 1000;
            if (C > 100) C = 100;

            Rows = new List<ExcelWorkbookRow>();
            Columns = new List<ExcelWorkbookColumn>();

            for (int c = 0;c < C;c++) {
                // Default captions are 1-based, so index 0 gets "ExcelWorkbookColumn 1". Index
                // stays 0-based and matches the position in each row's Cells.
                Columns.Add(new ExcelWorkbookColumn(c,"ExcelWorkbookColumn " + (c + 1).ToString()));
            }

            for (int r = 0;r < R;r++) {
                // Every row gets exactly C cells. Raw values are stored unchanged and converted
                // only when read.
                var row = new ExcelWorkbookRow(this,C);
                for (int column = 0;column < C;column++) {
                    row.Cells[column] = sheet[r,column].Value;
                }
                Rows.Add(row);
            }
        }
    }

    public class ExcelWorkbookRow {
        ExcelWorkbook workbook;

        public object[] Cells { get; set; }

        public bool IsSelected { get; set; }

        public ExcelWorkbookRow(ExcelWorkbook workbook,int cellsCount) {	
            this.workbook = workbook;
            Cells = new object[cellsCount];
        }


        /// <summary>
        /// Null and DBNull read as an empty string. Other values use their own ToString, so a
        /// double 3.5 reads "3.5" under the current culture.
        /// </summary>
        public string GetString(int columnIndex) {
            if (Cells.Length < columnIndex) {
                return "";
            }

            var cell = Cells[columnIndex];
            if (cell == null || cell is DBNull) {
                return "";
            }
            return cell.ToString();
        }

        public string GetString(ExcelWorkbookColumn excelWorkbookColumn) {
            return GetString(excelWorkbookColumn.Index);
        }

        /// <summary>
        /// The MenuItem is matched by reference with FirstOrDefault, so if two columns carry the
        /// same item, the lower-indexed one wins. An item on no column gives an empty string.
        /// </summary>
        public string GetString(MenuItem menuItem) {
            var column = workbook.Columns.FirstOrDefault(c => c.MenuItem == menuItem);
            if (column != null) {
                return GetString(column);
            }
            return "";
        }


        /// <summary>
        /// Numeric casts truncate toward zero, so 3.9 gives 3 and -3.9 gives -3. A string such as
        /// "12.5" fails int.TryParse and gives 0.
        /// </summary>
        public int GetInt(int columnIndex) {
            if (Cells.Length < columnIndex) {
                return 0;
            }

            var cell = Cells[columnIndex];
            if (cell == null || cell is DBNull) {
                return 0;
            }
            if (cell is int) {
                return (int)cell;
            }
            if (cell is double) {
                return (int)(double)cell;
            }
            if (cell is float) {
                return (int)(float)cell;
            }
            if (cell is decimal) {
                return (int)(decimal)cell;
            }
            if (cell is string) {
                int val = 0;
                int.TryParse(cell as string,out val);
                return val;
            }
            return 0;
        }

        public int GetInt(ExcelWorkbookColumn excelWorkbookColumn) {
            return GetInt(excelWorkbookColumn.Index);
        }

        public int GetInt(MenuItem menuItem) {
            var column = workbook.Columns.FirstOrDefault(c => c.MenuItem == menuItem);
            if (column != null) {
                return GetInt(column);
            }
            return 0;
        }


        public decimal GetDecimal(MenuItem menuItem) {
            var column = workbook.Columns.FirstOrDefault(c => c.MenuItem == menuItem);
            if (column != null) {
                return GetDecimal(column.Index);
            }
            return 0;
        }

        /// <summary>
        /// Works like GetInt but keeps fractions, so the double 2.75 becomes 2.75m. A double that
        /// is NaN or too large for decimal makes the cast throw OverflowException.
        /// </summary>
        public decimal GetDecimal(int columnIndex) {
            if (Cells.Length < columnIndex) {
                return 0;
            }

            var cell = Cells[columnIndex];
            if (cell == null || cell is DBNull) {
                return 0;
            }
            if (cell is decimal) {
                return (decimal)cell;
            }
            if (cell is int) {
                return (decimal)(int)cell;
            }
            if (cell is double) {
                return (decimal)(double)cell;
            }
            if (cell is float) {
                return (decimal)(float)cell;
            }
            if (cell is string) {
                decimal val = 0;
                decimal.TryParse(cell as string,out val);
                return val;
            }
            return 0;
        }

        /// <summary>
        /// Numbers and strings are taken as the year itself, not as dates. The double 2019.7 gives
        /// 2019, while the string "2019-05-01" fails int.TryParse and gives 0.
        /// </summary>
        public int GetYearFromDate(int columnIndex) {
            if (Cells.Length < columnIndex) {
                return 0;
            }

            var cell = Cells[columnIndex];
            if (cell == null || cell is DBNull) {
                return 0;
            }

            if (cell is string) {
                int val = 0;
                int.TryParse(cell as string,out val);
                return val;
            } else if (cell is int) {
                return (int)cell;
            } else if (cell is float) {
                return (int)(float)cell;
            } else if (cell is double) {
                return (int)(double)cell;
            }

            // DateTime.MinValue marks failure here. A DateTime cell yields its Year, and other
            // types, such as decimal, yield 0.
            DateTime dateTime = GetDateTime(columnIndex,DateTime.MinValue);
            if (dateTime != DateTime.MinValue) {
                return dateTime.Year;
            }
            return 0;
        }

        /// <summary>
        /// This is a fixed date of 1 January 1900 that callers can pass as defaultDate.
        /// </summary>
        public static DateTime DefaultDateTime = new DateTime(1900,1,1);
        /// <summary>
        /// Only DateTime cells and strings that parse under the current culture produce a date.
        /// Numeric cells return defaultDate.
        /// </summary>
        public DateTime GetDateTime(int columnIndex,DateTime defaultDate) {
            if (Cells.Length < columnIndex) {
                return defaultDate;
            }

            var cell = Cells[columnIndex];
            if (cell == null || cell is DBNull) {
                return defaultDate;
            }

            if (cell is DateTime) {
                return (DateTime)cell;
            }
            if (cell is string) {
                DateTime val = DateTime.MinValue;
                return DateTime.TryParse(cell as string,out val) ? val : defaultDate;
            }
            return defaultDate;
        }

        public DateTime GetDateTime(ExcelWorkbookColumn excelWorkbookColumn,DateTime defaultDate) {
            return GetDateTime(excelWorkbookColumn.Index,defaultDate);
        }

        public DateTime GetDateTime(MenuItem menuItem,DateTime defaultDate) {
            var column = workbook.Columns.FirstOrDefault(c => c.MenuItem == menuItem);
            if (column != null) {
                return GetDateTime(column,defaultDate);
            }
            return defaultDate;
        }
    }

    public class ExcelWorkbookColumn {

        public int Index { get; set; }
        private string caption { get; set; }
        public MenuItem MenuItem { get; set; }

        public ExcelWorkbookColumn(int index,string caption) {
            Index = index;
            this.caption = caption;
        }

        /// <summary>
        /// An attached MenuItem's header overrides the generated caption. Without a MenuItem, the
        /// constructor's caption is shown.
        /// </summary>
        public string Caption {
            get {
                if (MenuItem == null) {
                    return caption;
                }
                return MenuItem.Header.ToString();
            }
        }
    }
}

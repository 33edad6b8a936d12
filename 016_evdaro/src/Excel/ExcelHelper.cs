/*
 * Converts EPPlus cell values into strings, integers, decimals and dates without throwing. Each
 * extension method passes range.Value to the object overload of the same name, and that overload
 * tests the runtime type. Values that cannot be read fall back to "", 0 or 1 January 1900.
 * GetSheetNames lists a package's worksheets with their positions.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.Excel {
    public static class ExcelHelper {

        public static string GetString( this ExcelRange range) {
            return GetString(range.Value);
        }

        public static String GetString(Object obj) {
            if (obj == null) {
                return "";
            } 
            return obj.ToString();
        }

        public static Int32 GetInt(this ExcelRange range) {
            return GetInt(range.Value);
        }

        public static Int32 GetInt(Object obj) {
            if (obj is int) {
                return (int)obj;
            }
            if (obj is double) {
                // The cast truncates toward zero, so 3.9 becomes 3 and -2.7 becomes -2.
                return (int)(double)obj;
            }

            if (obj != null) {
                int returnValue = 0;
                // When TryParse fails, returnValue is set to 0, so text such as "abc" yields 0.
                int.TryParse(obj.ToString(),out returnValue);
                return returnValue;
            }
            return 0;
        }


        public static Decimal GetDecimal(this ExcelRange range) {
            return GetDecimal(range.Value);
        }


        public static Decimal GetDecimal(Object obj) {
            if (obj == null) {
                return 0;
            }

            Decimal returnValue = 0;
            if (obj is double) {
                return new Decimal((double)obj);
            } else if (obj is string) {
                // The separator comes from the UI culture, while Decimal.TryParse below parses
                // with the current culture.
                string decimalSeparator = System.Threading.Thread.CurrentThread.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
                string objectString = (string)obj;
                // Dots and commas are rewritten only when the culture's separator is absent. With
                // ",", "3.5" becomes "3,5", but "1,234.5" already contains "," and is left as it
                // is.
                if (!objectString.Contains(decimalSeparator)) {
                    objectString = objectString.Replace(".",decimalSeparator).Replace(",",decimalSeparator);
                }
                Decimal.TryParse(objectString.ToString(),out returnValue);

            } else {
                Decimal.TryParse(obj.ToString(),out returnValue);
            }
            return returnValue;
        }

        public static DateTime GetDate(this ExcelRange range) {
            return GetDate(range.Value);
        }

        public static DateTime GetDate(Object obj) {
            if (obj is DateTime) {
                return (DateTime)obj;
            } else if (obj is Int32 && (int)obj >= 1900) {
                return new DateTime((int)obj,1,1);
            } else if (obj is double && (double)obj >= 1900) {
                return DateTime.FromOADate((double)obj);

            }


            return new DateTime(1900,1,1);
        }

        /// <summary>
        /// Returns a list of comma seperated worksheet names in an excel package
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public static String GetSheetNames(ExcelPackage package) {
            var sheetNames = new List<string>();
            int i = 0;
            foreach (var sheet in package.Workbook.Worksheets) {
                // Each name is prefixed with its zero-based position, giving, for example, "0
                // Sheet1, 1 Data".
                sheetNames.Add((i++).ToString()+" "+sheet.Name);
            }
            return string.Join(", ",sheetNames);
        }
    }
}

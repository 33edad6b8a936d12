/*
 * Wraps a System.Data.DataRow with typed getters by column name that return a default for null or
 * DBNull: empty string, 0, false, 0m or a fixed fallback date, and an indexer that takes its own
 * default.
 */
using System;
using System.Data;

namespace evdaro.Database
{
    /// <summary>
    /// Shares its name with System.Data.DataRow, which is why the wrapped field is written fully
    /// qualified.
    /// </summary>
    public class DataRow
    {
        System.Data.DataRow row;

        public DataRow(System.Data.DataRow row)
        {
            this.row = row;
        }

        public string GetString(string column)
        {
            object value = row[column];
            return (value == null || value == DBNull.Value) ? "" : value.ToString();
        }

        public int GetInt(string column)
        {
            object value = row[column];
            if (value == null || value == DBNull.Value) return 0;
            // Boolean columns are read as 1 or 0, so bit fields can be fetched with GetInt.
            if (value.GetType() == typeof(bool)) return (bool)value == true ? 1 : 0;
            // Any other non-null value is unboxed as int, so the column must hold an Int32.
            return (int)value;
        }

        public bool GetBool(string column)
        {
            object value = row[column];
            return (value == null || value == DBNull.Value || (int)value == 0) ? false : true;
        }

        public decimal GetDecimal(string column)
        {
            object value = row[column];
            return (value == null || value == DBNull.Value) ? 0 : (decimal)value;
        }

        public string this[string colName, object defaultValue]
        {
            get
            {
                object value = row[colName];
                // The default is turned to text with ToString, so any object can be passed.
                return (value == null || value == DBNull.Value) ? defaultValue.ToString() : value.ToString();
            }
        }

        public DateTime GetDate(string column)
        {
            object value = row[column];
            return (value == null || value == DBNull.Value) ? new DateTime(1900, 1, 1) : (DateTime)value;
        }
    }
}

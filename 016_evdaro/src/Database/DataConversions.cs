/*
 * Static helpers read one named column from a DbDataReader and replace DBNull with an empty
 * string, 0 or false. GetBack turns null or DBNull into the text NULL and any other value into its
 * ToString() text.
 */
using System;
using System.Data.Common;
using System.Text;

namespace evdaro.Database
{
    public static class DataConversions
    {
        public static string GetString(DbDataReader reader, string col)
        {
            int nIndex = reader.GetOrdinal(col);
            return (reader.IsDBNull(nIndex)) ? "" : reader.GetString(nIndex);
        }

        public static int GetInt(DbDataReader reader, string col)
        {
            int nIndex = reader.GetOrdinal(col);
            // The column is read as a 16-bit value and widened to int.
            return (reader.IsDBNull(nIndex)) ? 0 : reader.GetInt16(nIndex);
        }

        public static bool GetBool(DbDataReader reader, string col)
        {
            // A non-null value is unboxed as int, so the column must hold an Int32; any non-zero
            // value is true.
            return (reader[col] == DBNull.Value || (int)reader[col] == 0) ? false : true;
        }

        public static string GetBack(object obj)
        {
            return (obj == null || obj == DBNull.Value) ? "NULL" : obj.ToString();
        }
    }
}

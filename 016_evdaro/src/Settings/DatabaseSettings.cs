/*
 * Stores a settings object as a serialized string in an Objects table, keyed by name, and loads it
 * back. LoadFromDatabase remembers the key in the instance, and the DataAbstraction overload also
 * remembers the data source; the parameterless and connection-only SaveToDatabase overloads reuse
 * these. Saving runs an UPDATE first and falls back to an INSERT when no row changed. The obsolete
 * members read and write single named strings in a separate Settings table.
 */
using System;
using System.Data.Common;
using evdaro.Database;

namespace evdaro.Settings
{
	public class DatabaseSettings:BaseSettings
	{
        /// <summary>
        /// Set by LoadFromDatabase(DataAbstraction, string) or by the obsolete constructor, and
        /// used by SaveToDatabase() and the obsolete accessors.
        /// </summary>
        private DataAbstraction da;
        private string key;

        public DatabaseSettings()
        {
        }

        //Neuer Weg
        public void SaveToDatabase()
        {
            SaveToDatabase(da, key);
        }

        //Neuer Weg mit Connection
        public void SaveToDatabase(DbConnection connection)
        {
            string value = this.SerializeToString();
            SaveToDatabase(connection, key, value);
        }

        //Neuer Weg, limitiert die geöffneten Verbindungen
        public void SaveToDatabase(DataAbstraction da, string key)
        {
            string value = this.SerializeToString();

            // The connection is disposed after the write, so each save takes one connection and
            // releases it.
            using (var c = da.GetConnection())
            {
                SaveToDatabase(c, key, value);
            }
        }


        /// <summary>
        /// Opens the connection itself, so a caller must pass it closed.
        /// </summary>
        public void SaveToDatabase(DbConnection connection, string key, string value)
        {
            connection.Open();
            DbCommand command = connection.CreateCommand();

            // Parameters are added by name and referred to as @key and @value in the SQL text; the
            // UPDATE and the INSERT share them.
            DbParameter p = command.CreateParameter();
            p.ParameterName = "key";
            p.Value = key;
            command.Parameters.Add(p);

            p = command.CreateParameter();
            p.ParameterName = "value";
            p.Value = value;
            command.Parameters.Add(p);

            command.CommandText = "UPDATE Objects SET value=@value WHERE name=@key";

            // Zero affected rows means no row has this name yet, so the same command, with its
            // parameters, is rerun as an INSERT.
            if (command.ExecuteNonQuery() == 0)
            {
                command.CommandText = "INSERT INTO Objects (name, value) VALUES (@key, @value);";
                command.ExecuteNonQuery();
            }

            connection.Close();
        }

        /// <summary>
        /// Any failure in the connection, the query or deserialization yields a new default
        /// instance instead of an exception. The key and data source are still stored, so a later
        /// save creates the row.
        /// </summary>
        public static T LoadFromDatabase<T>(DataAbstraction da, string key) where T : DatabaseSettings
        {
            T result;
            try
            {
                string xml = "";
                using (var c = da.GetConnection())
                {
                    c.Open();
                    var dc = c.CreateCommand();
                    dc.CommandText = "SELECT value FROM Objects WHERE name=@key";
                    AddParameter(dc, "key", key);
                    // A missing row gives null here, as does a value that is not a string; either
                    // is passed on to LoadFromString.
                    xml = dc.ExecuteScalar() as string;
                    c.Close();
                }
                result = LoadFromString<T>(xml);

            }
            catch (Exception)
            {

                result = (T)Activator.CreateInstance(typeof(T));
            }
            result.da = da;
            result.key = key;
            return result;
        }

        //Neuer Weg
        public static T LoadFromDatabase<T>(DbConnection connection, string key) where T : DatabaseSettings
        {
            T result;
            try
            {
                connection.Open();

                DbCommand cmd = connection.CreateCommand();
                cmd.CommandText = "SELECT value FROM Objects WHERE name=@key";
                AddParameter(cmd, "key", key);
                string xml = cmd.ExecuteScalar() as string;

                connection.Close();

                result = LoadFromString<T>(xml);
            }
            catch (Exception)
            {

                result = (T)Activator.CreateInstance(typeof(T));
            }
            // Only the key is remembered here, not a data source.
            result.key = key;
            return result;
        }

        private static void AddParameter(DbCommand command, string name, string value)
        {
            DbParameter p = command.CreateParameter();
            p.ParameterName = name;
            // A null value is sent as an empty string.
            p.Value = value ?? "";
            command.Parameters.Add(p);
        }

        [Obsolete]
        public DatabaseSettings(DataAbstraction db)
        {
            da = db;
        }

        [Obsolete]
        public string GetValue(string name)
        {
            DbConnection c = da.GetConnection();
            DbCommand cmd = da.GetCommand("SELECT content FROM Settings WHERE name=@name", c);
            AddParameter(cmd, "name", name);
            c.Open();
            object erg = cmd.ExecuteScalar();
            c.Close();
            // A missing row yields an empty string rather than null.
            if (erg == null)
                return "";
            return erg.ToString();
        }

        [Obsolete]
        public void SetValue(string name, string value)
        {

            DbConnection connection = da.GetConnection();
            DbCommand c = da.GetCommand("UPDATE Settings SET content=@value WHERE name=@name", connection);
            AddParameter(c, "value", value);
            AddParameter(c, "name", name);
            connection.Open();


            // The same update-then-insert pattern as SaveToDatabase, against the Settings table
            // and its content column.
            if (c.ExecuteNonQuery() == 0)
            {
                c.CommandText = "INSERT INTO Settings (name, content) VALUES (@name, @value)";
                c.ExecuteNonQuery();
            }

            connection.Close();
        }
	}
}

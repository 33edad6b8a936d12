/*
 * Wraps an ADO.NET DbProviderFactory and a connection string, and hands out connections, commands,
 * data adapters and parameters built from them. The factory comes either from enumDataAccess
 * through GetFactory or is passed in directly; ConnString is either given or built from settings
 * objects. Members that return SQL text switch on dataAccess so callers can compose statements and
 * table definitions for several database engines, and throw NotSupportedException for an engine
 * with no case. SQLGetDatabases and UpdateOrInsert run actual statements through the same factory.
 */
using System;
using System.Data;
using System.Data.Common;

namespace evdaro.Database
{
    public class DataAbstraction
    {
        /// <summary>
        /// Set by every constructor; each Get* method creates its provider objects from it.
        /// </summary>
        private DbProviderFactory factory;
        /// <summary>
        /// A public field; the constructors that take a factory directly leave it at None, so the
        /// SQL dialect members throw until a caller assigns it.
        /// </summary>
        public DataAbstraction.enumDataAccess dataAccess;
        /// <summary>
        /// Used by the GetConnection and GetCommand overloads that take no connection string of
        /// their own.
        /// </summary>
        public string ConnString;

        public DataAbstraction(enumDataAccess da, string connString)
        {
            BuildFactory(da);
            this.ConnString = connString;
        }

        /// <summary>
        /// An empty database name leaves the Database= part out of the built connection string.
        /// </summary>
        public DataAbstraction(enumDataAccess da, DatabaseSettingsBasic settings)
        {
            BuildFactory(da);
            this.BuildConnectionString(settings, "");
        }

        public DataAbstraction(enumDataAccess da, DatabaseSettingsBasic settings, string databaseName)
        {
            BuildFactory(da);
            this.BuildConnectionString(settings, databaseName);
        }

        /// <summary>
        /// No provider choice is made here, so dataAccess stays None and BuildConnectionString
        /// still takes its None branch and builds the Server form.
        /// </summary>
        public DataAbstraction(DbProviderFactory factory, DatabaseSettingsBasic settings, string databaseName)
        {
            this.factory = factory;
            this.BuildConnectionString(settings, databaseName);
        }

        /// <summary>
        /// These settings also supply the database name, compression and command timeout for the
        /// connection string.
        /// </summary>
        public DataAbstraction(enumDataAccess da, DatabaseSettingsAsync settings)
        {
            BuildFactory(da);
            this.BuildConnectionString(settings);
        }

        public DataAbstraction(DbProviderFactory factory, DatabaseSettingsBasic settings)
        {
            this.factory = factory;
            this.BuildConnectionString(settings, "");
        }

        /// <summary>
        /// The connection is returned unopened; opening, closing and disposing it are up to the
        /// caller.
        /// </summary>
        public DbConnection GetConnection()
        {
            DbConnection conn = this.factory.CreateConnection();
            conn.ConnectionString = this.ConnString;
            return conn;
        }

        public DbConnection GetConnection(string connString)
        {
            DbConnection conn = this.factory.CreateConnection();
            conn.ConnectionString = connString;
            return conn;
        }

        public DbCommand GetCommand(string text, DbConnection conn)
        {
            DbCommand cmd = this.factory.CreateCommand();
            cmd.CommandText = text;
            cmd.Connection = conn;
            return cmd;
        }

        /// <summary>
        /// Each call creates a new connection from ConnString, so commands made this way never
        /// share one.
        /// </summary>
        public DbCommand GetCommand(string text)
        {
            DbCommand cmd = this.factory.CreateCommand();
            cmd.CommandText = text;
            cmd.Connection = GetConnection();
            return cmd;
        }

        public DbCommand GetCommand(string text, string connString)
        {
            DbCommand cmd = this.factory.CreateCommand();
            cmd.CommandText = text;
            cmd.Connection = GetConnection(connString);
            return cmd;
        }

        /// <summary>
        /// The adapter's select command is bound to the given connection; Fill opens and closes it
        /// when it is not already open.
        /// </summary>
        public DbDataAdapter GetAdapter(string text, DbConnection conn)
        {
            DbDataAdapter adapter = this.factory.CreateDataAdapter();
            adapter.SelectCommand = GetCommand(text, conn);
            return adapter;
        }

        public DbDataAdapter GetAdapter(string text, string connString)
        {
            DbDataAdapter adapter = this.factory.CreateDataAdapter();
            adapter.SelectCommand = GetCommand(text, connString);
            return adapter;
        }

        public DbDataAdapter GetAdapter(string text)
        {
            DbDataAdapter adapter = this.factory.CreateDataAdapter();
            adapter.SelectCommand = GetCommand(text);
            return adapter;
        }

        /// <summary>
        /// Parameter type is left to the provider to infer from the value.
        /// </summary>
        public DbParameter GetParameter(string parameterName, object value)
        {
            DbParameter param = this.factory.CreateParameter();
            param.ParameterName = parameterName;
            param.Value = value;
            return param;
        }

        /// <summary>
        /// Operator text for remainder in SQL; OleDB gets the keyword form, so "7 " + SQLModulo + "
        /// 3" becomes "7 mod 3" there and "7 % 3" elsewhere. None throws.
        /// </summary>
        public string SQLModulo
        {
            get
            {
                enumDataAccess dataAccess = this.dataAccess;
                switch (dataAccess)
                {
                    case enumDataAccess.OleDB:
                        return "mod";

                    case enumDataAccess.MSSQL:
                    case enumDataAccess.MySQL:
                    case enumDataAccess.SqlCE:
                    case enumDataAccess.VistaDb:
                        return "%";
                }
                throw new NotSupportedException();
            }
        }

        public string SQLParamter(int number)
        {
            enumDataAccess dataAccess = this.dataAccess;
            switch (dataAccess)
            {
                case enumDataAccess.OleDB:
                    return "?";

                // These providers take named parameters, as the "@table" queries below.
                case enumDataAccess.MSSQL:
                case enumDataAccess.MySQL:
                case enumDataAccess.SqlCE:
                case enumDataAccess.VistaDb:
                    return "@p" + number;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only MySQL and SqlCE have a boolean column type here; every other engine, including
        /// MSSQL, reaches the throw.
        /// </summary>
        public string SqlBool
        {
            get
            {
                enumDataAccess dataAccess = this.dataAccess;
                if (dataAccess != enumDataAccess.MySQL)
                {
                    if (dataAccess == enumDataAccess.SqlCE)
                    {
                        return "BIT";
                    }
                }
                else
                {
                    return "TINYINT(1)";
                }
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Long text column type, Unicode NTEXT on SqlCE; only MySQL and SqlCE are handled.
        /// </summary>
        public string SqlText
        {
            get
            {
                enumDataAccess dataAccess = this.dataAccess;
                if (dataAccess != enumDataAccess.MySQL)
                {
                    if (dataAccess == enumDataAccess.SqlCE)
                    {
                        return "NTEXT";
                    }
                }
                else
                {
                    return "TEXT";
                }
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// SqlCE uses its MONEY type; the MySQL type keeps 10 digits with 4 after the point, so
        /// 123456.7891 fits and a fifth decimal is rounded by the server.
        /// </summary>
        public string SqlDecimal
        {
            get
            {
                enumDataAccess dataAccess = this.dataAccess;
                if (dataAccess != enumDataAccess.MySQL)
                {
                    if (dataAccess == enumDataAccess.SqlCE)
                    {
                        return "MONEY";
                    }
                }
                else
                {
                    return "DECIMAL(10,4)";
                }
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// SqlCE's DATETIME keeps the time of day, while MySQL's DATE stores the date alone.
        /// </summary>
        public string SqlDate
        {
            get
            {
                enumDataAccess dataAccess = this.dataAccess;
                if (dataAccess != enumDataAccess.MySQL)
                {
                    if (dataAccess == enumDataAccess.SqlCE)
                    {
                        return "DATETIME";
                    }
                }
                else
                {
                    return "DATE";
                }
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Column suffix for an auto-numbered key; IDENTITY(1,1) starts at 1 and steps by 1.
        /// </summary>
        public string SQLAutoIncrement
        {
            get
            {
                switch (this.dataAccess)
                {
                    case enumDataAccess.MSSQL:
                    case enumDataAccess.SqlCE:
                    case enumDataAccess.VistaDb:
                        return "IDENTITY(1,1)";

                    case enumDataAccess.MySQL:
                        return "AUTO_INCREMENT";

                    case enumDataAccess.OleDB:
                        return "IDENTITY";
                }
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A full definition for a column named Id, ready to paste as the first column of a CREATE
        /// TABLE; Access uses its COUNTER type with seed 1 and step 1.
        /// </summary>
        public string SQLIdentityAutoIncrement
        {
            get
            {
                switch (this.dataAccess)
                {
                    case enumDataAccess.MSSQL:
                    case enumDataAccess.SqlCE:
                    case enumDataAccess.VistaDb:
                        return "Id INTEGER NOT NULL IDENTITY(1,1)";

                    case enumDataAccess.MySQL:
                        return "Id INTEGER NOT NULL AUTO_INCREMENT";

                    case enumDataAccess.OleDB:
                        return "Id COUNTER(1,1)";
                }
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// number is SQL expression text pasted in verbatim, not a value. ROUND(x, 0, 1), MySQL
        /// TRUNCATE(x, 0) and Access FIX(x) drop the fraction toward zero, so 2.7 gives 2 and -2.7
        /// gives -2.
        /// </summary>
        public string SQLFix(string number)
        {
            switch (this.dataAccess)
            {
                case enumDataAccess.MSSQL:
                case enumDataAccess.SqlCE:
                case enumDataAccess.VistaDb:
                    return "ROUND(" + number + ", 0, 1)";

                case enumDataAccess.MySQL:
                    return "TRUNCATE(" + number + ", 0)";

                case enumDataAccess.OleDB:
                    return "FIX(" + number + ")";
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the names of databases that contain a table named containsTable, sorted by name,
        /// for MSSQL and MySQL only; other engines throw after the adapter and command have been
        /// built.
        /// </summary>
        public string[] SQLGetDatabases(string containsTable)
        {
            string[] Databases;
            // The adapter and the command each get their own connection from ConnString; only the
            // command's is opened explicitly.
            DbDataAdapter adapter = this.GetAdapter("");
            DbCommand cmd = this.GetCommand("");
            DataSet ds = new DataSet();
            int n, i;
            switch (this.dataAccess)
            {
                case DataAbstraction.enumDataAccess.MSSQL:
                    adapter.SelectCommand.CommandText = "SELECT name FROM sys.databases ORDER BY name ASC";
                    adapter.Fill(ds);
                    // One connection stays open across all databases so each USE switches the
                    // context for the COUNT that follows it.
                    cmd.Connection.Open();
                    n = 0;
                    foreach (System.Data.DataRow drDatabaseRow in ds.Tables[0].Rows)
                    {
                        try
                        {
                            // The @table parameter from the previous database is still attached,
                            // so it is cleared before the next round adds it again.
                            cmd.Parameters.Clear();
                            // Closing brackets in the name are doubled, so a name such as a]b
                            // becomes [a]]b] and stays one bracketed identifier.
                            cmd.CommandText = "USE [" + ((string)drDatabaseRow[0]).Replace("]", "]]") + "];";
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            // Databases the login cannot enter are marked Deleted rather than
                            // removed, so the foreach over the same rows keeps going; Fill leaves
                            // rows Unchanged, which is why Delete marks them instead of detaching
                            // them.
                            drDatabaseRow.Delete();
                            continue;
                        }
                        cmd.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@table;";
                        cmd.Parameters.Add(GetParameter("@table", containsTable));
                        // COUNT(*) comes back from SQL Server as an int, so the cast unboxes
                        // directly; zero means the table is absent.
                        if ((int)cmd.ExecuteScalar() == 0)
                        {
                            drDatabaseRow.Delete();
                        }
                        else n++;
                    }
                    cmd.Connection.Close();
                    // n counted only the kept rows, so the array is exactly sized for the second
                    // pass.
                    Databases = new string[n];
                    i = 0;
                    foreach (System.Data.DataRow drDatabaseRow in ds.Tables[0].Rows)
                    {
                        // Deleted rows are skipped here because reading their values would throw.
                        if (drDatabaseRow.RowState != DataRowState.Deleted)
                            Databases[i++] = (string)drDatabaseRow[0];
                    }
                    return Databases;

                case DataAbstraction.enumDataAccess.MySQL:
                    adapter.SelectCommand.CommandText = "SELECT TABLE_SCHEMA AS name FROM information_schema.TABLES WHERE TABLE_NAME=@table ORDER BY TABLE_SCHEMA ASC;";
                    // The table name is matched in lower case, and one query answers for all
                    // schemas at once.
                    adapter.SelectCommand.Parameters.Add(GetParameter("@table", containsTable.ToLower()));
                    adapter.Fill(ds);
                    Databases = new string[ds.Tables[0].Rows.Count];
                    for (int count = 0; count < Databases.Length; count++)
                        Databases[count] = (string)ds.Tables[0].Rows[count][0];
                    return Databases;
            }
            throw new NotSupportedException();
        }

            /// <summary>
            /// dataAccess is set together with the factory so the dialect members describe the same
            /// engine the factory creates objects for.
            /// </summary>
            private void BuildFactory(DataAbstraction.enumDataAccess da)
            {
            this.dataAccess = da;
            this.factory = GetFactory(da);
        }


        /// <summary>
        /// Builds and stores a Server/Database/User Id/Password string for None, MSSQL and MySQL;
        /// any other engine gets an empty string. With host "db" and database "race" it gives
        /// "Server=db;Database=race;User Id=" then the user, ";Password=" then the password and a
        /// closing ";".
        /// </summary>
        public string BuildConnectionString(DatabaseSettingsBasic settings, string databaseName)
        {
            string conn = "";
            switch (this.dataAccess)
            {
                case enumDataAccess.None:
                case enumDataAccess.MSSQL:
                case enumDataAccess.MySQL:
                    conn = "Server=" + settings.Host + ";" + ((databaseName!="") ? "Database="+databaseName+";" : "")+ "User Id=" + settings.User + ";Password=" + settings.Password + ";";
                    break;
                default:
                    conn = "";
                    break;
            }
            this.ConnString = conn;
            return conn;
        }

        /// <summary>
        /// Always writes Database=, then appends "Use Compression=true;" when CompressSql is set
        /// and, for a Timeout of 5, "default command timeout=5;"; a Timeout of 0 or less adds
        /// nothing.
        /// </summary>
        private void BuildConnectionString(DatabaseSettingsAsync settings)
        {
            string conn = "";
            switch(this.dataAccess)
            {
                case enumDataAccess.None:
                case enumDataAccess.MSSQL:
                case enumDataAccess.MySQL:
                    conn = "Server=" + settings.Host + ";Database=" + settings.Database + ";User Id=" + settings.User + ";Password=" + settings.Password + ";"
                        + ( (settings.CompressSql) ? "Use Compression=true;" : "")
                        + ( (settings.Timeout>0) ? "default command timeout=" + settings.Timeout.ToString() + ";" : "");
                    break;
                default:
                    conn = "";
                    break;
            }
            this.ConnString = conn;
            return;
        }

        /// <summary>
        /// Looks up a registered provider by its invariant name; VistaDb and None have no case and
        /// throw, as does a provider not registered on the machine.
        /// </summary>
        public static DbProviderFactory GetFactory(enumDataAccess da)
        {
            switch (da)
            {
                case enumDataAccess.MSSQL:
                    return DbProviderFactories.GetFactory("System.Data.SqlClient");
                case enumDataAccess.OleDB:
                    return DbProviderFactories.GetFactory("System.Data.OleDb");
                case enumDataAccess.MySQL:
                    return DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
                case enumDataAccess.SqlCE:
                    return DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0");
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Lists every provider factory registered on the machine as a table.
        /// </summary>
        public static DataTable GetFactories()
        {
            return DbProviderFactories.GetFactoryClasses();
        }

        /// <summary>
        /// Opens a fresh connection for one update-or-insert and closes it afterwards.
        /// </summary>
        public void UpdateOrInsert(string updateCommand, string insertCommand)
        {
            DbCommand cmd = this.GetCommand("");
            cmd.Connection.Open();
            UpdateOrInsert(cmd, updateCommand, insertCommand);
            cmd.Connection.Close();
        }

        /// <summary>
        /// The command's connection must already be open. The insert runs only when the update
        /// reports zero affected rows, so an existing row is changed and a missing one is added.
        /// </summary>
        public void UpdateOrInsert(DbCommand command, string updateCommand, string insertCommand)
        {
            command.CommandText = updateCommand;
            if (command.ExecuteNonQuery() == 0)
            {
                command.CommandText = insertCommand;
                command.ExecuteNonQuery();
            }
        }
     
        /// <summary>
        /// None is 0, so an unassigned dataAccess field reads as None.
        /// </summary>
        public enum enumDataAccess
        {
            None = 0,
            OleDB,
            MSSQL,
            MySQL,
            SqlCE,
            VistaDb
        }

    }
}

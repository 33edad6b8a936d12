/*
 * Sends one SQL text to several databases, each reached through an ADO.NET provider factory with a
 * single connection and command. The settings class holds the connection details and two switches.
 * One decides whether a statement runs on its own background thread. The other decides whether the
 * text is split at semicolons into separate statements or run whole inside one transaction. The
 * communication class loops over the databases and reports each result by invoking its events on a
 * Windows Forms form, and only once that form has a handle.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Windows.Forms;

namespace evdaro.Database
{
    /// <summary>
    /// Database settings
    /// </summary>
    /// Can be serialized to xml
    [Serializable]
    [Obsolete]
    public class AsyncMultipleDatabaseSettings
    {
        /// <summary>
        /// MySQL server host name
        /// </summary>
        public string Host
        {
            get { return host; }
            set { host = value; }
        }
        /// <summary>
        /// MySQL database
        /// </summary>
        public string Database
        {
            get { return database; }
            set { database = value; }
        }
        /// <summary>
        /// Database user
        /// </summary>
        public string User
        {
            get { return user; }
            set { user = value; }
        }
        /// <summary>
        /// Database user password
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        /// <summary>
        /// Ado.net data provider
        /// </summary>
        public string Provider
        {
            get { return provider; }
            set { provider = value; }
        }
        /// <summary>
        /// Ado.net connection string suffix
        /// </summary>
        public string ConnectionStringSuffix
        {
            get { return connectionStringSuffix; }
            set { connectionStringSuffix = value; }
        }
        /// <summary>
        /// Ado.net connection string
        /// </summary>
        /// If set string will be used instead of constructed string
        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>
        /// Execute statements on a background thread
        /// </summary>
        public bool ExecuteAsync
        {
            get { return executeAsync; }
            set { executeAsync = value; }
        }

        /// <summary>
        /// When true, ExecuteSQLAsync runs each semicolon-separated piece on its own and reports
        /// each one. When false, the whole text runs inside one transaction.
        /// </summary>
        public bool SeperateCommands
        {
            get { return seperateCommands; }
            set { seperateCommands = value; }
        }

        /// <summary>
        /// Nicer output for user debugging
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Host + " - " + User;
        }
        private string host = "";
        private string database = "";
        private string user = "";
        private string password = "";
        private string provider = "";
        private string connectionStringSuffix = "";
        private string connectionString = "";
        /// <summary>
        /// Defaults: background execution on, statement splitting off.
        /// </summary>
        private bool executeAsync = true;
        private bool seperateCommands = false;
    }

    /// <summary>
    /// A multiple database 
    /// </summary>
    [Obsolete]
    public class AsyncMultipleDatabase
    {
        public AsyncMultipleDatabaseSettings Settings;
        public DbProviderFactory dbFactory;
        public DbCommand dbCommand;
        public DbConnection dbConnection;
        public AsyncMultipleDatabase(AsyncMultipleDatabaseSettings settings)
        {
            this.Settings = settings;
            // The provider string goes to DbProviderFactories.GetFactory, so it must be a
            // registered provider invariant name, or the constructor throws.
            dbFactory = DbProviderFactories.GetFactory(Settings.Provider);
            dbConnection = GetConnection();
            dbCommand = GetCommand();
        }
        public DbConnection GetConnection()
        {

            DbConnection connection = dbFactory.CreateConnection();
            // A non-empty ConnectionString wins; only an empty one leads to the string built from
            // host, database, user and password.
            if (Settings.ConnectionString == "")
                connection.ConnectionString = "Host="
                + Settings.Host + ";Database='" + Settings.Database + "';User=" + Settings.User + ";Password=" + Settings.Password;
            else
                connection.ConnectionString = Settings.ConnectionString;
            return connection;
        }
        public DbCommand GetCommand()
        {
            // Each call returns a new command bound to the same shared connection.
            return dbConnection.CreateCommand();
        }
    }

    /// <summary>
    /// Provides manual communication with several databases
    /// </summary>
    /// When create only the query is required to send
    [Obsolete]
    public class AsyncMultipleDatabaseCommunication
    {
        public AsyncMultipleDatabase[] databases;
        public event DBCommandExceptionEventHandler DBCommandException;
        public event DBCommandSuccessEventHandler DBCommandSuccess;
        private Form frm;
        /// <summary>
        /// Initializer: sets settings for the databases
        /// </summary>
        /// <param name="frm">Form used to raise the events</param>
        /// <param name="dbSettings">Database settings</param>
        public AsyncMultipleDatabaseCommunication(Form frm, AsyncMultipleDatabaseSettings[] dbSettings)
        {
            this.frm = frm;
            // One AsyncMultipleDatabase per settings entry, in the same order. Construction
            // creates the connection but does not open it.
            databases = new AsyncMultipleDatabase[dbSettings.Length];
            int i = 0;
            foreach (AsyncMultipleDatabaseSettings item in dbSettings)
            {
                databases[i] = new AsyncMultipleDatabase(item);
                i++;
            }
        }

        /// <summary>
        /// Sends query to database
        /// </summary>
        /// <param name="command">Database command</param>

        protected void ExecuteNonQuery(string command)
        {
            // All databases share one start time, so each reported duration counts from the moment
            // this call began.
            DateTime start = DateTime.Now;
            foreach (AsyncMultipleDatabase db in databases)
            {
                ExecuteNonQuery(command, db, start);
            }
        }
        protected void ExecuteNonQuery(string command, AsyncMultipleDatabase db, DateTime now)
        {

            if (db.Settings.ExecuteAsync)
            {
                // A new background thread is started for each statement and database. The object
                // array carries the database, the text and the start time to ExecuteSQLAsync.
                Thread send = new Thread(ExecuteSQLAsync);
                send.Name = "ExecuteSQLAsync " + db.Settings.Host;
                send.IsBackground = true;
                send.Start(new object[] { db, command, now });
            }
            else
            {
                // Synchronous path: it runs on the caller's thread, raises no events, and lets
                // exceptions reach the caller.
                db.dbCommand.CommandText = command;
                if (db.dbConnection.State == System.Data.ConnectionState.Closed)
                    db.dbConnection.Open();
                db.dbCommand.ExecuteNonQuery();
                db.dbConnection.Close();
            }
        }

        private void ExecuteSQLAsync(object dbObject)
        {
            object[] data = (object[])dbObject;
            AsyncMultipleDatabase db = (AsyncMultipleDatabase)data[0];
            string command = (string)data[1];
            DateTime start = (DateTime)data[2];
            // Locking the database object makes threads for the same database run one at a time,
            // though not necessarily in the order they were started.
            lock (db)
            {
                try
                {
                    if (db.dbConnection.State == System.Data.ConnectionState.Closed)
                        db.dbConnection.Open();
                    if (db.Settings.SeperateCommands)
                    {
                        // Example: "INSERT a; INSERT b; " splits into "INSERT a", " INSERT b" and
                        // " ". The blank last piece is skipped, so two statements run and two
                        // success events fire.
                        string[] cmd = command.Split(new string[] { ";" }, StringSplitOptions.None);
                        for (int i = 0; i < cmd.Length; i++)
                        {
                            if (cmd[i].Trim().Length == 0)
                                continue;
                            db.dbCommand.CommandText = cmd[i];
                            db.dbCommand.ExecuteNonQuery();
                            if (frm.IsHandleCreated)
                                frm.Invoke(DBCommandSuccess, db.Settings.Host, cmd[i], DateTime.Now.Subtract(start));
                        }

                        db.dbConnection.Close();
                    }
                    else
                    {
                        // The text is expected to end with a semicolon so that commit starts its
                        // own statement.
                        db.dbCommand.CommandText = "start transaction;" + command + "commit;";
                        db.dbCommand.ExecuteNonQuery();
                        db.dbConnection.Close();
                        if (frm.IsHandleCreated)
                            frm.Invoke(DBCommandSuccess, db.Settings.Host, command, DateTime.Now.Subtract(start));
                    }
                }
                catch (Exception ex)
                {
                    // The failure event carries the whole text, even when only one split piece
                    // failed.
                    if (frm.IsHandleCreated)
                        frm.Invoke(DBCommandException, db.Settings.Host, command, ex);
                }
            }
        }

    }
}

namespace evdaro.Database
{
    /// <summary>
    /// Receives the host, the full command text and the exception raised while sending.
    /// </summary>
    public delegate void DBCommandExceptionEventHandler(string host, string command, Exception ex);
    /// <summary>
    /// Receives the host, the statement or piece that was sent, and the time since the batch
    /// started.
    /// </summary>
    public delegate void DBCommandSuccessEventHandler(string host, string command, TimeSpan duration);
}

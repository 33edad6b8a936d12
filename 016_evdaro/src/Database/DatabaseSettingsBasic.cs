/*
 * Connection settings for a database server: host, user, password, timeout, a free-text
 * description and a schema name, defaulting to a local server. DataAbstraction builds its
 * connection strings from Host, User and Password here; ToString gives a one-line summary that
 * begins with the description when it is not empty.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using evdaro.Settings;


namespace evdaro.Database
{
    /// <summary>
    /// A basic class to store the DB settings.
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<DatabaseSettingsBasic>))]
    [Serializable()]
    public class DatabaseSettingsBasic
    {
        private string host = "localhost";
        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        private string user = "root";
        public string User
        {
            get { return user; }
            set { user = value; }
        }

        private string password = "root";
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// In seconds, as the "s" in ToString shows; only the async connection string uses it, and
        /// only when it is above zero.
        /// </summary>
        private int timeout = 5;
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        private string description = "";
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Set to an empty string in the constructor rather than left null.
        /// </summary>
        public string Schema { get; set; }

        public DatabaseSettingsBasic()
        {
            this.Schema = "";
        }

        public override string ToString()
        {
            return (description!="" ? description+" - " : "") +  host + ", User " + user + ", Pwd " + password + ", Timeout " + timeout.ToString() + "s";
        }
    }
}

/*
 * Connection settings that add a database name, a compression flag and an Active flag to the basic
 * host, user, password and timeout. DataAbstraction's async connection string uses Database,
 * CompressSql and Timeout; ToString puts "DISABLED - " in front when Active is false.
 */
using System;
using System.Xml.Serialization;

using System.ComponentModel;
using evdaro.Settings;

namespace evdaro.Database
{
    [TypeConverter(typeof(ExpandableConverter<DatabaseSettingsBasic>))]
    [Serializable()]
    public class DatabaseSettingsAsync : DatabaseSettingsBasic
    {
        private string database = "";
        public string Database
        {
            get { return database; }
            set { database = value; }
        }

        /// <summary>
        /// Defaults to true, so "Use Compression=true;" is added unless turned off.
        /// </summary>
        private bool compressSql = true;
        public bool CompressSql
        {
            get { return compressSql; }
            set { compressSql = value; }
        }

        private bool active = true;

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        public override string ToString()
        {
            return (Active ? "" : "DISABLED - ") + base.ToString() + " (" + database + ", Compress " + compressSql + ", Active " + active + ")";
        }
    }
}

/*
 * Provides localized strings through an abstract Localization base whose overloads and indexers
 * all lead into two abstract lookups: GetString for the user interface and GetStringPrintOuts for
 * printouts. DBLocalization queries a database table that has one column per language.
 * DataTableLocalization scans an in-memory table, and ResourceLocalization uses a ResourceManager
 * with separate UI and printout cultures. Results have {n} format items and %n placeholders filled
 * from an argument array; the Localize extension does the same but tolerates bad input.
 * SimpleLocalization stands apart and picks an entry from a dictionary of per-language arrays.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace evdaro.Localization
{
    /// <summary>
    /// Reads strings from a Strings table with one column per language; the UI and printout
    /// languages are resolved once, in the constructor.
    /// </summary>
    public class DBLocalization : Localization
    {
        /// <summary>
        /// The command is reused and rewritten for every query, and the connection is opened and
        /// closed around each lookup, so one instance must not look up strings concurrently and
        /// dbConn must be closed whenever a lookup starts.
        /// </summary>
        private DbConnection dbConn;
        private DbCommand dbCommand;
        private enumLanguage languageUI;
        private enumLanguage languagePrint;
        private string languageUIColumn;
        private string languagePrintColumn;

        public DBLocalization(DbConnection dbConn, DbCommand dbCommand, enumLanguage languageUI, enumLanguage languagePrint)
        {
            this.dbConn = dbConn;
            this.dbCommand = dbCommand;
            // A command without a connection is bound to dbConn; a command that already has one
            // keeps it, while Open and Close still act on dbConn.
            if (dbCommand.Connection == null) dbCommand.Connection = dbConn;
            this.languageUI = languageUI;
            this.languagePrint = languagePrint;

            // Each call resolves its language in place and sets the matching column name; only the
            // UI call may change the thread's UI culture.
            SetLanguage(ref this.languageUI, ref this.languageUIColumn, true);
            SetLanguage(ref this.languagePrint, ref this.languagePrintColumn, false);
        }

        #region Private Methods

        private void SetLanguage(ref enumLanguage language, ref string languageColumn, bool isUI)
        {
            switch (language)
            {
                // DefaultWindows leaves the thread culture untouched and only maps a two-letter
                // code of de to German; every other culture becomes English.
                case enumLanguage.DefaultWindows:
                    if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de")
                    {
                        language = enumLanguage.German;
                        languageColumn = "deutsch";
                    }
                    else
                    {
                        language = enumLanguage.English;
                        languageColumn = "englisch";
                    }
                    break;

                case enumLanguage.German:
                    if (isUI) Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
                    languageColumn = "deutsch";
                    break;

                case enumLanguage.English:
                // Every other value, for example French, is stored as English and reads the
                // englisch column.
                default:
                    if (isUI) Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                    language = enumLanguage.English;
                    languageColumn = "englisch";
                    break;
            }
        }

        #endregion Private Methods

        #region Overrides

        /// <summary>
        /// arr must not be null; the base overloads pass an empty array. Example: the text "Page
        /// {0} of %2" with arr {"5","x"} becomes "Page 5 of %2" after Format and "Page 5 of x"
        /// after the %n pass.
        /// </summary>
        public override string GetString(string name, object[] arr)
        {
            string result = GetStringColumn(name, languageUIColumn);
            if (arr.Length > 0) result = string.Format(result, arr);
            for (int i = 0; i < arr.Length; i++)
            {
                result = result.Replace("%" + (i + 1).ToString(), arr[i].ToString());
            }

            return result;
        }

        public override string GetStringPrintOuts(string name, object[] arr)
        {
            string result = GetStringColumn(name, languagePrintColumn);
            if (arr.Length > 0) result = string.Format(result, arr);
            for (int i = 0; i < arr.Length; i++)
            {
                result = result.Replace("%" + (i + 1).ToString(), arr[i].ToString());
            }

            return result;
        }

        private string GetStringColumn(string name, string column)
        {
            #region Get

            // The column is one of the two names SetLanguage assigns; the key travels as the @name
            // parameter, and a null key is sent as DBNull.
            dbCommand.CommandText = "SELECT " + column + " FROM Strings WHERE name=@name";
            dbCommand.Parameters.Clear();
            DbParameter nameParameter = dbCommand.CreateParameter();
            nameParameter.ParameterName = "@name";
            nameParameter.Value = (object)name ?? DBNull.Value;
            dbCommand.Parameters.Add(nameParameter);
            dbConn.Open();
            try
            {
            // ExecuteScalar returns null when no row matches and DBNull when the first matching
            // row holds NULL in the selected column.
            object obj = dbCommand.ExecuteScalar();

            // no row with this name exists
            if (obj == null)
            {
                dbConn.Close();
                return name + " --- NOT FOUND ---";
            }

            // row exists but value is empty or null
            if ((obj is System.DBNull) || ((string)obj == ""))
            {
                // Reuses the @name parameter still on the command to read the English column, so a
                // blank German entry shows English text; a NULL English value gives an empty
                // string.
                dbCommand.CommandText = "SELECT englisch FROM Strings WHERE name=@name";
                obj = dbCommand.ExecuteScalar();
                dbConn.Close();

                if (obj is System.DBNull) return "";
                return (string)obj;
            }

            dbConn.Close();
            return (string)obj;
            }
            finally
            {
                // Runs even when a query throws, so the connection is not left open for the next
                // lookup.
                dbConn.Close();
            }

            #endregion Get
        }

        #endregion Overrides
    }

    public abstract class Localization
    {
        #region Enums

        /// <summary>
        /// DBLocalization distinguishes only German and English; ResourceLocalization maps every
        /// member to a culture.
        /// </summary>
        public enum enumLanguage { DefaultWindows, English, German, Russian, Norwegian, Italian, French, Spanish, Hungarian, Swedish, Czech, }

        #endregion Enums

        #region Public Methods

        /// <summary>
        /// Implementations return the display string for name with placeholders filled from arr;
        /// GetStringPrintOuts targets the printout language where the implementation keeps a
        /// separate one.
        /// </summary>
        public abstract string GetString(string name, object[] arr);

        public abstract string GetStringPrintOuts(string name, object[] param);

        public string GetString(string name)
        {
            return GetString(name, new object[] { });
        }

        public string GetString(string name, string param)
        {
            return GetString(name, new object[] { param });
        }

        public string GetStringPrintOuts(string name)
        {
            return GetStringPrintOuts(name, new object[] { });
        }

        public string GetStringPrintOuts(string name, string param)
        {
            return GetStringPrintOuts(name, new object[] { param });
        }

        #endregion Public Methods

        #region Indexer

        public string this[string name]
        {
            get
            {
                return GetString(name, new object[] { });
            }
        }

        public string this[string name, object param]
        {
            get
            {
                return GetString(name, new object[] { param });
            }
        }

        /// <summary>
        /// With a single argument, loc["Key", x] binds to the single-object indexer above; two or
        /// more arguments arrive here as an array.
        /// </summary>
        public string this[string name, params object[] arr]
        {
            get
            {
                return GetString(name, arr);
            }
        }

        #endregion Indexer

        #region Static Methods

        /// <summary>
        /// Delegates to Localize, so a null text yields an empty string and format errors are
        /// swallowed.
        /// </summary>
        public static string ParseString(string str, params object[] arr)
        {
            return str.Localize(arr);
        }

        #endregion Static Methods
    }

    public static class LocalizationExtensions
    {
        /// <summary>
        /// Example: the text "Total\\n{0} (%1)" with arr {7} becomes "Total", a line break, then "7
        /// (7)". Here \\n is the two characters backslash and n stored in the text.
        /// </summary>
        public static string Localize(this string localizedString, params object[] arr)
        {
            localizedString = localizedString?.Replace("\\n", "\n") ?? "";
            if (arr != null)
            {
                // A malformed format string, or one that refers to more arguments than were given,
                // is left unformatted instead of throwing, and the %n pass still runs.
                try
                {
                    if (arr.Length > 0) localizedString = string.Format(localizedString, arr);
                }
                catch (Exception)
                {
                }
                for (int i = 0; i < arr.Length; i++)
                {
                    try
                    {
                        // ToString on a null element throws; the exception is swallowed, so that
                        // %n placeholder stays in the text.
                        localizedString = localizedString.Replace("%" + (i + 1).ToString(), arr[i].ToString());
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return localizedString;
        }
    }

    /// <summary>
    /// Uses an in-memory table whose first column is the key and third column the text; the
    /// Language column is not consulted, so the first row with a matching key wins whatever its
    /// language.
    /// </summary>
    public class DataTableLocalization : Localization
    {
        public DataTable DataTable;

        public DataTableLocalization(DataTable dt)
        {
            // For null, an empty three-column table is created, so lookups return the not-found
            // text until rows are added to the public DataTable field.
            if (dt == null)
            {
                dt = new DataTable("Localization");
                dt.Columns.Add("Key", typeof(string));
                dt.Columns.Add("Language", typeof(string));
                dt.Columns.Add("Value", typeof(string));
            }

            DataTable = dt;
        }

        #region Overrides

        public override string GetString(string name, object[] arr)
        {
            try
            {
                DataRow row = null;
                foreach (DataRow r in DataTable.Rows)
                    if (r[0].ToString() == name)
                    {
                        row = r;
                        break;
                    }

                // If no row matched, row is null and this line throws; the catch turns that, and
                // any format error, into the not-found text.
                string result = row[2].ToString();
                result = result.Replace("\\n", "\n");
                if (arr != null)
                {
                    if (arr.Length > 0) result = string.Format(result, arr);
                    for (int i = 0; i < arr.Length; i++)
                    {
                        result = result.Replace("%" + (i + 1).ToString(), arr[i].ToString());
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                return "-" + name + "- not found";
            }
        }

        /// <summary>
        /// There is no separate printout language here: printouts use the same lookup.
        /// </summary>
        public override string GetStringPrintOuts(string name, object[] param)
        {
            return GetString(name, param);
        }

        #endregion Overrides
    }

    /// <summary>
    /// Reads strings through a ResourceManager and keeps one culture for the UI and another for
    /// printouts; both are fixed at construction, so later changes to the thread culture do not
    /// affect lookups.
    /// </summary>
    public class ResourceLocalization : Localization
    {
        #region Private Fields

        private System.Resources.ResourceManager LocRM;
        private CultureInfo cultureGUI;
        private CultureInfo cultureLists;

        #endregion Private Fields

        #region Public Constructors

        public ResourceLocalization(string fullyQualifiedName)
        {
            // GetCallingAssembly is the assembly whose code invoked this constructor, so resources
            // are searched there rather than in this library.
            LocRM = new System.Resources.ResourceManager(fullyQualifiedName, Assembly.GetCallingAssembly());
            cultureGUI = Thread.CurrentThread.CurrentUICulture;
            cultureLists = Thread.CurrentThread.CurrentUICulture;
        }

        public ResourceLocalization(string fullyQualifiedName, enumLanguage gui, enumLanguage list)
        {
            LocRM = new System.Resources.ResourceManager(fullyQualifiedName, Assembly.GetCallingAssembly());

            // Every named language, unlike DefaultWindows, also becomes the thread's UI culture,
            // which affects other culture-dependent code on this thread.
            switch (gui)
            {
                case enumLanguage.DefaultWindows:
                    cultureGUI = Thread.CurrentThread.CurrentUICulture;
                    break;

                case enumLanguage.English:
                    cultureGUI = CultureInfo.GetCultureInfo("en-US");
                    Thread.CurrentThread.CurrentUICulture = cultureGUI;
                    break;

                case enumLanguage.German:
                    cultureGUI = CultureInfo.GetCultureInfo("de-DE");
                    Thread.CurrentThread.CurrentUICulture = cultureGUI;
                    break;

                case enumLanguage.Russian:
                    cultureGUI = CultureInfo.GetCultureInfo("ru-RU");
                    Thread.CurrentThread.CurrentUICulture = cultureGUI;
                    break;

                case enumLanguage.Norwegian:
                    cultureGUI = CultureInfo.GetCultureInfo("nb-NO");
                    Thread.CurrentThread.CurrentUICulture = cultureGUI;
                    break;

                case enumLanguage.Italian:
                    cultureGUI = CultureInfo.GetCultureInfo("it-IT");
                    Thread.CurrentThread.CurrentUICulture = cultureGUI;
                    break;

                case enumLanguage.Spanish:
                    cultureGUI = CultureInfo.GetCultureInfo("es-ES");
                    Thread.CurrentThread.CurrentUICulture = cultureGUI;
                    break;

                case enumLanguage.French:
                    cultureGUI = CultureInfo.GetCultureInfo("fr-FR");
                    Thread.CurrentThread.CurrentUICulture = cultureGUI;
                    break;

                case enumLanguage.Hungarian:
                    cultureGUI = CultureInfo.GetCultureInfo("hu");
                    Thread.CurrentThread.CurrentUICulture = cultureGUI;
                    break;

                case enumLanguage.Swedish:
                    cultureGUI = CultureInfo.GetCultureInfo("sv");
                    Thread.CurrentThread.CurrentUICulture = cultureGUI;
                    break;

                case enumLanguage.Czech:
                    cultureGUI = CultureInfo.GetCultureInfo("cs");
                    Thread.CurrentThread.CurrentUICulture = cultureGUI;
                    break;

                // Every enumLanguage member has a case, so only a value cast from an integer
                // outside the enum reaches this throw.
                default:
                    throw new NotSupportedException();
            }

            // This switch has no default, so an out-of-range value leaves cultureLists null, and
            // ResourceManager.GetString then uses the current UI culture. DefaultWindows reads the
            // thread culture after the first switch may have set it, so with gui German and list
            // DefaultWindows, printouts use de-DE.
            switch (list)
            {
                case enumLanguage.DefaultWindows:
                    cultureLists = Thread.CurrentThread.CurrentUICulture;
                    break;

                case enumLanguage.English:
                    cultureLists = CultureInfo.GetCultureInfo("en-US");
                    break;

                case enumLanguage.German:
                    cultureLists = CultureInfo.GetCultureInfo("de-DE");
                    break;

                case enumLanguage.Russian:
                    cultureLists = CultureInfo.GetCultureInfo("ru-RU");
                    break;

                case enumLanguage.Norwegian:
                    cultureLists = CultureInfo.GetCultureInfo("nb-NO");
                    break;

                case enumLanguage.Italian:
                    cultureLists = CultureInfo.GetCultureInfo("it-IT");
                    break;

                case enumLanguage.French:
                    cultureLists = CultureInfo.GetCultureInfo("fr");
                    break;

                case enumLanguage.Spanish:
                    cultureLists = CultureInfo.GetCultureInfo("es");
                    break;

                case enumLanguage.Hungarian:
                    cultureLists = CultureInfo.GetCultureInfo("hu");
                    break;

                case enumLanguage.Swedish:
                    cultureLists = CultureInfo.GetCultureInfo("sv");
                    break;

                case enumLanguage.Czech:
                    cultureLists = CultureInfo.GetCultureInfo("cs");
                    break;
            }
        }

        #endregion Public Constructors

        #region Overrides

        public override string GetString(string name, object[] arr)
        {
            try
            {
                // A missing key makes GetString return null, which ParseString turns into an empty
                // string; the not-found text appears only when the lookup throws, for example when
                // no resource set exists for the base name.
                return ParseString(LocRM.GetString(name, cultureGUI), arr);
            }
            catch (Exception ex)
            {
                return "-" + name + "- not found";
            }
        }

        public override string GetStringPrintOuts(string name, object[] arr)
        {
            try
            {
                return ParseString(LocRM.GetString(name, cultureLists), arr);
            }
            catch (Exception)
            {
                return "-" + name + "- not found";
            }
        }

        #endregion Overrides
    }

    /// <summary>
    /// Picks translations from a caller-supplied dictionary of per-key arrays: index 1 for a German
    /// UI culture and index 0 for any other, chosen once at construction.
    /// </summary>
    public class SimpleLocalization
    {
        private int row;
        private Dictionary<string, string[]> map;

        public SimpleLocalization(Dictionary<string, string[]> map)
        {
            this.map = map;

            if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de")
                row = 1;
            else
                row = 0;
        }

        public string Read(string name)
        {
            return GetString(name);
        }

        /// <summary>
        /// Only %1, %2 and so on are filled here, and braces are left alone; a null element passed
        /// to Replace removes its placeholder.
        /// </summary>
        public string Read(string name, params string[] arr)
        {
            string result = GetString(name);
            for (int i = 0; i < arr.Length; i++)
            {
                result = result.Replace("%" + (i + 1).ToString(), arr[i]);
            }
            return result;
        }

        #region Private Methods

        private string GetString(string name)
        {
            string[] arr;
            // A missing key yields a marker string rather than an exception; a null name makes
            // TryGetValue throw.
            if (!map.TryGetValue(name, out arr))
                return name + "--- Key does not exist";

            if (arr.Length == 0) return "";

            // An array shorter than the chosen index falls back to its first entry; for example,
            // {"Save"} under German returns "Save".
            if (row > arr.Length - 1) return arr[0];

            return arr[row];
        }

        #endregion Private Methods
    }
}

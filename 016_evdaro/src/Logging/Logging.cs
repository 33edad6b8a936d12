/*
 * Writes tab-separated log lines to a file and raises LogOccured so windows can show the same
 * entries. Start builds the file name, opens the file for appending with AutoFlush and writes a
 * header. All Log overloads go to OnLogOccured, which writes to the file under a lock and then
 * raises the event, marshalled through the synchronization object when one is set. The first
 * instance that gets past Start's empty-name check becomes DefaultLogging if none exists yet.
 * Close writes a shutdown line and drops the writer, and Restart reopens the same file.
 */
using System;
using System.IO;
using System.ComponentModel;
using evdaro.Competition;
using evdaro.Assorted;
using System.Reflection;
using System.Threading;

namespace evdaro.Logging
{
    /// <summary>
    /// This class provides a simple logging file mechanism
    /// </summary>

    public class Logging
    {
        #region Static

        /// <summary>
        /// Shared instance. It is set by the first instance that gets past Start's empty-name
        /// check, or by the setter.
        /// </summary>
        private static Logging _defaultLogging;
        public static bool HasDefaultLogging
        {
            get { return _defaultLogging != null; }
        }

        public static Logging DefaultLogging
        {
            get
            {
                // Created lazily without a file, so this fallback instance only raises events and
                // writes nothing to disk.
                if (_defaultLogging == null)
                {
                    _defaultLogging = new Logging();
                }
                return _defaultLogging;
            }
            set
            {
                _defaultLogging = value;
            }
        }
        #endregion

        private StreamWriter writer;
        /// <summary>
        /// When set and InvokeRequired is true, OnLogOccured raises LogOccured through Invoke.
        /// Invoke blocks the logging thread until the handlers finish on the owner's thread.
        /// </summary>
        private ISynchronizeInvoke synchronizationObject = null;
        /// <summary>
        /// The program whose name the log's header shows; the entry assembly when not given.
        /// </summary>
        private Assembly assembly = null;

        private string filename = "";
        public string Filename
        {
            get { return filename; }
            private set { filename = value; }
        }
        /// <summary>
        /// Taken only by OnLogOccured around its file write, so entries from several threads do not
        /// interleave within a line.
        /// </summary>
        private object lockObject = new object();

        #region Public methods
        public Logging() { }

        public Logging(string path, string logFilename, bool addCurrentDate = true)
        {
            Start(path, logFilename, addCurrentDate);
        }

        public Logging(Assembly assembly, string path, string logFilename, bool addCurrentDate = true)
        {
            this.assembly = assembly;

            Start(path, logFilename, addCurrentDate);
        }

        public Logging(ISynchronizeInvoke synchronizationObject, string path, string logFilename, bool addCurrentDate = true)
        {
            this.synchronizationObject = synchronizationObject;

            Start(path, logFilename, addCurrentDate);
        }

        public void Start(string path, string logFilename, bool addCurrentDate = false)
        {
            // A null or empty name returns before anything is set. There is then no writer, and
            // this instance does not become the default.
            if (string.IsNullOrEmpty(logFilename))
            {
                return;
            }
            if (_defaultLogging == null)
            {
                DefaultLogging = this;
            }

            try
            {
                DateTime stampPC = System.DateTime.Now;
                DateTime stampCC = Clock.CurrentDateTime;

                string constructedFilename = logFilename;

                if (addCurrentDate)
                {
                    // Example: path C:\logs, name "Race", addCurrentDate true gives
                    // C:\logs\yyyy-MM-dd - Race.log, with today's local date in place of the
                    // pattern.
                    constructedFilename = CurrentDateTimeAsFilenameStyle + " - " + constructedFilename;
                }

                // The check uses the name as given, so "Race.txt" or "v1.2 Race" get no .log
                // suffix. The date prefix adds no dot.
                if (!logFilename.Contains("."))
                {
                    constructedFilename += ".log";
                }
                Filename = System.IO.Path.Combine(path, constructedFilename);

                // Appending means starting again on the same day writes into the same file. The
                // blank line written below separates the sessions.
                writer = new StreamWriter(Filename, true);
                writer.AutoFlush = true;

                writer.WriteLine();
                // stampPC is passed twice, once for the date and once for the PC time. Clock's
                // time follows after a slash.
                LogLine(string.Format("Started @ {0:yyyy-MM-dd} {1:HH:mm:ss.ff}/{2:HH:mm:ss.ff}", stampPC, stampPC, stampCC));
                // The given assembly is used first, then the entry assembly. If both are null, the
                // ?. operators leave the two lines with an empty value.
                Assembly logged = assembly ?? Assembly.GetEntryAssembly();
                LogLine("Assembly: " + logged?.FullName);
                LogLine(".NET Runtime: " + logged?.ImageRuntimeVersion);
                LogLine("X64: " + Assorted.Environment.IsX64.ToString());
                LogLine("Culture: " + Thread.CurrentThread.CurrentCulture.Name);
                LogLine("UI Culture: " + Thread.CurrentThread.CurrentUICulture.Name);
                writer.WriteLine();
            }
            catch (Exception ex)
            {
                // Any failure here leaves writer null, so later entries only raise events.
                // Filename may already hold the name that failed.
                writer = null;
            }
        }

        public void Close()
        {
            if (writer == null)
            {
                return;
            }

            DateTime stampPC = System.DateTime.Now;
            DateTime stampCC = Clock.CurrentDateTime;


            writer.WriteLine();
            writer.WriteLine(string.Format("{0:yyyy-MM-dd}\t{1:HH:mm:ss.ff}\t{2:HH:mm:ss.ff}\tShutdown", stampPC, stampPC, stampCC));
            writer.WriteLine();
            writer.Flush();
            writer.Close();
            writer = null;
        }

        public void Restart()
        {
            if (writer != null)
            {
                Close();
            }

            // filename already holds the date and the extension, so addCurrentDate is false here.
            // Start adds neither a second date nor a .log suffix.
            Start(System.IO.Path.GetDirectoryName(filename), System.IO.Path.GetFileName(filename), false);
        }

        public static string CurrentDateTimeAsFilenameStyle
        {
            get
            {
                // Local date in yyyy-MM-dd form. It sorts by date and has no characters that are
                // invalid in a file name.
                return DateTime.Now.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// Log an event
        /// </summary>
        public void Log(LogTypes type, string text, object tag = null, bool showOnUi = true)
        {
            OnLogOccured(type, "", text, null, tag, showOnUi);
        }

        /// <summary>
        /// Log an exception
        /// </summary>
        public void Log(string text, Exception ex, object tag = null, bool showOnUi = true)
        {
            OnLogOccured(LogTypes.Exception, "", text, ex, tag, showOnUi);
        }

        /// <summary>
        /// Log an event
        /// </summary>
        public void Log(LogTypes type, string category, string text, bool showOnUi = true)
        {
            OnLogOccured(type, category, text, null, null, showOnUi);
        }

        /// <summary>
        /// Log an exception
        /// </summary>
        public void Log(string text, string category, Exception ex, bool showOnUi = true)
        {
            OnLogOccured(LogTypes.Exception, category, text, ex, null, showOnUi);
        }

        public event EventHandler<LogEventArgs> LogOccured;
        public void OnLogOccured(LogTypes type, string category, string text, Exception ex, object tag = null, bool showOnUi = true)
        {
            DateTime stampPC = System.DateTime.Now;
            DateTime stampCC = Clock.CurrentDateTime;

            lock (lockObject)
            {
                if (writer != null)
                {

                    // The columns are date, PC time, Clock time, type, category and text, e.g.
                    // "<date>\t14:03:07.25\t14:03:07.20\tWarning\tNet\tTimeout".
                    writer.WriteLine(string.Format("{0:yyyy-MM-dd}\t{1:HH:mm:ss.ff}\t{2:HH:mm:ss.ff}\t{3}\t{4}\t{5}", stampPC, stampPC, stampCC, type, category, text));
                    if (ex != null)
                    {
                        WriteException(writer, ex);
                    }
                }
            }
            // With showOnUi false, the entry only goes to the file and no listener hears of it.
            if (showOnUi)
            {
                try
                {
                    if (LogOccured != null)
                    {
                        // The event carries the Clock time, not the PC time, as its Timestamp.
                        LogEventArgs args = new LogEventArgs() { Timestamp = stampCC, Type = type, Category = category, Text = text, Exception = ex, Tag = tag };
                        if (synchronizationObject != null && synchronizationObject.InvokeRequired)
                        {
                            // A failure inside any handler is caught below and discarded. A broken
                            // listener cannot make logging throw from this block.
                            synchronizationObject.Invoke(LogOccured, new object[] { this, args });
                        }
                        else
                        {
                            LogOccured(this, args);
                        }
                    }
                }
                catch (System.Exception e)
                {
                }
            }
        }

        private void WriteException(StreamWriter writer, Exception ex, int level = 0)
        {
            writer.WriteLine("Level " + level.ToString() + ": " + ex.Message);
            writer.WriteLine("Level " + level.ToString() + ": " + ex.StackTrace);
            if (ex.InnerException != null)
            {
                // The level is raised by one for each inner exception. An outer exception is
                // written as Level 0, its inner as Level 1, and so on down the chain.
                WriteException(writer, ex.InnerException, level += 1);
            }

        }

        public void LogLine(string line)
        {
            DateTime stampPC = System.DateTime.Now;
            DateTime stampCC = Clock.CurrentDateTime;
            if (writer != null)
            {
                // Uses tenths of a second, and two empty columns where type and category go, so
                // the text stays in the same column as in OnLogOccured lines.
                writer.WriteLine(string.Format("{0:yyyy-MM-dd}\t{1:HH:mm:ss.f}\t{2:HH:mm:ss.f}\t\t\t{3}", stampPC, stampPC, stampCC, line));
            }
        }

        #endregion

        public void Log(string txt, bool showOnUi = false)
        {
            // Unlike the other overloads, this one defaults showOnUi to false, so plain text goes
            // only to the file unless the caller asks otherwise.
            Log(LogTypes.Information, "", txt, showOnUi);
        }
    }
}

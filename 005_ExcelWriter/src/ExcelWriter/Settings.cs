using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Usb;
using evdaro.Settings;
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ExcelWriter
{
    /// <summary>
    /// Settings class that is serializable with the xml serializer.
    /// </summary>
    public class Settings
    {
        #region Properties
        /// <summary>
        /// Public fields are serialized the same as properties, so they survive a save and load.
        /// </summary>
        public string ExcelWorkbook;

        public string ExcelWorksheet;
        /// <summary>
        /// Timing settings
        /// </summary>
        public TimingSettings TimingSettings { get; set; }

        /// <summary>
        /// Timing2 settings
        /// </summary>
        public TimingSettings Timing2Settings { get; set; }

        /// <summary>
        /// AlgeTimy USB settings
        /// </summary>
        public AlgeTimyUsbSettings TimyUsbSettings { get; set; }

        /// <summary>
        /// IDCam settings.
        /// </summary>
        public TimingSettings IDCamSettings { get; set; }

        /// <summary>
        /// Bool indicating whether to use the system tray.
        /// </summary>
        public bool UseSystemTray { get; set; }

        /// <summary>
        /// Number of rows to be passed during bib search (when moving through the selected column)
        /// without encountering text or numbers before aborting search.
        /// </summary>
        public int NumberRowsPassedEmptyBeforeAbortBibSearch { get; set; }

        /// <summary>
        /// Datatable containing the mappings.
        /// </summary>
        public DataTable Mappings;

        /// <summary>
        /// Enum to store the interaction mode.
        /// </summary>
		public enum enumInteraction { AdvanceRows, FindRowByBib, ChannelToCurrentSelection, RuntimeToCurrentSelection, SpeedToCurrentSelection };

        /// <summary>
        /// The currently used interaction mode.
        /// </summary>
        public enumInteraction Interaction;

        /// <summary>
        /// Bool indicating whether all rows should be incremented when pushing
        /// changes further up instead of just the current column, which is the
        /// Excel behavior.
        /// </summary>
        public bool IncrementAllRows { get; set; }
        
        /// <summary>
        /// Column count difference when incrementing rows, e.g. 1 if increment should move down 
        /// to cell next row in same column, or 2 if next original row should be found.
        /// Ignored when IncrementAllRows is set to true.
        /// </summary>
        public int IncrementColumnCount { get; set; }
        
        /// <summary>
        /// Row count difference when incrementing rows, e.g. 1 if increment should move down 
        /// to cell next row in same column, or 2 if next original row should be found.
        /// Ignored when IncrementAllRows is set to true.
        /// </summary>
        public int IncrementRowCount { get; set; }

        /// <summary>
        /// Whether system should be prevented from going to sleep during program lifetime.
        /// </summary>
        public bool PreventSystemToSleep { get; set; }
    
        /// <summary>
        /// Culture info used for printing text.
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// Location and size of forms, dialogs, ...
        /// </summary>
		public FormPositionSettings FormsPosition { get; set; } = new FormPositionSettings();

        /// <summary>
        /// Whether a notification should be showed after every received impulse.
        /// </summary>
        public bool ShowNotificationOnEveryImpulse { get; set; }

        /// <summary>
        /// Whether time cells should be overwritten if a runtime is received on a row
        /// containing a bib which already has a time written.
        /// </summary>
        /// <remarks>
        /// E.g., when accidentally triggering someone twice.
        /// </remarks>
        public bool OverwriteExistingTimesInFindCellByBibMode { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Settings()
        {
            // An empty locale leaves the thread culture as the system gives it; Main only applies
            // a culture when this is non-empty.
            this.Locale = "";
            TimingSettings = new TimingSettings();
            TimingSettings.Device = Devices.Alge_Timy_PCTimer;
            Timing2Settings = new TimingSettings();
            // The second timing connection starts disabled, so a fresh settings file opens only
            // the first one.
            Timing2Settings.Enabled = false;
            Timing2Settings.Device = Devices.Alge_Timy_PCTimer;
            TimyUsbSettings = new AlgeTimyUsbSettings();
            IDCamSettings = new TimingSettings();
            // The ID camera is reached over TCP on the local machine by default; the port is only
            // a default and is replaced by whatever the settings file holds.
            IDCamSettings.Layer = evdaro.Communication.CommunicationSettings.enumLayer.TcpClient;
            IDCamSettings.TcpClientSettings = new evdaro.Communication.Tcp.TcpClientSettings();
            IDCamSettings.TcpClientSettings.RemoteHost = "127.0.0.1";
            IDCamSettings.TcpClientSettings.RemotePort = 4448;
            // Six empty rows in a row end the bib search; a value of zero or less would, going by
            // the name, end it before any row is read.
            NumberRowsPassedEmptyBeforeAbortBibSearch = 6;
        }
        #endregion

        #region public static Settings LoadSettings(string filename)
        /// <summary>
        /// Loads a settings file.
        /// </summary>
        /// <param name="filename">Path to the settings file.</param>
        /// <returns>The loaded instance of Settings.</returns>
        public static Settings LoadSettings(string filename)
        {
            // A missing file is not an error: defaults are returned without a message, and the
            // file is created on the first save.
            if (!File.Exists(filename))
                return new Settings();

            Settings settings;

            try
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    // XmlSerializer writes only public fields and read/write properties, so
                    // Mappings, Interaction and the workbook names are kept while anything private
                    // is lost.
                    XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                    settings = (Settings)serializer.Deserialize(reader);
                    reader.Close();
                }
            }
            catch (Exception)
            {
                // Any read or parse failure falls back to defaults, and closing the program then
                // overwrites the unreadable file with those defaults.
                settings = new Settings();
                MessageBox.Show("Settings.xml could not be read. Default values will be used.");
            }

            return settings;
        }
        #endregion

        #region public static void SaveSettings(string filename, Settings settings)
        /// <summary>
        /// Saves a settings file.
        /// </summary>
        /// <param name="filename">Path to the settings file.</param>
        /// <param name="settings">Instance of the Settings class to save.</param>
        public static void SaveSettings(string filename, Settings settings)
        {
            // The writer truncates the file before serializing, so an exception during Serialize
            // leaves a partial file that the next load rejects, falling back to defaults.
            XmlSerializer serializer = new XmlSerializer(typeof(Settings));
            StreamWriter writer = new StreamWriter(filename);
            serializer.Serialize(writer, settings);
            writer.Close();
        }
        #endregion
    }
}

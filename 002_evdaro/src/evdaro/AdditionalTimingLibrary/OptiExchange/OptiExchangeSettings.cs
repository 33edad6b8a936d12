/*
 * Collects the settings of the OptiExchange import, export and output channels in one serializable
 * object, each channel as its own sub-settings object expanded through ExpandableConverter.
 * Construction fills every sub-settings property, some through property initializers and the rest
 * in the constructor, so none of them starts null. Only ImportMostRecentDirectory is left null.
 */
using evdaro.Settings;
using System.ComponentModel;
using System.Windows;


namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    [System.Serializable]
    [TypeConverter(typeof(ExpandableConverter<OptiExchangeSettings>))]
    public class OptiExchangeSettings
    {
        public const string catEnhanced = "EnhancedSettings";

        public System.String ImportMostRecentDirectory { get; set; }

        public bool EnableLogging { get; set; }

        public LegacyColumnsOutputSettings LegacyColumnsOutput { get; set; }

        public AlgeOutputSettings AlgeOutputPort { get; set; }

        public OptiScreensClientSettings ScreensClient { get; set; } = new OptiScreensClientSettings();
        public AlgeDisplayOutputSettings AlgeDisplayOutput { get; set; }

        /// <summary>
        /// Hidden from property browsers. The heat-selection window passes it to WindowPosition
        /// when it loads.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public WindowPositionSettings SelectHeatFromMeetWindowSettings { get; set; } = new WindowPositionSettings();

        public AthleticaFileExportSettings AthleticaFileExport { get; set; }

        public LegacyExcelTextFileExportSettings LegacyExcelTextFileExport { get; set; }

        public FinishLynxExportExportSettings FinishLynxExport { get; set; }
        public OptiXmlExportSettings OptiXmlExport { get; set; }
        public OptiXmlImportSettings OptiXmlImport { get; set; }
        public LegacyRaceFilesImportSettings LegacyRaceFilesImport { get; set; }
        public FinishLynxImportSettings FinishLynxImport { get; set; }
        public AlgeVersatileExchangeOutputSettings AlgeVersatileExchangeProtocolOutput { get; set; } = new AlgeVersatileExchangeOutputSettings();
        public OptiXmlSocketSettings OptiXmlSocket { get; set; } = new OptiXmlSocketSettings();
        public NSWHarnessScoreboardOutputSettings NSWHarnessScoreboardOutput { get; set; }
        public NSWHarnessStartlistScoreboardOutputSettings NSWHarnessStartlistScoreboardOutput { get; set; } 
        public HttpExchangeSettings HttpExchange { get; set; } = new HttpExchangeSettings();

        public InfosystemSettings Infosystem { get; set; }
        /// <summary>
        /// Property initializers run before this body, so ScreensClient,
        /// SelectHeatFromMeetWindowSettings, AlgeVersatileExchangeProtocolOutput, OptiXmlSocket and
        /// HttpExchange already exist here. The body creates the remaining sub-settings and turns
        /// logging on by default.
        /// </summary>
        public OptiExchangeSettings()
        {
            LegacyColumnsOutput = new LegacyColumnsOutputSettings();
            AlgeOutputPort = new AlgeOutputSettings();
            AlgeDisplayOutput = new AlgeDisplayOutputSettings();

            AthleticaFileExport = new AthleticaFileExportSettings();
            LegacyExcelTextFileExport = new LegacyExcelTextFileExportSettings();

            // LegacyRaceFilesImport reads this object once in its constructor and keeps that
            // reference, so assigning a new object here later does not reach an importer that
            // already exists.
            LegacyRaceFilesImport = new LegacyRaceFilesImportSettings();

            OptiXmlExport = new OptiXmlExportSettings();
            OptiXmlImport = new OptiXmlImportSettings();

            FinishLynxExport = new FinishLynxExportExportSettings();
            FinishLynxImport = new FinishLynxImportSettings();

            EnableLogging = true;

            NSWHarnessScoreboardOutput = new NSWHarnessScoreboardOutputSettings();
            NSWHarnessStartlistScoreboardOutput = new NSWHarnessStartlistScoreboardOutputSettings();
            Infosystem = new InfosystemSettings();
        }

        /// <summary>
        /// Returns an empty string, so the settings object shows no text of its own.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
    }
}

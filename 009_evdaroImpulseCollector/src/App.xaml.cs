/*
 * Starts the program: attaches the global exception handler, locates the documents folder, loads
 * the settings from its file and opens three log files there, then fills in a default dispatcher
 * file name when none is set. On exit both the settings and the collector are saved.
 */
using System.IO;
using System.Windows;
using evdaro.ExceptionHandling;

namespace evdaro.ImpulseCollector
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public Application.DocumentsPath Path { get; set; } // needs to be first, since used by settings

        public Settings Settings { get; set; }

        public ImpulseCollector ImpulseDispatcher { get; set; }

        internal Logging.Logging Log { get; set; }

        internal Logging.Logging ChannelLog { get; set; }

        internal Logging.Logging RawLog { get; set; }

        internal AlgeMT1Connector AlgeMT1Connector { get; set; }

        public App()
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Attached before anything is loaded, so exceptions from the loading steps below are
            // already covered.
            ExceptionHandler.Attach();

            Path = new Application.DocumentsPath("evdaro.ImpulseCollector");

            Settings = evdaro.Settings.XMLSettings.LoadFromFile<Settings>(Path.SettingsFilename);

            Log = new Logging.Logging(Path.LogsPath, "ImpulseCollector.log", true);
            RawLog = new Logging.Logging(Path.LogsPath, "Raw.log", true);
            ChannelLog = new Logging.Logging(Path.LogsPath, "Timestamps.log", true);

            // An empty name, as in fresh settings, falls back to a file in the documents folder,
            // so later loading gets a path.
            if (string.IsNullOrEmpty(Settings.DispatcherFilename))
            {
                Settings.DispatcherFilename = Path.GetMyDocumentsFilename("impulseDispatcherSettings.impulseDispatcherXml");
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            Settings.Save();
            ImpulseDispatcher.Save();
        }
    }
}

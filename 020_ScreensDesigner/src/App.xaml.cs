/*
 * Sets up the shared state the windows read through Application.Current: a per-user documents
 * path, XML settings loaded from that path's settings file, a logger under its local folder, and
 * the command-line arguments. Settings are saved again when the application exits.
 */
using evdaro.Application;
using evdaro.Logging;
using Microsoft.Win32;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;

namespace ScreensDesigner
{
    public partial class App : Application
    {
        public DocumentsPath Path { get; set; }
        public Settings Settings { get; set; }

        public Logging Log { get; set; }

        public string[] args;

        public bool IsDaldemexVersion { get; set; } = false;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Path = new DocumentsPath("ScreensDesigner");
            // Set from the entry assembly's name; MainWindow uses it to choose the window title
            // and the version message.
            IsDaldemexVersion = Assembly.GetEntryAssembly().GetName().Name.Contains("Daldemex");

            Settings = Settings.LoadFromFile<Settings>(Path.SettingsFile, null, null);

            Log = new Logging(GetType().Assembly, Path.Local, "Log", true);
            
            args = e.Args;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // Saving here keeps what MainWindow changed, such as window positions and the default
            // layout size.
            Settings.Save();
        }
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using evdaro.Application;
using evdaro.Communication.Timing.Usb;
using evdaro.Logging;
using evdaro.Settings;

namespace IDCam
{
    /// <summary>
    /// Loads the settings from the documents folder (or the file named on the command line), gives
    /// the competitions a home beside them, and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        public static DocumentsPath DocumentsPath { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppDomain.CurrentDomain.AssemblyResolve += AlgeTimy.ResolveAssembly;

            DocumentsPath = new DocumentsPath("IDCam");
            var settings = XMLSettings.LoadFromFile<Settings>(DocumentsPath.SettingsFilename, e.Args);
            if (string.IsNullOrEmpty(settings.CompetitionLocation))
                settings.CompetitionLocation = DocumentsPath.GetOrCreateMyDocumentsPath("Competitions");

            if (!string.IsNullOrEmpty(settings.Language))
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(settings.Language);

            var logging = new Logging(DocumentsPath.LogsPath, "IDCam.log");

            MainWindow = new MainWindow(settings, logging);
            MainWindow.Show();
        }
    }
}

/*
 * Starts the WPF application. It reads an optional "-halted" argument, creates the shared
 * documents and log folders, loads settings from an XML file there, builds the communication
 * object and applies the configured language. Settings and Communication are static so that
 * windows such as Multisport can reach them. On exit the settings are saved and the connection is
 * closed.
 */
using evdaro;
using evdaro.Communication;
using evdaro.Wpf;
using System;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using TimeNet.InfomonitorWpf.Localization;
using Language = evdaro.Localization.Language;

namespace TimeNet.InfomonitorWpf
{
    public partial class App : System.Windows.Application
    {
        public static string ApplicationName = "Infomonitor TimeNet";
        public static Settings Settings;
        public static Communication Communication;
        public static string PathApplication = "";
        public static string PathCommonDocs = "";
        public static string PathLogs = "";
        public Runs RunsWindow;
        public Multisport MultisportWindow;

        Localization.Localization _localization;
        bool _halted;

        public Localization.Localization Localization
        {
            get { return _localization; }
            set { _localization = value; }
        }

        internal bool Halted
        {
            get { return _halted; }
            set { _halted = value; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Only an exact first argument "-halted" sets Halted; any other argument, or none,
            // clears it.
            if (e.Args != null && e.Args.Length >= 1 && e.Args[0] == "-halted")
            {
                Halted = true;
            }
            else
            {
                Halted = false;
            }

            // Pfade bestimmen
            ChangePathToCommonDocOnFirstRun();

            // Must follow the path setup, because the settings file is read from PathCommonDocs.
            Settings = evdaro.Settings.XMLSettings.LoadFromFile<Settings>(System.IO.Path.Combine(PathCommonDocs, "InfomonitorWpf.settings.xml"));

            // Created after Settings because it takes Settings.PortSettings; the Dispatcher is
            // passed in wrapped.
            Communication = new Communication(new SynchronizeInvokeWrapper(Dispatcher), Settings.PortSettings);

            // Expects a Localization object in the application resources under the key
            // "Localization".
            Localization = (Localization.Localization)Resources["Localization"];

            Language language = Localization.GetLanguageByName(Settings.LanguageName);
            Localization.ChangeLanguage(language);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The saved settings include the column widths that the Multisport window writes back
            // when it unloads.
            Settings.Save();
            Communication.Disconnect();

            base.OnExit(e);
        }

        // -----------------------------------------------------------------

        static void ChangePathToCommonDocOnFirstRun()
        {
            PathApplication = System.Windows.Forms.Application.StartupPath;

            // Runs on every start and creates the folder under the common documents folder, and
            // its Logs subfolder, when they are missing.
            PathCommonDocs = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ApplicationName);

            if (!System.IO.Directory.Exists(PathCommonDocs))
            {
                System.IO.Directory.CreateDirectory(PathCommonDocs);
            }

            PathLogs = System.IO.Path.Combine(PathCommonDocs, "Logs");

            if (!System.IO.Directory.Exists(PathLogs))
            {
                System.IO.Directory.CreateDirectory(PathLogs);
            }
        }

        /// <summary>
        /// Replaces the first merged dictionary with one holding only the current FontSize, so the
        /// "FontSize" key resolves to the new value; RemoveAt(0) throws if no merged dictionary
        /// exists.
        /// </summary>
        public void UpdateStyles()
        {
            // Style Dictionary entfernen
            Current.Resources.MergedDictionaries.RemoveAt(0);

            // neues ResourceDictionary erstellen
            ResourceDictionary newDictionary = new ResourceDictionary();

            // Ressourcen erstellen
            newDictionary.Add("FontSize", Settings.FontSize);

            // neues ResourceDictionary hinzufügen
            Current.Resources.MergedDictionaries.Insert(0, newDictionary);
        }
    }
}

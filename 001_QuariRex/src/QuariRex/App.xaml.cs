using System;
using System.Windows;
using System.Xml.Serialization;
using evdaro;
using evdaro.Settings;
using evdaro.Wpf;

namespace QuariRex
{
    public partial class App
    {
        private AppPaths _filefolderstructure;
        private Settings _settings;
        private TimingDeviceCommands _logging;
        private DeviceCommunication _updates;
        private CountdownController _session;

        internal AppPaths Paths
        {
            get { return _filefolderstructure; }
            set { _filefolderstructure = value; }
        }

        internal global::QuariRex.Settings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        internal TimingDeviceCommands Logging
        {
            get { return _logging; }
            set { _logging = value; }
        }
       
        internal DeviceCommunication Updates
        {
            get { return _updates; }
            set { _updates = value; }
        }

        internal CountdownController Session
        {
            get { return _session; }
            set { _session = value; }
        }

        /// <summary>
        /// Culture is set before the settings load so stored values are read under it; the language
        /// from settings is applied afterwards.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            CultureHelper.TrySetCulture();
            var fs = new AppPaths();
            this.Paths = fs;
            // Settings come from Settings.xml in DataFolder, which is created under the user's
            // Documents folder when missing; a settings file named on the command line wins.
            var settings = XMLSettings.LoadFromFile<Settings>(Paths.CombineWithBase("Settings.xml"), e.Args);
            this.Settings = settings;
            var language = Settings.Language;
            CultureHelper.SetLanguage(language);
            // The shared services are created before base.OnStartup opens the main window, so
            // controls find them on Application.Current.
            // Their events are raised on the UI thread.
            var ui = this.Dispatcher.AsSynchronizeInvoke();
            this.Logging = new TimingDeviceCommands(ui, Settings.StartClockPort, Settings.Programs);
            this.Session = new CountdownController(Settings.SoftwareCountdown, Logging);
            this.Updates = new DeviceCommunication(ui, Settings.ExchangePort, Logging, Session);
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The connection is closed before the settings save, so a failing save cannot keep it
            // open.
            Updates.Disconnect();
            try
            {
                // A save failure is ignored so shutdown still finishes.
                Settings.Save();
            }
            catch (Exception)
            {

            }
            base.OnExit(e);
        }
    }
}

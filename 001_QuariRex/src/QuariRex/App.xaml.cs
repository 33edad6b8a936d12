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
            // Settings come from BaseFolder, which is created under the user's Documents folder
            // when missing.
            var settings = XMLSettings.LoadFromFile<Settings>(Paths.BaseFolder, e);
            this.Settings = settings;
            var language = Settings.Language;
            CultureHelper.SetLanguage(language);
            // The shared services are created before base.OnStartup opens the main window, so
            // controls find them on Application.Current.
            this.Logging = new TimingDeviceCommands();
            this.Updates = new DeviceCommunication();
            this.Session = new CountdownController();
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The connection is closed before the settings save, so a failing save cannot keep it
            // open.
            Updates.Close();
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

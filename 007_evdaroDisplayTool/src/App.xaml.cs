using evdaro.DisplayTool.Profile;
using evdaro.Settings;
using System;
using System.IO;
using System.Windows;

namespace evdaro.DisplayTool
{

    #region Class App

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Gets or sets the folder of the documents where all the program data is stored
        /// </summary>
        public String DocumentsPath { get; set; }
        public Profile.Profile Profile { get; set; }
        /// <summary>
        /// Gets or sets the program settings
        /// </summary>
        public Settings Settings { get; set; }

        /// <summary>
        /// The settings must exist before base startup opens MainWindow, because its Loaded handler
        /// reads them.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            System.Windows.Forms.Application.EnableVisualStyles();

            // All program data is kept in a "evdaro.DisplayTool" folder under the user's
            // documents, which is created on first start.
            DocumentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "evdaro.DisplayTool");
            if (!Directory.Exists(DocumentsPath))
                Directory.CreateDirectory(DocumentsPath);
            Settings = XMLSettings.LoadFromFile<Settings>(Path.Combine(DocumentsPath, "settings.xml"));

            base.OnStartup(e);
        }
        /// <summary>
        /// Program settings are saved before the profile is closed, so a failure in Close does not
        /// lose them.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Settings.Save();
            Profile.Close();

            base.OnExit(e);
        }
    }

    #endregion

}

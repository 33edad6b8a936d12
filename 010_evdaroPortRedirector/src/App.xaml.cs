/*
 * Starts the application by making sure a folder exists in the user's documents directory, loading
 * settings.xml from it, and building the port and mapping manager with the window dispatcher as
 * its event synchronizer. On exit it saves the settings and then disconnects every port.
 */
namespace evdaro.PortRedirector
{
    using evdaro.Settings;
    using System.IO;
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public string DocumentsPath { get; set; }
        public evdaro.PortRedirector.Mapping.MappingManager Mappings { get; set; }
        public Settings Settings { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            System.Windows.Forms.Application.EnableVisualStyles();

            this.DocumentsPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "evdaro.PortRedirector");
            if (!Directory.Exists(this.DocumentsPath)) Directory.CreateDirectory(this.DocumentsPath);

            // Settings must be loaded before the manager is built, because the manager takes its
            // port and mapping lists from them.
            this.Settings = XMLSettings.LoadFromFile<Settings>(Path.Combine(this.DocumentsPath, "settings.xml"));

            this.Mappings = new evdaro.PortRedirector.Mapping.MappingManager(this.Settings.Ports, this.Settings.Mappings, new evdaro.Wpf.SynchronizeInvokeWrapper(this.Dispatcher));

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            this.Settings.Save();
            this.Mappings.Disconnect();
            base.OnExit(e);
        }
    }
}

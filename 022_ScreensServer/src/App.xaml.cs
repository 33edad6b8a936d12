using System.Windows;
using evdaro.Logging;
using evdaro.ElneLia;
using ScreensServer.Presentation;

namespace ScreensServer
{
    public partial class App : System.Windows.Application
    {
        public evdaro.Application.DocumentsPath Path { get; set; }
        public Settings Settings { get; set; }
        public Logging Log { get; set; }
        public RenderManager RenderManager { get; set; }
        public DongleManager<UsbDongle> ElneLiaManager { get; set; }
        
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            // Settings, log and dongle data all take their folders from this path, so it has to be
            // created first.
            this.Path = new evdaro.Application.DocumentsPath("ScreensServer");
            this.Settings = evdaro.Settings.XMLSettings.LoadFromFile<Settings>(this.Path.Configs(), e);
            // Checked only after loading, so the stored value decides whether sleep is blocked.
            if (this.Settings.PreventSystemFromSleeping)
                SystemSleepManagement.PreventSleep();
            this.Log = new Logging(this.Dispatcher.Thread, this.Path.Logs(), "ScreensServerCommand", true);

			// Receives the same settings object that is saved on exit.
			this.RenderManager = new RenderManager(this.Dispatcher, this.Settings.RenderManager, null);
            this.ElneLiaManager = new DongleManager<UsbDongle>(this.Path.ScreensServer(), "Data.cfg");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            this.RenderManager.Dispose();
            this.Settings.Save();
        }
    }
}

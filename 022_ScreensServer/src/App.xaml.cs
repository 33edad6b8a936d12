/*
 * Starts the application by building the documents path, loading the XML settings together with
 * the command-line arguments, optionally blocking system sleep, and creating the logger, render
 * manager and dongle manager. Later steps read objects made by earlier ones, so the startup order
 * matters. ReloadSettings swaps in freshly loaded settings at runtime, and OnExit stops rendering
 * before saving the settings.
 */
using System.Windows;
using evdaro.Logging;
using evdaro.ElneLia;
using ScreensServer.Presentation;
using ScreensServer.Classes;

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
            
            // Created first because the settings file and the log folder are both taken from it.
            this.Path = new evdaro.Application.DocumentsPath("ScreensServer");
            // Command-line arguments go in only here; ReloadSettings loads the file without them.
            this.Settings = evdaro.Settings.XMLSettings.LoadFromFile<Settings>(this.Path.SettingsFile, e.Args);
            if (this.Settings.PreventSystemFromSleeping)
                SystemSleepManagement.PreventSleep();
            this.Log = new Logging(new evdaro.Wpf.SynchronizeInvokeWrapper(this.Dispatcher), this.Path.Logs(), "ScreensServerCommand", true);

			// Needs Settings and Log from the lines above, so it must stay after them.
			this.RenderManager = new RenderManager(this.Dispatcher, this.Settings.RenderManager, this.Log);
            this.ElneLiaManager = new DongleManager<UsbDongle>(this.Path.ScreensServer(), "Data.cfg");
        }

        /// <summary>
        /// Reads the settings file again and hands its output settings to the render manager.
        /// </summary>
        public void ReloadSettings()
        {
            this.Settings = evdaro.Settings.XMLSettings.LoadFromFile<Settings>(this.Path.SettingsFile);
            this.RenderManager.Settings = this.Settings.RenderManager;
            // Called after the new settings are assigned, so the window is sized from the reloaded
            // values.
            this.RenderManager.RenderWindow.SetPositionAndSize();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            this.RenderManager.Stop();
            // This saves whichever Settings object App currently holds, which is the reloaded one
            // after ReloadSettings.
            this.Settings.Save();
        }
    }
}

/*
 * Holds the persisted settings: window position, render manager options and the sleep flag, each
 * starting with a default value.
 */
using evdaro.Settings;
using ScreensServer.Presentation;

namespace ScreensServer
{
    public class Settings : XMLSettings
    {
        public evdaro.Settings.WindowPositionSettings WindowPosition { get; set; } 

        public RenderManagerSettings RenderManager { get; set; } = new RenderManagerSettings();
        
        /// <summary>
        /// Defaults to true, so App blocks sleep unless the file sets it false.
        /// </summary>
        public bool PreventSystemFromSleeping { get; set; } = true;
       
        public Settings()
        {
            WindowPosition = new WindowPositionSettings();
        }
    }
}

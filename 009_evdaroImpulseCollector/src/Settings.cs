using System;
using evdaro.Settings;

namespace evdaro.ImpulseCollector
{
    /// <summary>
    /// The program's settings (settings.xml in its documents folder): the collector configuration
    /// last loaded, the window position and the guards of the device commands and of exit.
    /// </summary>
    [Serializable]
    public class Settings : XMLSettings
    {
        /// <summary>
        /// The collector configuration (*.impulseCollectorConfig) loaded at start.
        /// </summary>
        public string DispatcherFilename { get; set; }

        public WindowPositionSettings WindowPosition { get; set; } = new WindowPositionSettings();

        /// <summary>
        /// Sync commands that reach all timing devices at once are sent only when this is on.
        /// </summary>
        public bool AllowSendToTimingDevices { get; set; }

        /// <summary>
        /// Asks before the window closes, since impulses are no longer forwarded after exit.
        /// </summary>
        public bool ConfirmExit { get; set; } = true;
    }
}

/*
 * Holds the settings that are saved to file: the device link, the output port and a display flag.
 * The constructor sets the defaults.
 */
using System;

using evdaro.Communication;
using evdaro.Communication.Timing.Usb;

namespace evdaro.TimyUsbToNetwork
{    
    [Serializable]
    public class Settings : evdaro.Settings.XMLSettings
    {
        #region Properties
        public AlgeTimyUsbSettings TimyUsb { get; set; }
        public CommunicationSettings OutputPort { get; set; }
        public bool ShowLiveTicks { get; set; }
        #endregion

        #region Constructors
        public Settings()
        {
            this.TimyUsb = new AlgeTimyUsbSettings();
            // By default the output port is a TCP server on port 5009.
            this.OutputPort = CommunicationSettings.CreateTcpServer(5009, false);
            this.ShowLiveTicks = true;
        }
        #endregion
    }
}

using System.Collections.Generic;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Usb;
using evdaro.Settings;

namespace norviRen
{
    public class Settings : XMLSettings
    {
        public enum Styles
        {
            Normal,
            LcdFont
        }

        public WindowPositionSettings WindowPosition { get; set; } = new WindowPositionSettings();
        public bool ShowInTaskbar { get; set; } = true;
        /// <summary>
        /// A colour name or #RRGGBB, for the digits.
        /// </summary>
        public string FontColor { get; set; } = "White";
        public Styles Style { get; set; } = Styles.Normal;
        public bool ShowFractions { get; set; }
        /// <summary>
        /// The computer clock drives the display, besides the input port.
        /// </summary>
        public bool ShowComputerClock { get; set; }

        /// <summary>
        /// The timing device that sends the time of day (the Timy's PC timer status lines).
        /// </summary>
        public TimingSettings PortIn { get; set; } = new TimingSettings { Device = Devices.Alge_Timy_PCTimer };
        public AlgeTimyUsbSettings TimyUsb { get; set; } = new AlgeTimyUsbSettings { Program = TimyDevices.Alge_Timy_PCTimer };
        public List<CommunicationSettings> PortsOut { get; set; } = new List<CommunicationSettings>();

        public int SntpServerPort { get; set; } = 123;
        /// <summary>
        /// The SNTP server the clock is checked against; empty for none.
        /// </summary>
        public string SntpClientServer { get; set; } = "";
        public int SntpClientPort { get; set; } = 123;
        public int SntpClientInterval { get; set; } = 60;
    }
}

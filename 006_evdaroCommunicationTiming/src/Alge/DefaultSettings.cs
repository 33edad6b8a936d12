using System.IO.Ports;

namespace evdaro.Communication.Timing.Alge
{
    // includes how to communicate with timers if they ever become unprogrammed
    //http://www.alge-timing.com/cms/media/media/manuals/en/32_23_0034_EN_V100_TDC8001_Technical_Manual.pdf
    // For easy reset, remove batteries and press and hold Start Button for 10s. All will be cleared
    // We always found that our printer matched the factory settinsg

    internal class DefaultSettings
    {
        internal static TimingSettings DefaultTimingSettings
        {
            get {
                 TimingSettings d = new TimingSettings
                {
                    Device = Devices.Alge_Tdc_8000,
                    Layer = CommunicationSettings.enumLayer.Serial,
                };
                // 9600 baud with 8N1 and no handshake. The device must be set to match, because
                // nothing is negotiated.
                d.SerialSettings.Baudrate = 9600;
                d.SerialSettings.Databits = 8;
                d.SerialSettings.Handshake = Handshake.None;
                d.SerialSettings.Parity = System.IO.Ports.Parity.None;
                d.SerialSettings.Stopbits = System.IO.Ports.StopBits.One;
                return d;
            }
        }

        /// <summary>
        /// This profile is the same as the default except for 7 data bits and two stop bits, which
        /// gives 10 bits per character either way.
        /// </summary>
        internal static TimingSettings DefaultS3TimingSettings
        {
            get {
                TimingSettings d = new TimingSettings
                {
                    Device = Devices.Alge_Tdc_8000,
                    Layer = CommunicationSettings.enumLayer.Serial,
                };
                d.SerialSettings.Baudrate = 9600;
                d.SerialSettings.Databits = 7;
                d.SerialSettings.Handshake = Handshake.None;
                d.SerialSettings.Parity = System.IO.Ports.Parity.None;
                d.SerialSettings.Stopbits = System.IO.Ports.StopBits.Two;
                return d;
            }
        }
    }
}

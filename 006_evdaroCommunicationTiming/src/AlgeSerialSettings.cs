/// <summary>
/// Supplies two serial profiles for the Alge TDC 8000, both at 9600 baud with no handshake and no
/// parity: one with 8 data bits and one stop bit, the other with 7 data bits and two stop bits.
/// Each getter builds a new TimingSettings object, so changing a returned instance does not alter
/// later reads.
/// </summary>
internal class AlgeSerialSettings {
    internal static evdaro.Communication.Timing.TimingSettings Tdc8000EightDataBits {
        get {
            return new evdaro.Communication.Timing.TimingSettings(){Device = evdaro.Communication.Timing.Devices.Alge_Tdc_8000, Layer = evdaro.Communication.CommunicationSettings.enumLayer.Serial, SerialSettings = { Baudrate = 9600, Databits = 8, Handshake = System.IO.Ports.Handshake.None, Parity = System.IO.Ports.Parity.None, Stopbits = System.IO.Ports.StopBits.One }};
        }
    }
    internal static evdaro.Communication.Timing.TimingSettings Tdc8000SevenDataBits {
        get {
            return new evdaro.Communication.Timing.TimingSettings(){Device = evdaro.Communication.Timing.Devices.Alge_Tdc_8000, Layer = evdaro.Communication.CommunicationSettings.enumLayer.Serial, SerialSettings = { Baudrate = 9600, Databits = 7, Handshake = System.IO.Ports.Handshake.None, Parity = System.IO.Ports.Parity.None, Stopbits = System.IO.Ports.StopBits.Two }};
        }
    }
}

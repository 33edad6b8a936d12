/*
 * Pairs a Devices value with a display name looked up in the localization by the enum member's
 * name; ToString still returns the enum name rather than the localized one.
 */
namespace evdaro.Communication.Timing
{
    public class TimingDevice
    {
        private Devices _device;
        private string  _name;

        public Devices Device
        {
            get => _device;
            set => _device = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public TimingDevice(Devices device)
        {
            this.Device = device;
            this.Name = Localization.Localization.GetText(device.ToString());
        }

        public override string ToString()
        {
            return this.Device.ToString();
        }
    }
}

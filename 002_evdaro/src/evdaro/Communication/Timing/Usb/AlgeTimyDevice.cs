/*
 * Wraps a TimyUsbDevice, exposing only its Id; the wrapped reference identifies devices in
 * lookups.
 */
using Alge;

namespace evdaro.Communication.Timing.Usb
{
    public class AlgeTimyDevice
    {
        internal TimyUsbDevice device;

        internal AlgeTimyDevice(TimyUsbDevice device)
        {
            this.device = device;
        }

        public int Id => device.Id;
    }
}

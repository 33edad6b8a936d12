/*
 * Event data for a USB connection state change. It holds only the count of connected devices, as a
 * plain settable integer.
 */
using System;

namespace evdaro.AdditionalTimingLibrary
{
    public class UsbConnectionStateChangedEventArgs : EventArgs
    {
        private int m_ConnectedDevicesValue;

        public int ConnectedDevices
        {
            get
            {
                return m_ConnectedDevicesValue;
            }
            set
            {
                m_ConnectedDevicesValue = value;
            }
        }
    }
}

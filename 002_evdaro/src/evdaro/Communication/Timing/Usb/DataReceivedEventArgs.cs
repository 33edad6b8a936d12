/*
 * Event arguments raised by AlgeTimy; Device is null when the source device is not in its
 * connected list, and the state events from Start and Stop carry only default values.
 */
using System;

namespace evdaro.Communication.Timing.Usb
{
    public class DeviceChangedEventArgs : EventArgs
    {
        public AlgeTimyDevice Device { get; set; }
        public bool Connected { get; set; }
        public int CountConnectedDevices { get; set; }
    }

    public class DataReceivedEventArgs : EventArgs
    {
        public string Data { get; set; }
        public AlgeTimyDevice Device { get; set; }
    }

    public class HeartbeatReceivedEventArgs : EventArgs
    {
        public string Time { get; set; }
        public AlgeTimyDevice Device { get; set; }
    }
}

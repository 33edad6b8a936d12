// Stand-in for the Timy USB driver Alge.dll (namespace Alge), written from what evdaro.Timing.Usb's
// AlgeTimy calls. No Timy is attached unless a caller (a test) attaches one with TimyUsbDevice.Attach;
// an attached device hands its lines to every started TimyUsb and keeps the commands sent to it.
using System;
using System.Collections.Generic;

namespace Alge
{
    public class DataReceivedEventArgs : EventArgs
    {
        public string Data { get; set; }
        public TimyUsbDevice Device { get; set; }
    }

    public class DeviceChangedEventArgs : EventArgs
    {
        public TimyUsbDevice Device { get; set; }
    }

    public class HeartbeatReceivedEventArgs : EventArgs
    {
        public string Time { get; set; }
        public TimyUsbDevice Device { get; set; }
    }

    public class DeviceNeedsToBeDisconnectedEventArgs : EventArgs
    {
    }

    public class TimyUsbDevice
    {
        internal static readonly List<TimyUsbDevice> Attached = new List<TimyUsbDevice>();

        public int Id { get; private set; }
        /// <summary>The commands the started drivers sent to this Timy, in order.</summary>
        public List<string> Received { get; } = new List<string>();

        /// <summary>Plugs a Timy in: started drivers report it as connected.</summary>
        public static TimyUsbDevice Attach(int id)
        {
            TimyUsbDevice device = new TimyUsbDevice { Id = id };
            lock (Attached) Attached.Add(device);
            TimyUsb.ForEachStarted(t => t.OnDeviceChanged(device, true));
            return device;
        }

        public void Detach()
        {
            lock (Attached) Attached.Remove(this);
            TimyUsb.ForEachStarted(t => t.OnDeviceChanged(this, false));
        }

        /// <summary>The Timy sends a line: started drivers raise RawReceived and LineReceived.</summary>
        public void SendLine(string line)
        {
            TimyUsb.ForEachStarted(t => t.OnLine(this, line));
        }
    }

    public class TimyUsb : IDisposable
    {
        static readonly List<TimyUsb> started = new List<TimyUsb>();

        public event EventHandler<DataReceivedEventArgs> LineReceived;
        public event EventHandler<DataReceivedEventArgs> RawReceived;
        public event EventHandler<DeviceChangedEventArgs> DeviceConnected;
        public event EventHandler<DeviceChangedEventArgs> DeviceDisconnected;
        public event EventHandler<HeartbeatReceivedEventArgs> HeartbeatReceived;
        public event EventHandler<DeviceNeedsToBeDisconnectedEventArgs> DeviceNeedsToBeDisconnected;

        internal static void ForEachStarted(Action<TimyUsb> action)
        {
            TimyUsb[] all;
            lock (started) all = started.ToArray();
            foreach (TimyUsb t in all) action(t);
        }

        internal void OnDeviceChanged(TimyUsbDevice device, bool connected)
        {
            (connected ? DeviceConnected : DeviceDisconnected)?.Invoke(this, new DeviceChangedEventArgs { Device = device });
        }

        internal void OnLine(TimyUsbDevice device, string line)
        {
            RawReceived?.Invoke(this, new DataReceivedEventArgs { Data = line + "\r", Device = device });
            LineReceived?.Invoke(this, new DataReceivedEventArgs { Data = line, Device = device });
        }

        public void Start() { lock (started) if (!started.Contains(this)) started.Add(this); }
        public void Stop() { lock (started) started.Remove(this); }
        public void Dispose() => Stop();

        public int ConnectedDevicesCount { get { lock (TimyUsbDevice.Attached) return started.Contains(this) ? TimyUsbDevice.Attached.Count : 0; } }

        public IEnumerable<TimyUsbDevice> GetConnectedDevices()
        {
            lock (TimyUsbDevice.Attached) return started.Contains(this) ? TimyUsbDevice.Attached.ToArray() : new TimyUsbDevice[0];
        }

        /// <summary>Sends a command to every attached Timy.</summary>
        public void Send(string command)
        {
            if (!started.Contains(this)) return;
            lock (TimyUsbDevice.Attached)
                foreach (TimyUsbDevice d in TimyUsbDevice.Attached) d.Received.Add(command);
        }
    }
}

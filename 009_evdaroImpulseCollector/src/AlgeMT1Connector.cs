/*
 * Finds ALGE MT1 timers attached over USB, opens each as a serial timing connection and hands it
 * to the collector's subgroups by device serial number. UpdateDevices queries WMI for matching COM
 * ports and compares them with Devices, calling AddPort for new ones and RemovePort for ones that
 * are gone. The window's HwndHandler reruns that scan on every plug or unplug message. After a
 * port connects it is asked for its number with "DEVNR?", the reply is stored in
 * DeviceSerialNumbers, and UpdateAssignments gives the port to each free subgroup configured with
 * that number.
 */
using evdaro.Communication;
using evdaro.Communication.Serial;
using evdaro.Communication.Timing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace evdaro.ImpulseCollector
{
    class AlgeMT1Connector
    {
        /// <summary>
        /// Timers opened by this class; a port is added here before it connects and is removed once
        /// a scan no longer finds its COM port.
        /// </summary>
        public List<Timing> Devices { get; set; } = new List<Timing>();

        /// <summary>
        /// Keyed by connection object; an entry appears only after the timer answers "DEVNR?", so a
        /// port can be in Devices without one and is then not assigned to any subgroup.
        /// </summary>
        public Dictionary<Communication.Communication, string> DeviceSerialNumbers = new Dictionary<Communication.Communication, string>();

        private static readonly Guid GuidDevinterfaceUSBDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED"); // USB devices

        /// <summary>
        /// The collector loaded now: a new configuration replaces it.
        /// </summary>
        private readonly Func<ImpulseCollector> _impulseCollector;

        private readonly Logging.Logging _log;

        /// <summary>
        /// The USB plug notifications (HwndHandler) are hooked to the main window by the window.
        /// </summary>
        public AlgeMT1Connector(Func<ImpulseCollector> impulseCollector, Logging.Logging log)
        {
            _impulseCollector = impulseCollector;
            _log = log;

            // Without ConnectToAllMt1s no searcher is made and no scan runs here, so no timers are
            // opened at construction.
            if (_impulseCollector().Settings.ConnectToAllMt1s)
            {
                // The query lists Plug and Play entities of one device class by class GUID; the
                // vendor and product check in UpdateDevices then narrows that list to the timers.
                _searcher = new ManagementObjectSearcher(
                    "root\\CIMV2",
                    "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"");

                // The first scan finishes before the constructor returns, so timers already
                // plugged in are opened at once.
                UpdateDevices();
            }
        }

        private ManagementObjectSearcher _searcher;

        internal void UpdateDevices()
        {
            // The lock serialises scans from the constructor and from plug messages, and Wait
            // blocks the caller until the thread-pool work ends, so two scans never compare
            // Devices at the same time.
            lock (this)
            {
                Task.Run(() =>
                {
                    // A failure in the query or while opening a port is logged and ends this scan;
                    // ports handled before the failure stay as they are.
                    try
                    {
                        var comPorts = new List<string>();

                        foreach (ManagementObject device in _searcher.Get())
                        {
                            // DeviceID includes Vendor ID and Product ID
                            if (device["DeviceId"].ToString().Contains("VID_0C4A&PID_0001"))
                            {
                                string name = device["Name"].ToString();

                                // For "USB Serial Port (COM3)", "(COM" is at 16, hardwareIndex is
                                // 17 and the length is 22-17-1 = 4, giving "COM3"; if "(COM" is
                                // absent, IndexOf gives -1, the index becomes 0 and the whole name
                                // minus its last character is used.
                                var hardwareIndex = name.IndexOf("(COM") + 1;
                                name = name.Substring(hardwareIndex, name.Length - hardwareIndex - 1);

                                comPorts.Add(name);
                            }
                        }

                        // Both lists are materialised with ToList before the loops, because
                        // RemovePort and AddPort change Devices and a lazy query over it would
                        // fail during enumeration.
                        var devicesToRemove = Devices.Where(d => !comPorts.Contains(d.Settings.SerialSettings.Port)).ToList();

                        var newPorts = comPorts.Where(p => !Devices.Any(d => d.Settings.SerialSettings.Port == p)).ToList();

                        var text = $"Updating... , {newPorts.Count} added out of '{(comPorts.Any() ? string.Join(",", comPorts) : "no COM ports")}'";
                        _log.Log(text);

                        foreach (var removedPort in devicesToRemove)
                        {
                            // serialNr is null when the timer never answered "DEVNR?", and the log
                            // then shows an empty number.
                            var serialNr = DeviceSerialNumbers.TryGetValue(removedPort, out var s) ? s : null;

                            _log.Log($"Removing '{removedPort.Settings.SerialSettings.Port}' with #{serialNr} as was detached...");

                            RemovePort(removedPort);
                        }

                        foreach (var newPort in newPorts)
                        {
                            // Each detected timer is opened at 9600 baud as a serial port
                            // and without auto-reconnect. Reconnection is left to the plug and
                            // unplug handling in this class.
                            var deviceSettings = new TimingSettings()
                            {
                                Device = evdaro.Communication.Timing.Devices.Alge_Mt1,
                                Layer = CommunicationSettings.enumLayer.Serial,
                                SerialSettings = new SerialSettings
                                {
                                    Port = newPort,
                                    Baudrate = 9600,
                                    AutoReconnect = false
                                }
                            };
                            var newDevice = new Timing(deviceSettings);

                            // The serial number arrives later through the port's events, so no
                            // subgroup assignment happens here.
                            AddPort(newDevice);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Log("Exception querying for MT1s", ex: ex);
                    }
                }).Wait();
            }
        }

        /// <summary>
        /// Handlers are attached before Connect so that a state change raised while connecting
        /// already reaches them.
        /// </summary>
        internal void AddPort(Timing newPort)
        {
            _log.Log($"Adding {newPort.Settings.SerialSettings.Port} as was newly connected");

            Devices.Add(newPort);
            newPort.LineReceived += NewPort_LineReceived;
            newPort.PortConnectionStateChanged += NewPort_PortConnectionStateChanged;
            newPort.Connect();
        }

        private void NewPort_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            var sd = sender as Timing;

            // Only a change to Connected sends the query, and each such change sends it again.
            if (e.ConnectionState == enumConnectionState.Connected)
            {
                _log.Log($"Sending serial query to {sd.Settings.SerialSettings.Port}...");

                sd.SendEncapsulated($"DEVNR?");
            }
        }

        private void NewPort_LineReceived(object sender, LineReceivedEventArgs e)
        {
            if (e.Line.StartsWith("DEVNR"))
            {
                var sd = sender as Timing;
                // The answer is "DEVNR 0001": the serial number follows the prefix and a blank.
                var num = e.Line.Substring("DEVNR".Length).Trim();

                _log.Log($"Received serial #{num} on {sd.Settings.SerialSettings.Port}");
                // The indexer replaces a number from an earlier reply for the same port before all
                // devices are matched again.
                DeviceSerialNumbers[sd] = num;

                UpdateAssignments();
            }
        }

        /// <summary>
        /// Every device with a known number is checked against every subgroup; a subgroup that
        /// already has a source port is skipped, so an assignment is never replaced, and several
        /// subgroups configured with the same number all get the same port.
        /// </summary>
        private void UpdateAssignments()
        {
            foreach (var port in Devices)
            {
                if (DeviceSerialNumbers.TryGetValue(port, out var num))
                {
                    foreach (var grp in _impulseCollector().Groups)
                    {
                        foreach (var subgrp in grp.SubGroups)
                            if (subgrp.SourcePort is null && subgrp.Settings.SourcePortAlgeDeviceSerialNumber == num)
                            {
                                // assign
                                _log.Log($"Assigning {port.Settings.SerialSettings.Port} with #{num} to {grp.Settings.Name}/{subgrp.Settings.Name}");
                                subgrp.SetSourcePort(port);
                            }
                    }
                }
            }
        }

        private void RemovePort(Timing oldPort)
        {
            // The number is read before its entry is removed so the log can still show it.
            var serialNr = DeviceSerialNumbers.TryGetValue(oldPort, out var num) ? num : null;

            _log.Log($"Removing {oldPort.Settings.SerialSettings.Port} with #{serialNr} as was disconnected");

            DeviceSerialNumbers.Remove(oldPort);
            oldPort.Disconnect();
            oldPort.LineReceived -= NewPort_LineReceived;
            oldPort.PortConnectionStateChanged -= NewPort_PortConnectionStateChanged;

            // Subgroups that used this port are released below, so the next timer reporting their
            // number can fill them through UpdateAssignments.
            Devices.Remove(oldPort);

            foreach (var grp in _impulseCollector().Groups)
            {
                foreach (var subgrp in grp.SubGroups)
                    if (subgrp.SourcePort is object && subgrp.SourcePort == oldPort)
                    {
                        subgrp.RemoveSourcePort(oldPort);
                    }
            }
        }

        #region HookProc

        public const int WmDevicechange = 0x0219; // device change event      
        public const int DbtDevicearrival = 0x8000; // system detected a new device        
        public const int DbtDeviceremovecomplete = 0x8004; // device is gone      

        const int DbtDevtypDeviceinterface = 5; // device type device interface - see dbt.h

        /// <summary>
        /// Arrival and removal both trigger a full rescan instead of reading the device from
        /// lparam, so messages for unrelated USB devices also cause a scan that changes nothing.
        /// </summary>
        internal IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            if (msg == WmDevicechange)
            {
                switch ((int)wparam)
                {
                    case DbtDevicearrival:
                        _log.Log("PnP device attached, checking for updated devices...");
                        UpdateDevices();
                        break;
                    case DbtDeviceremovecomplete:
                        _log.Log("PnP device removed, checking for updated devices...");
                        UpdateDevices();
                        break;
                }
            }

            // handled stays false so other hooks on the window still see the message.
            handled = false;
            return IntPtr.Zero;
        }

        #endregion

        #region device notification

        /// <summary>
        /// Mirrors the Win32 device-interface broadcast header; field order and types set the
        /// unmanaged layout that RegisterDeviceNotification reads.
        /// </summary>
        private struct DevBroadcastDeviceinterface
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            internal short Name;
        }

        /// <summary>
        /// A single static handle holds the registration, so a second call to
        /// RegisterUsbDeviceNotification replaces the handle that UnregisterUsbDeviceNotification
        /// releases.
        /// </summary>
        private static IntPtr notificationHandle;

        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            var devBroadcastDeviceinterface = new DevBroadcastDeviceinterface
            {
                DeviceType = DbtDevtypDeviceinterface,
                Reserved = 0,
                ClassGuid = GuidDevinterfaceUSBDevice,
                Name = 0
            };

            // The header carries its own length, so Size is set to the marshalled size before the
            // struct is copied into unmanaged memory for the pointer the API takes.
            devBroadcastDeviceinterface.Size = Marshal.SizeOf(devBroadcastDeviceinterface);
            IntPtr devBroadcastDeviceinterfaceBuffer = Marshal.AllocHGlobal(devBroadcastDeviceinterface.Size);
            Marshal.StructureToPtr(devBroadcastDeviceinterface, devBroadcastDeviceinterfaceBuffer, true);

            // Flags 0 asks for notifications as window messages to windowHandle, where HwndHandler
            // receives them.
            notificationHandle = RegisterDeviceNotification(
                windowHandle,
                devBroadcastDeviceinterfaceBuffer,
                0);
        }

        public static void UnregisterUsbDeviceNotification()
        {
            UnregisterDeviceNotification(notificationHandle);
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(
            IntPtr recipient,
            IntPtr notificationFilter,
            int flags);

        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        #endregion
    }
}

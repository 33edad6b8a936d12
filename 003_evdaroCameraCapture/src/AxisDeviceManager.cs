/*
 * Runs a UPnP search on a background task and keeps only devices whose manufacturer name contains
 * "axis". Logging and the two events should be set up before BeginSearch, because results arrive
 * through the Discovery callbacks d_DeviceAdded and d_SearchComplete. Each match replaces any
 * stored entry with the same IP or serial and raises DeviceDiscovered. SearchFinished hands over
 * the shared DiscoveredDevices list and clears the searching flag so a new search can start.
 * GetMACAddressFromARP is independent of the search and resolves a host's MAC address through the
 * Windows ARP call.
 */
using ManagedUPnP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using evdaro.Assorted;
using evdaro.Localization;

namespace evdaro.CameraCapture
{
    public class AxisDeviceManager
    {
        private static AxisDeviceManager instance;
        public static AxisDeviceManager Instance
        {
            get
            {
                if(instance == null)
                {
                    // Created lazily on first access; the constructor is private, so this is the
                    // only instance.
                    instance = new AxisDeviceManager();
                }

                return instance;
            }
        }

        public event EventHandler<SearchFinishedEventArgs> SearchFinished;
        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;

        /// <summary>
        /// Optional; while it is null, LogString and LogLine do nothing.
        /// </summary>
        public Logging.Logging Logging;

        /// <summary>
        /// Never cleared here, so entries from earlier searches remain and are included in later
        /// SearchFinished results and counts.
        /// </summary>
        public List<DiscoveredDevice> DiscoveredDevices { get; set; }

        private AxisDeviceManager()
        {
            DiscoveredDevices = new List<DiscoveredDevice>();
        }

        private bool searching;
        public void BeginSearch()
        {
            // A call made while a search is running is ignored; the flag is reset only in
            // d_SearchComplete.
            if (searching)
                return;

            // Holding left Shift skips the search entirely: nothing is logged, searching stays
            // false and SearchFinished is not raised.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift))
                return;

            searching = true;

            LogString(Localization.Strings.SearchingForAxisDevices.Localize());

            // BeginSearch returns at once; all results come back later through the Discovery event
            // handlers.
            Task t = new Task(new Action(searchForDevices));
            t.Start();
        }

        void d_SearchComplete(object sender, SearchCompleteEventArgs e)
        {
            string msg = Localization.Strings.SearchingForAxisDevicesDone.Localize(DiscoveredDevices.Count);

            LogString(msg);

            Events.OnEvent(SearchFinished, this, new SearchFinishedEventArgs()
            {
                DiscoveredDevices = DiscoveredDevices,
            });

            searching = false;
        }

        void d_DeviceAdded(object sender, DeviceAddedEventArgs e)
        {
            // The match is case-insensitive, so "AXIS" and "Axis" both pass; every other
            // manufacturer is ignored.
            if (e.Device.ManufacturerName.ToLower().Contains("axis"))
            {
                // Only the first root host address is recorded, even if the device reports
                // several.
                string ip = e.Device.RootHostAddresses[0].ToString();
                string name = e.Device.FriendlyName;
                string model = e.Device.ModelName;
                string serial = e.Device.SerialNumber;

                LogString(Localization.Strings.DiscoveredDevice.Localize(ip, serial));

                LogLine("IP: " + ip + ", Model: " + model + ", Name: " + name + ", Serial: " + serial);

                DiscoveredDevice device = new DiscoveredDevice()
                {
                    IpAddress = ip,
                    SerialNumber = serial,
                };

                DiscoveredDevices.RemoveAll(delegate(DiscoveredDevice discoveredDevice)
                {
                    return discoveredDevice.IpAddress == device.IpAddress || discoveredDevice.SerialNumber == device.SerialNumber;
                });

                DiscoveredDevices.Add(device);

                Events.OnEvent(DeviceDiscovered, this, new DeviceDiscoveredEventArgs()
                {
                    Device = device,
                });
            }
        }

        private void LogString(string LogString)
        {
            if (Logging != null)
                Logging.Log(evdaro.Logging.LogTypes.System, LogString, null);
        }

        private void LogLine(string LogString)
        {
            if (Logging != null)
                Logging.LogLine(LogString);
        }

        void searchForDevices()
        {
            // Both handlers are attached before Start, so no results are missed. IPvBoth searches
            // over IPv4 and IPv6.
            Discovery d = new Discovery(null, AddressFamilyFlags.IPvBoth, false);
            d.SearchComplete += new SearchCompleteEventHandler(d_SearchComplete);
            d.DeviceAdded += new DeviceAddedEventHandler(d_DeviceAdded);
            d.Start();
        }

        /// <summary>
        /// The Windows IP Helper call returns 0 on success, fills pMacAddr and sets PhyAddrLen to
        /// the number of bytes written.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

        /// <summary>
        /// Returns the MAC address as 12 uppercase hex digits, for example "00408C123456". If the
        /// first resolved IPv4 address fails, the numeric result code is returned as text instead.
        /// Returns null when the name resolves to no IPv4 addresses.
        /// </summary>
        public string GetMACAddressFromARP(string hostNameOrAddress)
        {
            IPAddress[] ips = Dns.GetHostAddresses(hostNameOrAddress);
            // Only the first IPv4 address is ever tried, because both branches return.
            foreach(IPAddress ip in ips)
            {
                if (ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    continue;
                byte[] AbMacAddr = new byte[6]; // 48 bits is 6 bytes
                uint PhyAddrLen = (uint)AbMacAddr.Length; // Default to length of buffer

                // ip.Address packs the IPv4 address into an integer in network byte order. A
                // source of 0 lets Windows choose the interface.
                int dwRetVal = SendARP((int)ip.Address, 0, AbMacAddr, ref PhyAddrLen);
                if (dwRetVal == 0)
                {
                    StringBuilder sMacAddrress = new StringBuilder();
                    for (int i = 0; i < AbMacAddr.Length; i++)
                        sMacAddrress.AppendFormat("{0:x2}", AbMacAddr[i]);
                    return sMacAddrress.ToString().ToUpper();
                }
                else
                {
                    return dwRetVal.ToString();
                }
            }

            return null;
        }
    }

    public class DeviceDiscoveredEventArgs : EventArgs
    {
        private DiscoveredDevice device;
        public DiscoveredDevice Device { get { return device; } set { device = value; } }
    }

    public class SearchFinishedEventArgs : EventArgs
    {
        private List<DiscoveredDevice> devices;
        public List<DiscoveredDevice> DiscoveredDevices { get { return devices; } set { devices = value; } }
    }

    public class DiscoveredDevice
    {
        private string ipAddress;
        public string IpAddress { get { return ipAddress; } set { ipAddress = value; } }
        private string serialNumber;
        public string SerialNumber { get { return serialNumber; } set { serialNumber = value; } }

        public override string ToString()
        {
            return ipAddress + ", " + SerialNumber;
        }
    }
}

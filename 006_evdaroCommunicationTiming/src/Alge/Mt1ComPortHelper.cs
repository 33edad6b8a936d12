/*
 * Finds the COM port name of one kind of USB serial device by reading the Windows registry under
 * HKEY_LOCAL_MACHINE. A quick presence check scans the numbered values under the usbser service's
 * Enum key for a hardware id fragment. Only if that check succeeds does GetMT1ComPort build two
 * lists and intersect them: the COM ports currently mapped to USBSER devices in the serial device
 * map, and the PortName values recorded for one USB hardware id under the Enum\USB tree. All
 * members are static and keep no state, so every call reads the registry again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace evdaro.Communication.Timing.Alge
{
    public static class Mt1ComPortHelper
    {
        /// <summary>
        /// Walks the key path one level at a time. OpenSubKey returns null for a missing key, so a
        /// missing level before Enum throws on the next chained call. IsAnyMT1Connected's catch
        /// turns that exception into false.
        /// </summary>
        private static RegistryKey GetUsbSerEnumKey()
        {
            return Registry.LocalMachine.OpenSubKey("SYSTEM")
                               .OpenSubKey("CurrentControlSet")
                               .OpenSubKey("Services")
                               .OpenSubKey("usbser")
                               .OpenSubKey("Enum");
        }

        private const string c_strVID_PID_MT1 = "VID_0CA4";
        private const string c_strPID_MT1 = "PID_0001";
        private const string c_strVendorID_MT1 = "VID_0C4A&PID_0001";
        private const string c_strSystem = "SYSTEM";
        private const string c_strCurrentControlSet = "CurrentControlSet";
        private const string c_strServices = "Services";
        private const string c_strUsbSer = "usbser";
        /// <summary>
        /// Returns true as soon as one value whose name parses as an integer holds a non-empty
        /// string containing the VID fragment. Values whose names are not integers are skipped
        /// without being read.
        /// </summary>
        public static bool IsAnyMT1Connected()
        {
            string[] strValueNames = null;
            int i = 0;
            try
            {
                RegistryKey regKey = GetUsbSerEnumKey();
                if (regKey != null)
                {
                    strValueNames = regKey.GetValueNames();
                    for (i = 0; i < strValueNames.Length; i++)
                    {
                        string strValueName = strValueNames[i];
                        int intValue;
                        if (int.TryParse(strValueName, out intValue))
                        {
                            // The cast throws if a numbered value is not a string. The empty catch
                            // then ends the whole scan with false, even when a later value would
                            // have matched.
                            string strValue = (string)regKey.GetValue(strValueName);
                            if (!string.IsNullOrEmpty(strValue)
                                && strValue.Contains(c_strVID_PID_MT1))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
            // Reached when the key is missing, when no numbered value matches, or when an
            // exception was swallowed above.
            return false;
        }

        private const string c_strUsb = "USB";
        private const string c_strEnum = "Enum";
        private const string c_strHardware = "HARDWARE";
        private const string c_strDeviceMap = "DEVICEMAP";
        private const string c_strSerialComm = "SERIALCOMM";
        private const string c_str0000 = "0000";
        private const string c_strDevParams = "Device Parameters";
        private const string c_strPortName = "PortName";
        private const string c_strVendorIDUsb_MT1 = @"USB\VID_0C4A&PID_0001";

        /// <summary>
        /// Returns the first installed port, in the order GetAllInstalledComPorts lists them, that
        /// is also a connected port. Example: installed {COM5, COM7} and connected {COM3, COM7}
        /// give COM7. Returns string.Empty when the presence check fails or no port is in both
        /// lists. The two list methods are not inside a try, so registry errors raised by them
        /// reach the caller.
        /// </summary>
        public static string GetMT1ComPort()
        {
            if (IsAnyMT1Connected())
            {
                List<string> connectedPorts = GetAllConnectedComPorts();
                List<string> installedPorts = GetAllInstalledComPorts();
                foreach (string installedPort in installedPorts)
                {
                    // List.Contains uses ordinary string equality, so names must match exactly,
                    // including case.
                    if (connectedPorts.Contains(installedPort))
                        return installedPort;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Keeps only values whose name contains USBSER in upper case and whose data is a string
        /// containing COM, so ports of other serial drivers are left out. The list follows the
        /// order of GetValueNames. A missing SERIALCOMM key gives an empty list, but a missing
        /// HARDWARE or DEVICEMAP key throws on the chained call.
        /// </summary>
        public static List<string> GetAllConnectedComPorts()
        {
            RegistryKey rkSerialComm = Registry.LocalMachine.OpenSubKey("HARDWARE")
                                                 .OpenSubKey("DEVICEMAP")
                                                 .OpenSubKey("SERIALCOMM");
            List<string> connectedPorts = new List<string>();
            if (rkSerialComm != null)
            {
                string[] strValueNames = rkSerialComm.GetValueNames();
                foreach (string strValueName in strValueNames)
                {
                    if (strValueName.Contains("USBSER"))
                    {
                        string strValue = rkSerialComm.GetValue(strValueName) as string;
                        // Skips a matching value that is not a string.
                        if (strValue != null && strValue.Contains("COM"))
                        {
                            connectedPorts.Add(strValue);
                        }
                    }
                }
            }
            return connectedPorts;
        }

        /// <summary>
        /// Collects the port names that the registry records for each instance subkey under the
        /// matching hardware id key. These can include instances that are not in the serial device
        /// map, which is why GetMT1ComPort intersects the two lists.
        /// </summary>
        public static List<string> GetAllInstalledComPorts()
        {
            List<string> installedPorts = new List<string>();
            RegistryKey rkEnum = Registry.LocalMachine.OpenSubKey("SYSTEM")
                                           .OpenSubKey("CurrentControlSet")
                                           .OpenSubKey("Enum")
                                           .OpenSubKey("USB");
            string[] subKeys = rkEnum.GetSubKeyNames();
            foreach (string subKey in subKeys)
            {
                // Case-insensitive match on the hardware id subkey name.
                if (subKey.Equals(c_strVendorID_MT1, StringComparison.OrdinalIgnoreCase))
                {
                    string[] subKeys2 = rkEnum.OpenSubKey(subKey).GetSubKeyNames();
                    foreach (string subKey2 in subKeys2)
                    {
                        // An instance without a Device Parameters key adds nothing. A matching
                        // port value that is not a string makes the cast on the next lines throw.
                        RegistryKey rkDevParams = rkEnum.OpenSubKey(subKey)
                                                     .OpenSubKey(subKey2)
                                                     .OpenSubKey("Device Parameters");
                        if (rkDevParams != null)
                        {
                            string[] valueNames = rkDevParams.GetValueNames();
                            foreach (string valueName in valueNames)
                            {
                                if (valueName.Contains("PortName"))
                                {
                                    string comPort = (string)rkDevParams.GetValue(valueName);
                                    installedPorts.Add(comPort);
                                    // Stops at the first value name containing PortName, so each
                                    // instance contributes at most one port.
                                    break;
                                }
                            }
                        }

                    }
                }
            }
            return installedPorts;
        }
    }
}

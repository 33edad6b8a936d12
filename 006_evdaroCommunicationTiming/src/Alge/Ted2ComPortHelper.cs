using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// TED2 com port helper
	/// </summary>
	public static class Ted2ComPortHelper
	{
		const string VID = "VID_0CA4";
		const string PID = "PID_0001";
		const string TED = "VID_0C4A&PID_0001";
		const string SYSTEM = "SYSTEM";
		const string CurrentControlSet = "CurrentControlSet";
		const string Services = "Services";
		const string usbser = "usbser";
		const string USB = "USB";
		const string Enum = "Enum";
		const string HARDWARE = "HARDWARE";
		const string DEVICEMAP = "DEVICEMAP";
		const string SERIALCOMM = "SERIALCOMM";
		const string DefaultInstance = "0000";
		const string DeviceParameters = "Device Parameters";
		const string PortName = "PortName";

		const string TEDVID = @"USB\VID_0C4A&PID_0003";

		/// <summary>
		/// Get registry node
		/// </summary>
		/// <returns>node</returns>
		private static RegistryKey Key1()
		{
			// Each OpenSubKey returns null for a missing key, and the next call in the chain then
			// throws instead of returning null.
			return Registry.LocalMachine.OpenSubKey(SYSTEM).OpenSubKey(CurrentControlSet).OpenSubKey(Services).OpenSubKey(usbser).OpenSubKey(Enum);
		}

		/// <summary>
		/// Check if any TED2 is connected
		/// </summary>
		/// <returns>connected</returns>
		public static bool IsAnyTED2Connected()
		{
			// Any registry failure, including a missing key in the chain, is swallowed and
			// reported as not connected.
			try
			{
				RegistryKey key1 = Key1();

				if (key1 != null)
				{
					string[] keyValues = key1.GetValueNames();

					for (int i = 0; i < keyValues.Length; i++)
					{
						string nr = keyValues[i];

						int a;
						// Only numbered value names are checked; values such as the count entry
						// are skipped.
						if (int.TryParse(nr, out a))
						{
							string enumPath = (string)key1.GetValue(nr);

							if (!string.IsNullOrEmpty(enumPath))
							{
								// Matches the instance path text against the TED constant, which
								// differs from the VID and PID constants.
								if (enumPath.Contains(TED))
								{
									return true;
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return false;
		}
		

		/// <summary>
		/// Get com port device is connected with
		/// </summary>
		/// <returns>com port</returns>
		public static string GetTED2ComPort()
		{
			// Returns the first installed port that also appears among the connected USBSER ports,
			// or an empty string when none match or nothing is found.
			if (IsAnyTED2Connected())
			{
				// Welche Geräte warenb wirklich angeschlossen

				List<string> ConnectedDevices = GetAllConnectedComPorts();

				// Welche USB Ports sind beim letzten PC-Start initialisiert worden

				List<string> installedPorts = GetAllInstalledComPorts();
				foreach (string port in installedPorts)
				{
					if (ConnectedDevices.Contains(port))
					{
						return port;
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns a List of all Com Ports, that are currently attached
		/// </summary>
		/// <returns>list of ports</returns>
		public static List<string> GetAllConnectedComPorts()
		{
			// Throws if HARDWARE or DEVICEMAP is missing; only a missing SERIALCOMM yields an
			// empty list.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(HARDWARE).OpenSubKey(DEVICEMAP).OpenSubKey(SERIALCOMM);

			List<string> allConnectedComPorts = new List<string>();

			if (key != null)
			{
				foreach (string s in key.GetValueNames())
				{
					if (s.ToUpperInvariant().Contains("USBSER"))
					{
						string registryValue = key.GetValue(s) as string;

						// Skips a matching value that is empty or not a string.
						if (!string.IsNullOrEmpty(registryValue))
						{
							allConnectedComPorts.Add(registryValue);
						}
					}
				}
			}

			return allConnectedComPorts;
		}

		/// <summary>
		/// Returns a list of all installed com ports
		/// </summary>
		/// <returns>list of ports</returns>
		public static List<string> GetAllInstalledComPorts()
		{
			List<string> result = new List<string>();

			// Nothing here catches exceptions, so a missing key in the chain throws to the caller.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(SYSTEM).OpenSubKey(CurrentControlSet).OpenSubKey(Enum).OpenSubKey(USB);

			string[] SubDeviceKeyNames = rk.GetSubKeyNames();

			foreach (string SubDeviceKeyName in SubDeviceKeyNames)
			{
				if (SubDeviceKeyName.Equals(TED, StringComparison.OrdinalIgnoreCase))
				{
					string[] DevicKeyNames = rk.OpenSubKey(SubDeviceKeyName).GetSubKeyNames();

					foreach (string DeviceKeyName in DevicKeyNames)
					{
						RegistryKey DeviceKey = rk.OpenSubKey(SubDeviceKeyName).OpenSubKey(DeviceKeyName).OpenSubKey(DeviceParameters);

						if (DeviceKey != null)
						{
							foreach (string s in DeviceKey.GetValueNames())
							{
								if (s.Contains("PortName"))
								{
									result.Add((string)DeviceKey.GetValue(s));
									// Only the first value whose name contains PortName is taken
									// for each device instance.
									break;
								}
							}
						}
					}
				}
			}
			return result;
		} 

	}
}

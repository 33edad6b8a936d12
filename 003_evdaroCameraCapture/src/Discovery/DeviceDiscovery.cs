using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using evdaro.CameraCapture.Localization;
using evdaro.Extensions;
using evdaro.Logging;
using evdaro.CameraCapture.Discovery.UniversalScanner;

namespace evdaro.CameraCapture.Discovery;

/// <summary>
/// Class to discover IP-based cameras
/// </summary>
public class DeviceDiscovery
{
	private event EventHandler<SearchFinishedEventArgs> _searchFinished;

	/// <summary>
	/// Raises when search is finished
	/// </summary>
	public event EventHandler<SearchFinishedEventArgs> SearchFinished
	{
		add
		{
			// Compare-and-swap loop: if another thread changed the delegate between the read and
			// the swap, retry with the new value so that no subscription is lost.
			EventHandler<SearchFinishedEventArgs> searchFinished = _searchFinished;
			EventHandler<SearchFinishedEventArgs> eventHandler;
			do
			{
				eventHandler = searchFinished;
				EventHandler<SearchFinishedEventArgs> value2 = (EventHandler<SearchFinishedEventArgs>)Delegate.Combine(eventHandler, value);
				searchFinished = Interlocked.CompareExchange(ref _searchFinished, value2, eventHandler);
			}
			while (searchFinished != eventHandler);
		}
		remove
		{
			EventHandler<SearchFinishedEventArgs> searchFinished = _searchFinished;
			EventHandler<SearchFinishedEventArgs> eventHandler;
			do
			{
				eventHandler = searchFinished;
				EventHandler<SearchFinishedEventArgs> value2 = (EventHandler<SearchFinishedEventArgs>)Delegate.Remove(eventHandler, value);
				searchFinished = Interlocked.CompareExchange(ref _searchFinished, value2, eventHandler);
			}
			while (searchFinished != eventHandler);
		}
	}

	private event EventHandler<DeviceDiscoveredEventArgs> _deviceDiscovered;

	/// <summary>
	/// Raises when a device is discovered
	/// </summary>
	public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered
	{
		add
		{
			// Same lock-free compare-and-swap pattern as SearchFinished, so concurrent add and
			// remove calls never drop a handler.
			EventHandler<DeviceDiscoveredEventArgs> deviceDiscovered = _deviceDiscovered;
			EventHandler<DeviceDiscoveredEventArgs> eventHandler;
			do
			{
				eventHandler = deviceDiscovered;
				EventHandler<DeviceDiscoveredEventArgs> value2 = (EventHandler<DeviceDiscoveredEventArgs>)Delegate.Combine(eventHandler, value);
				deviceDiscovered = Interlocked.CompareExchange(ref _deviceDiscovered, value2, eventHandler);
			}
			while (deviceDiscovered != eventHandler);
		}
		remove
		{
			EventHandler<DeviceDiscoveredEventArgs> deviceDiscovered = _deviceDiscovered;
			EventHandler<DeviceDiscoveredEventArgs> eventHandler;
			do
			{
				eventHandler = deviceDiscovered;
				EventHandler<DeviceDiscoveredEventArgs> value2 = (EventHandler<DeviceDiscoveredEventArgs>)Delegate.Remove(eventHandler, value);
				deviceDiscovered = Interlocked.CompareExchange(ref _deviceDiscovered, value2, eventHandler);
			}
			while (deviceDiscovered != eventHandler);
		}
	}

	/// <summary>
	/// Holds a list of discovered devices
	/// </summary>
	public List<DiscoveredDevice> DiscoveredDevices { get; set; }

	private DeviceDiscovery()
	{
		DiscoveredDevices = new List<DiscoveredDevice>();
	}

	private static DeviceDiscovery _instance;

	/// <summary>
	/// Gets an instance of the <see cref="DeviceDiscovery"/> class.
	/// </summary>
	public static DeviceDiscovery Instance
	{
		get
		{
			// Created on first access and reused for every later call.
			_instance = _instance ?? new DeviceDiscovery();
			return _instance;
		}
	}

	private DateTimeOffset LastScan;
	private bool Running;
	private ScanEngine[] scanners;
	private Task searchTask;

	/// <summary>
	/// Begins the searching for devices.
	/// </summary>
	/// <remarks>
	/// Use DiscoveredDevices to return a list of devices discovered.
	/// </remarks>
	public void BeginSearch()
	{
		// Calls within five seconds of the previous start are ignored. LastScan starts at
		// DateTimeOffset.MinValue, so the first call always passes.
		if (DateTimeOffset.Now.Subtract(LastScan).TotalSeconds < 5) return;

		LastScan = DateTimeOffset.Now;
		Running = true;
		Log(LogTypes.None, Strings.StartedSearchingForCameras);
		// Scanners are created once and reused by every later search. ProtocolScanner is given
		// this finder.
		scanners ??= [new BroadcastScanner(), new DSCScanner(), new ProtocolScanner(this)];
		// Only one background task runs at a time. A call while it is running still updates
		// LastScan but starts nothing new.
		if(searchTask == null)
		{
			searchTask = new Task(SearchCameras);
			searchTask.Start();
		}
	}

    /// <summary>
    /// Terminates a search if one is in progress.
    /// </summary>
    private void EndSearch()
    {
        if (!Running) return;
        foreach (var item in scanners)
            item.Dispose();
        Running = false;
    }


	/// <summary>
	/// Raises the <see cref="DeviceDiscovered"/> event.
	/// </summary>
	/// <param name="scanner">The scanner object that found the device.</param>
	/// <param name="device">The discovered device object.</param>
	internal void OnDeviceDiscovered(ScanEngine scanner, DiscoveredDevice device)
	{
		// An entry matches on either IP or MAC. Replacing it moves the device to the end of the
		// list. When nothing matches, Remove(null) just returns false.
		var existingDevice = DiscoveredDevices.FirstOrDefault(a => a.IpAddress == device.IpAddress || a.MacAddress == device.MacAddress);
		//remove the existing device
		DiscoveredDevices.Remove(existingDevice);
		//Add the device
		DiscoveredDevices.Add(device);
		// Only new devices are logged as found, but every report is debug-logged and raises the
		// event.
		if (existingDevice == null)
			Log(LogTypes.None, Strings.CameraFound.Format(device.Manufacturer, device.Model, device.IpAddress, device.MacAddress));

		Debug("Discovered: Address " + device.IpAddress + ", model:" + device.Model + ", manufacturer:" + device.Manufacturer + ", serial:" +
				 device.MacAddress);

		// Handlers run synchronously on the thread that reported the device.
		_deviceDiscovered?.Invoke(this, new DeviceDiscoveredEventArgs() { Device = device });
	}

    /// <summary>
    /// Logs the message.
    /// </summary>
    /// <param name="type">The log type</param>
    /// <param name="message">The message to log</param>
    internal void Log(LogTypes type, string message)
    {
        // Does nothing when no default logger is set.
        Logging.Logging.Default?.Log(type, message);
    }

    /// <summary>
    /// Logs a debug message.
    /// </summary>
    /// <param name="message">Message to log</param>
    private void Debug(string message)
    {
        Logging.Logging.Default?.WriteLine(message, LogTypes.None, true);
    }

    [DllImport("iphlpapi.dll", ExactSpelling = true)]
	private static extern int SendARP(int DestIP, int SrcIP, [Out] byte[] pMacAddr, ref uint PhyAddrLen);

	/// <summary>
	/// Gets the MAC addres of a device
	/// </summary>
	/// <param name="hostNameOrAddress">The IP address of the device to search for.</param>
	/// <returns>Hardware MAC address, the ARP error code if the lookup failed, or null if the host could not be resolved.</returns>
	/// <remarks> Hardware MAC addresses are not routable through a network. Only the local subnet will be searched using ARP</remarks>
	public string GetMACAddressFromARP(string hostNameOrAddress)
	{
		var hostAddresses = Dns.GetHostAddresses(hostNameOrAddress);
		// Only the first resolved IPv4 address is queried.
		var dest = hostAddresses.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
		if (dest == null)
		{
			return null;
		}

		var macAddr = new byte[6];
		uint macAddrLen = (uint)macAddr.Length;
		// A source address of 0 lets the system choose the interface to send from.
		int result = SendARP((int)dest.Address, 0, macAddr, ref macAddrLen);
		// A failed lookup returns the error code as a decimal string in place of a MAC.
		if(result != 0) return result.ToString();

		var str = new StringBuilder();
		// All six bytes are formatted. For example, 00 1A 2B 3C 4D 5E gives "001A2B3C4D5E".
		for (int i = 0; i < macAddr.Length; i++)
		{
			str.AppendFormat("{0:x2}", macAddr[i]);
		}

		return str.ToString().ToUpper();
	}

    /// <summary>
    /// Performs the member method to search cameras.
    /// </summary>
    private void SearchCameras()
    {
        try
        {
            foreach (var item in scanners)
                item.scan();
        }
        catch (Exception ex)
        {
            Log(LogTypes.None, ex.Message);
        }
        finally
        {
            // The scanners stay open: the next BeginSearch reuses them.
            Running = false;
            // Clearing the task lets the next BeginSearch start a new one.
            searchTask = null;
            _searchFinished?.Invoke(this, new SearchFinishedEventArgs() { DiscoveredDevices = DiscoveredDevices });
        }
	}
}

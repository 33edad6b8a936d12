using evdaro.CameraCapture.Discovery;
using System;

namespace evdaro.CameraCapture.Discovery;

/// <summary>
/// Event arguments for a discovered device
/// </summary>
public class DeviceDiscoveredEventArgs : EventArgs
{
	/// <summary>
	/// Set to the reported device when DeviceDiscovered is raised.
	/// </summary>
	private DiscoveredDevice _device;

	/// <summary>
	/// Gets or sets the device
	/// </summary>
	public DiscoveredDevice Device
	{
		get
		{
			return _device;
		}
		set
		{
			_device = value;
		}
	}
}

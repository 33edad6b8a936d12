using System;
using System.Collections.Generic;

namespace evdaro.CameraCapture.Discovery;

/// <summary>
/// Event arguments for a finished search
/// </summary>
public class SearchFinishedEventArgs : EventArgs
{
	/// <summary>
	/// The list reference is stored as given, so later changes to it show through.
	/// </summary>
	private List<DiscoveredDevice> _devices;

	/// <summary>
	/// Gets or sets the discovered devices
	/// </summary>
	public List<DiscoveredDevice> DiscoveredDevices
	{
		get
		{
			return _devices;
		}
		set
		{
			_devices = value;
		}
	}
}

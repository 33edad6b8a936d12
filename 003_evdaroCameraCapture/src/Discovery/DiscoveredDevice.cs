namespace evdaro.CameraCapture.Discovery;

/// <summary>
/// Holds discovered device info
/// </summary>
public class DiscoveredDevice
{
	private string _manufacturer;

	/// <summary>
	/// Gets or sets the manufacturer.
	/// </summary>
	/// <value>
	/// The manufacturer.
	/// </value>
	public string Manufacturer
	{
		get
		{
			return _manufacturer;
		}
		set
		{
			_manufacturer = value;
		}
	}

	private string _model;

	/// <summary>
	/// Gets or sets the model.
	/// </summary>
	/// <value>
	/// The model.
	/// </value>
	public string Model
	{
		get
		{
			return _model;
		}
		set
		{
			_model = value;
		}
	}

	/// <summary>
	/// IpAddress and MacAddress are matched as plain strings when replacing list entries, so
	/// differently formatted values never match.
	/// </summary>
	private string _ipAddress;

	/// <summary>
	/// Gets or sets the ip address.
	/// </summary>
	/// <value>
	/// The ip address.
	/// </value>
	public string IpAddress
	{
		get
		{
			return _ipAddress;
		}
		set
		{
			_ipAddress = value;
		}
	}

	private string _macAddress;

	/// <summary>
	/// Gets or sets the hardware MAC address
	/// </summary>
	/// <value>
	/// The MAC address.
	/// </value>
	public string MacAddress
	{
		get
		{
			return _macAddress;
		}
		set
		{
			_macAddress = value;
		}
	}

	/// <summary>
	/// Returns a <see cref="System.String" /> that represents this instance.
	/// </summary>
	/// <returns>
	/// A <see cref="System.String" /> that represents this instance.
	/// </returns>
	public override string ToString()
	{
		return IpAddress + " " + MacAddress;
	}
}

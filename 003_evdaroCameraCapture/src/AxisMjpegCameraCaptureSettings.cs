using System;
using System.Net;

namespace evdaro.CameraCapture
{
	/// <summary>
	/// Specification for cameras implementing motion JPEG protocol.
	/// Protocol has been used by several cameras over the years,
	/// including Axis cameras.
	/// </summary>
	[Serializable]
	public class AxisMjpegCameraCaptureSettings : CameraCaptureSettings
	{
		private String host = "";

		/// <summary>
		/// The url where the MJPEG stream is obtained from.
		/// </summary>
		public String Url
		{
			// IPv6 literals must be put in brackets before a port or path can follow them in a
			// URL.
			get
			{
				String host = Host;
				IPAddress ipAddress;
				if (IPAddress.TryParse(host, out ipAddress) &&
							ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
					host = "[" + host + "]";
				return new Uri(new Uri("http://" + host), "/axis-cgi/mjpg/video.cgi").ToString();
			}
		}

		public String Host
		{
			get { return host; }
			// The host is normalised on assignment, so the value read back may differ from the one
			// set.
			set { host = GetHostFromFuzzyHost(value); }
		}

		/// <summary>
		/// Valid username for logging in to the camera
		/// </summary>
		public string Username { get; set; } = "root";

		/// <summary>
		/// Valid password for logging in to the camera
		/// </summary>
		public string Password { get; set; } = "system";

		/// <summary>
		/// User agent string to present to eventual webcam
		/// </summary>
		public string UserAgent { get; set; }

		/// <summary>
		/// Time in milliseconds to wait for responses or data.
		/// </summary>
		public int TimeoutMilliseconds { get; set; }

		/// <summary>
		/// Any proxy server specified in the web browser configuration will
		/// take precedence over other settings. This setting will also use
		/// the username or password of the logged in user when authenticating
		/// on the proxy server. 
		/// This is best suited for intranet applications if the same user
		/// can log in on all computers using the application.
		/// </summary>
		public bool UseProxyFromBrowser { get; set; }

		/// <summary>
		/// The host (and port) of a text that may be a whole address, e.g. "http://10.0.0.5/" gives
		/// "10.0.0.5"; text that is no address is kept.
		/// </summary>
		private static String GetHostFromFuzzyHost(String text)
		{
			Uri uri;
			text = text?.Trim();
			if (String.IsNullOrEmpty(text) || !Uri.TryCreate(text.Contains("://") ? text : "http://" + text, UriKind.Absolute, out uri))
				return text;
			return uri.IsDefaultPort ? uri.DnsSafeHost : uri.Authority;
		}

		public AxisMjpegCameraCaptureSettings()
		{
			Host = "127.0.0.1";
			TimeoutMilliseconds = 5 * 1000; // default: 5s.
			UserAgent = "Mozilla/5.0";
			UseProxyFromBrowser = false;
		}

		public override String ToString()
		{
			return Host;
		}

		public string Name
		{
			get
			{
				return Url;
			}
		}

		public String SettingsUrl
		{
			get
			{
				String url = @"http://";
				String host = Host;
				IPAddress ipAddress;
				if (IPAddress.TryParse(host, out ipAddress) &&
							   ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
					host = "[" + host + "]";
				url += host;
				return url;
			}
		}

		/// <summary>
		/// Puts username and password in clear text inside the URL.
		/// </summary>
		public String SettingsUrlWithCredentials
		{
			get
			{
				String url = @"http://";
				if (!String.IsNullOrEmpty(Username))
					url += Username + ":" + Password + "@";
				String host = Host;
				IPAddress ipAddress;
				if (IPAddress.TryParse(host, out ipAddress) &&
					   ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
					host = "[" + host + "]";
				url += host;
				return url;
			}
		}
	}
}

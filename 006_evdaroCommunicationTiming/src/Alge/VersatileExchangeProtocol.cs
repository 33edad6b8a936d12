using System;
using System.Xml.Linq;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge
{
	/// <summary>
	/// VersatileExchangeProtocol
	/// </summary>
	public class VersatileExchangeProtocol
	{
		private string application="";
		private string protocolVersion="2.8";

		/// <summary>
		/// constructor
		/// </summary>
		public VersatileExchangeProtocol()
		{
            // Keeps the same defaults as the field initializers.
            application = "";
            protocolVersion = "2.8";
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="application">application name</param>
		/// <param name="version">application version</param>
		public VersatileExchangeProtocol(string application, string version)
		{
            this.application = "";
            protocolVersion = "2.8";
			this.application = application;
		}

		/// <summary>
		/// Get data XML for channel trigger
		/// </summary>
		/// <param name="channel">timing channel</param>
		/// <param name="time">time of day</param>
		/// <param name="bib">bib</param>
		/// <param name="runtime">runtime</param>
		/// <returns>xml</returns>
		public string GetChannelFragment(string channel, Time time, string bib=null, Time runtime=null)
		{
			XElement channelFragment = GetDefaultFragment("TIME");
			channelFragment.Add(new XAttribute("Channel", channel));
			// Written with the Time value's string form.
			channelFragment.Add(new XAttribute("Time", time));
			if (!string.IsNullOrEmpty(bib))
			{
				channelFragment.Add(new XAttribute("Bib", bib));
			}

			// Omitted when it is null or not positive.
			if (runtime != null && runtime.Value > 0)
			{
 				channelFragment.Add(new XAttribute("Runtime", runtime));
			
			}

			return channelFragment.ToString();
		}

		/// <summary>
		/// Get Fragment preinitialized with name, date, applicaion and version
		/// </summary>
		/// <param name="name">fragment name</param>
		/// <returns>fragment</returns>
		public XElement GetDefaultFragment(string name)
		{
			// The sent timestamp uses local time without a zone.
			return new XElement(name, new XAttribute("Application", application), new XAttribute("Protocol", protocolVersion), new XAttribute("Sent", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")));
		}


	}
}

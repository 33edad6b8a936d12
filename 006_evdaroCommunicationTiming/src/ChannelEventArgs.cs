using System;

namespace evdaro.Communication.Timing
{
	/// <summary>
	/// Event data for one passing on a timing channel, carrying the raw line, bib, time and edge
	/// flag together.
	/// </summary>
	public class ChannelEventArgs : EventArgs
	{

		private int bibInteger;
		private string bibPrefix = "";
		private string channel;
		private ChannelTypes channelType;
		private evdaro.Competition.Time time;
		private int group;
		private bool flanke;
		private evdaro.Competition.Time runtime;
		private string line;


		/// <summary>
		/// Erfasste Startnummer
		/// </summary>
		public string Bib
		{
			get { return bib; }
			set
			{
				// Setting Bib always reparses it, so BibInteger and BibPrefix follow the string
				// unless assigned afterwards.
				bib = value;
				int intBib;
				string prefix;
				TimingEvents.ParseBib(bib, out intBib, out prefix);
				this.BibInteger = intBib;
				this.BibPrefix = prefix;
			}
		}

		private string bib = "";
		/// <summary>
		/// Startnummer in ganzzahliger Form
		/// </summary>
		public int BibInteger
		{
			get { return bibInteger; }
			set { bibInteger = value; }
		}

		/// <summary>
		/// Prefix für die Starnummer, z.B. 'B' für Bogenschnütze
		/// </summary>
		public string BibPrefix
		{
			get { return bibPrefix; }
			set { bibPrefix = value; }
		}

		/// <summary>
		/// Das Gerät, welchem der Kanal zugwiesen ist
		/// </summary>
		public string Channel
		{
			get { return channel; }
			set { channel = value; }
		}
		
		/// <summary>
		/// Zeiterfassungsverfahren
		/// </summary>
		public ChannelTypes ChannelType
		{
			get { return channelType; }
			set { channelType = value; }
		}
		
		/// <summary>
		/// Zeit der Durchfahrt
		/// </summary>
		public evdaro.Competition.Time Time
		{
			get { return time; }
			set { time = value; }
		}
		
		/// <summary>
		/// Erfasste Gruppe
		/// </summary>
		public int Group
		{
			get { return group; }
			set { group = value; }
		}

		/// <summary>
		/// true wenn es sich um eine fallende Flanke handelt.
		/// </summary>
		public bool Flanke
		{
			get { return flanke; }
			set { flanke = value; }
		}

		/// <summary>
		/// Zeit seit dem letzten Zeitstart
		/// </summary>
		public evdaro.Competition.Time Runtime
		{
			get { return runtime; }
			set { runtime = value; }
		}

		/// <summary>
		/// Die Roh-Zeitmeldung
		/// </summary>
		public string Line
		{
			get { return line; }
			set { line = value; }
		}

		/// <summary>
		/// An empty raw line, never null, for callers with nothing to pass.
		/// </summary>
		public ChannelEventArgs() : this ("")
		{
		}

		public ChannelEventArgs(string line)
		{
			this.Line = line;
			this.Flanke = false;
		}

		public ChannelEventArgs(string line, string bib) : this(line)
		{
			Bib = bib;
		}

		/// <summary>
		/// The int overload sets the parts directly after Bib, overwriting whatever ParseBib
		/// produced, so the prefix is always empty here.
		/// </summary>
		public ChannelEventArgs(string line, int bib) : this(line)
		{
			Bib = bib.ToString();
			this.bibInteger = bib;
			this.bibPrefix = "";
		}

		/// <summary>
		/// Copies only bib, channel, type and time, so Line stays null and Flanke false; the code
		/// and the stored-detection flag are dropped.
		/// </summary>
		public ChannelEventArgs(PassingEventArgs e)
		{
			this.Bib = e.Bib;
			this.Channel = e.Channel;
			this.ChannelType = e.ChannelType;
			this.Time = e.Time;
		}

		public override string ToString()
		{
			// Flanke is printed under the label "Back".
			return string.Format("ChannelEventArgs (Device: {0}, Bib: {1}, Time: {2}, Back: {3})", Channel, Bib, Time, Flanke);
		}
	}
}

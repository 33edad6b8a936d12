/*
 * Top-level event state: display texts plus one slot each for Multisport and Runs data. The
 * constructor sets neither slot, so both stay null until assigned; a new event is visible with
 * certificates off.
 */
using System;

namespace TimeNet.Packets {
	[System.Serializable]
	public class Event {
		public Event() {
			Visible = true;
			ShowCertificates = false;
		}
		public TimeNet.Packets.Multisport.Event Multisport {
			get;
			set;
		}
		
		public TimeNet.Packets.Runs.Event Runs {
			get;
			set;
		}

		public String Headline1 { get; set; }
		public String Headline2 { get; set; }
		public String Clock { get; set; }
		public String Message { get; set; }
		public String Name { get; set; }
		public String Location { get; set; }
		public String Url { get; set; }
	    public Boolean Visible { get; set; }
		public Boolean ShowCertificates { get; set; }
	}
}

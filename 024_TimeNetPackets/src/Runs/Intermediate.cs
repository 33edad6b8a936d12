/*
 * One intermediate for a competitor: its number plus run time, difference and rank as display
 * strings. The parameterless constructor leaves all values at their defaults and is what
 * XmlSerializer needs to create instances.
 */
using System;

namespace TimeNet.Packets.Runs {
	[System.Serializable]
	public class Intermediate {
		public int IntermediateNr { get; set; }
		public String Runtime { get; set; }
		public string Difftime { get; set; }
		public string Rank { get; set; }
		
		public Intermediate() {
		}
		
		public Intermediate( int intermediateNr, string runtime, string difftime, string rank) {
			IntermediateNr = intermediateNr;
			Runtime = runtime;
			Difftime = difftime;
			Rank = rank;
		}
	} 
}

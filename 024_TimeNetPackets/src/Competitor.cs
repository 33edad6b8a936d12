/*
 * Base row for competitor lists; rank, time, difference and the other fields are carried as
 * strings and not parsed here. IsCurrentCompetitor marks a row as the current competitor.
 */
using System;

namespace TimeNet.Packets {
	[System.Serializable]
	public class Competitor {
		public String Rank { get; set; }
		public String Bib { get; set; }
		public String Name { get; set; }
		public String Nation { get; set; }
		public String Time { get; set; }
		public String Diff { get; set; }
		public String Group { get; set; }
		public String Class { get; set; }
		public String Club { get; set; }
		public Boolean IsCurrentCompetitor { get; set; }

		public Competitor(){
		} 

	}
}

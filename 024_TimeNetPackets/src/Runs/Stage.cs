/*
 * The competitor currently staged in a runs event: identity fields, run times, total, rank,
 * difference and intermediates. Every string starts empty, numbers start at 0 and Intermediates
 * starts as an empty list; Stage(int) sets only Bib.
 */
using System;
using System.Collections.Generic;

namespace TimeNet.Packets.Runs {
	[System.Serializable]
	public class Stage {
		public int Bib = 0;
		public string Name = "";
		public string Nation = "";
		public string Class = "";
		public string Club = "";
		public string Team = "";
		public string Sex = "";
		public string Group = "";
		public int Year = 0;
		public string PreviousRun = "";
		public string CurrentRun = "";
		public string Total = "";
		public string Rank = "";
		public string Diff = "";
		public List<Intermediate> Intermediates { get; set; } = new List<Intermediate>();
	
		public Stage(){
		}
		
		public Stage(int bib){
			Bib = bib;
		}
	} 
}

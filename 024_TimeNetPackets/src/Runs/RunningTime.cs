/*
 * A competitor's running time with a one-line text summary; every string starts empty and Bib
 * starts at 0.
 */
using System;

namespace TimeNet.Packets.Runs {
	[System.Serializable]
	public class RunningTime {
		public int Bib { get; set; }
		public String Time { get; set; }
		public String Name { get; set; }
		public String Nation { get; set; }

		public String MostRecentIntermediate{ get;set; }
		
		public RunningTime() {
			Bib = 0;
			Time = "";
			Name = "";
			Nation = "";
			MostRecentIntermediate = "";
		}

		/// <summary>
		/// Starts with "Time - Bib", then adds the intermediate in parentheses, the name and the
		/// nation in parentheses, skipping any that are empty; e.g. Time "1:02.3", Bib 7, no
		/// intermediate, Name "Doe", Nation "SUI" gives "1:02.3 - 7 Doe (SUI)". Bib 0 is still
		/// printed.
		/// </summary>
		public String Summary {
			get{
				var sum = Time + " - " + Bib;
				
				if(string.IsNullOrEmpty(MostRecentIntermediate) == false){
					sum = sum + " (" + MostRecentIntermediate + ")";
				}
				
				if(string.IsNullOrEmpty(Name) == false){
					sum = sum + " " + Name;
				}

				if(string.IsNullOrEmpty(Nation) == false){
					sum = sum + " (" + Nation + ")";
				}
				
				return sum;
			}
		}

		/// <summary>
		/// Returns Time alone; the intermediate is not added.
		/// </summary>
		public String TimeAndIntString{
			get{
				return Time;
			}
		}
	} 
}

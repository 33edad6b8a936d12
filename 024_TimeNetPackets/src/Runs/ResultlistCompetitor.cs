/*
 * Runs result row adding current and previous run times, both starting as empty strings instead of
 * null.
 */
using System;

namespace TimeNet.Packets.Runs {
	[System.Serializable]
	public class ResultlistCompetitor : Competitor {
		public String CurrentRun { get; set; }
		public string PreviousRun { get; set; }
		public ResultlistCompetitor() {
			CurrentRun = "";
			PreviousRun = "";
		}
	} 
}

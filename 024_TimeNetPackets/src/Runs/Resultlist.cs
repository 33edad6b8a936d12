/*
 * Runs result list; Competitors starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace TimeNet.Packets.Runs {
	[System.Serializable]
	public class Resultlist {
		public List<ResultlistCompetitor> Competitors = new List<ResultlistCompetitor>();
	} 
}

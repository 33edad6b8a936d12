/*
 * Multisport result list; Competitors starts empty through its field initializer.
 */
using System;
using System.Collections.Generic;

namespace TimeNet.Packets.Multisport {
	[System.Serializable]
	public class Resultlist {
		public List<ResultlistCompetitor> Competitors = new List<ResultlistCompetitor>();
	} 
}

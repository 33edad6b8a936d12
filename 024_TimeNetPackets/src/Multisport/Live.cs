/*
 * Live multisport competitor rows; both the field initializer and the constructor create an empty
 * list.
 */
using System;
using System.Collections.Generic;

namespace TimeNet.Packets.Multisport {
	[System.Serializable]
	public class Live {
		public List<LiveCompetitor> Competitors = new List<LiveCompetitor>();
		
		public Live() {
			Competitors = new List<LiveCompetitor>();
		}
	} 
}

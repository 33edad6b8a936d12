/*
 * Holds PreFinishCompetitor rows; both the field initializer and the constructor create an empty
 * list.
 */
using System;
using System.Collections.Generic;

namespace TimeNet.Packets.Multisport {
	[System.Serializable]
	public class PreFinish {
		public List<PreFinishCompetitor> Competitors = new List<PreFinishCompetitor>();
		
		public PreFinish() {
			Competitors = new List<PreFinishCompetitor>();
		}
	} 
}

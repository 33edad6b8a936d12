/*
 * Adds nothing to Competitor; it gives PreFinish rows their own type.
 */
using System;

namespace TimeNet.Packets.Multisport {
	[System.Serializable]
	public class PreFinishCompetitor : Competitor {
		
	}
}

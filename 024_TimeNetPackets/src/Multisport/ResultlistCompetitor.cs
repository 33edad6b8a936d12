/*
 * Multisport result row: a Competitor plus whether it has finished.
 */
using System;

namespace TimeNet.Packets.Multisport {
	[System.Serializable]
	public class ResultlistCompetitor : Competitor {
		public Boolean IsFinished { get; set; }
	}
}

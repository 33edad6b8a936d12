/*
 * Competitor row for live lists, adding finish state and measurement point.
 */
using System;

namespace TimeNet.Packets.Multisport {
	[System.Serializable]
	public class LiveCompetitor : Competitor {
		public Boolean IsFinished { get; set; }
		public String MeasurementPoint { get; set; }
	}
}

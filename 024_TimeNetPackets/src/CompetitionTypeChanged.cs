/*
 * Message announcing the competition type and the Open flag, plus measurement point names when the
 * three-argument constructor is used; the other constructors leave MeasurementPoints null, and the
 * parameterless one leaves every field at its default.
 */
using System;
using System.Collections.Generic;

namespace TimeNet.Packets {
	[System.Serializable]
	public class CompetitionTypeChanged {	
		public CompetitionTypes CompetitionType;
		public Boolean Open;
		public List<string> MeasurementPoints;
		
		public enum CompetitionTypes {
			Runs,
			Multisport
		}
		
		public CompetitionTypeChanged() {
		}
		
		public CompetitionTypeChanged( CompetitionTypes competitionType, Boolean open) {
			CompetitionType = competitionType;
			Open = open;
		}
		
		public CompetitionTypeChanged( CompetitionTypes competitionType, Boolean open, List<string> measurementPoints) {
			CompetitionType = competitionType;
			MeasurementPoints = measurementPoints;
			Open = open;
		}
	}
}

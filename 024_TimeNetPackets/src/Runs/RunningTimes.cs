/*
 * Collection of RunningTime entries; Times starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace TimeNet.Packets.Runs {
	[System.Serializable]
	public class RunningTimes {
		public List<RunningTime> Times { get; set; }

		public RunningTimes() {
			Times = new List<RunningTime>();
		}
	} 
}

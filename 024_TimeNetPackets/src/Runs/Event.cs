/*
 * Runs event data: the staged competitor and the result list, both created empty by the
 * constructor.
 */
using System;

namespace TimeNet.Packets.Runs {
	[System.Serializable]
	public class Event {
		public Stage Staged { get; set; }
		public Resultlist Resultlist { get; set; }
		
		public Event() {
			Staged = new Stage();
			Resultlist = new Resultlist();
		}
	} 
}

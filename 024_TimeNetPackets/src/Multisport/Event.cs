/*
 * Multisport event data; the constructor creates an empty result list.
 */
using System;

namespace TimeNet.Packets.Multisport {
	[System.Serializable]
	public class Event {
		public Resultlist Resultlist { get; set; }
		
		public Event() {
			Resultlist = new Resultlist();
		}
	} 
}

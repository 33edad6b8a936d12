/*
 * Login data carried by an upload: user name, password and dongle serial number.
 */
using System;

namespace TimeNet.Packets {
	[System.Serializable]
	public class Credentials {
		public string Username {
			get;
			set;
		}
		
		public string Password {
			get;
			set;
		}
		
		public int DongleSerialNumber {
			get;
			set;
		}
	}
}

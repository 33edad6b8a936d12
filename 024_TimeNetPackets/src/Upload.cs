/*
 * Upload payload bundling credentials, event state, certificate XML and user CSS, the last two as
 * strings.
 */
using System;

namespace TimeNet.Packets {
	[System.Serializable]
	public class Upload {
		public Credentials Credentials {
			get;
			set;
		}
		
		public Event Event {
			get;
			set;
		}

		public String CertificateXml
		{
			get;
			set;
		}

		public String UserCss
		{
			get;
			set;
		}
	}
}

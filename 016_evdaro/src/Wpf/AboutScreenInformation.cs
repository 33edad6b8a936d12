/*
 * Plain settable values that the about dialogs read; their constructors fill in Assembly when it
 * is left null.
 */
using System;
using System.Reflection;

namespace evdaro.Wpf
{
	public class AboutScreenInformation
	{
		public string ApplicationName { get; set; }
        public Assembly Assembly { get; set; }
		public String Mail { get; set; }

        public string Licenses { get; set; }
	}
}

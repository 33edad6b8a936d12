/*
 * Pairs a camera setting value with a display label, settable only inside this assembly. ToString
 * shows both, as in 0.auto (Automatic).
 */
using System.Windows;

namespace evdaro.CameraCapture
{
	public class KeyValueDescription
	{
		string value;
		string valueDescription;
		public string Value
		{
			get { return value; }
			internal set { this.value = value; }
		}
		public string Description
		{
			get { return valueDescription; }
			internal set { valueDescription = value; }
		}

		public override string ToString()
		{
			return Value + " (" + Description + ")";
		}
	}
}

/*
 * Holds output communication settings that start disabled on a serial layer at 9600 baud with a
 * placeholder port name, and render them as a short summary text.
 */
using evdaro.Communication;
using evdaro.Settings;
using System.ComponentModel;
using evdaro.AdditionalTimingLibrary.Localization;
using System.Collections.Generic;

namespace evdaro.AdditionalTimingLibrary.OptiExchange {
	[TypeConverter (typeof (ExpandableConverter<AlgeVersatileExchangeProtocolOutputSettings>))]
	public class AlgeVersatileExchangeProtocolOutputSettings : CommunicationSettings {

		public AlgeVersatileExchangeProtocolOutputSettings () : base () {
			Enabled = false;
			Layer = enumLayer.Serial;
			SerialSettings.Port = "COMx";
			SerialSettings.Baudrate = 9600;
		}

		public override string ToString () {
			List<string> elements = new List<string> ();
			elements.Add (Enabled ? Strings.Enabled : Strings.wk);
			// Connection details from the base class are appended only when enabled, so a disabled
			// instance yields just one string with no comma.
			if (Enabled) elements.Add (base.ToString ());
			return string.Join (", ", elements);
		}
	}
}

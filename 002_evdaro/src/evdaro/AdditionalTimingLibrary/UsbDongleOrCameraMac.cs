/*
 * Views a dongle's integer key as OptiKeys flags and splits it into single keys for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using evdaro.ElneLia;

namespace evdaro.AdditionalTimingLibrary
{
    public class UsbDongleOrCameraMac : UsbDongle
    {
        public OptiKeys OptiKey { get => (OptiKeys)this.Key; }
        public List<OptiKeys> GetSingleOptiKeys()
        {
            List<OptiKeys> optiKeys = new List<OptiKeys>();
            foreach (int possibleOptiKey in Enum.GetValues(typeof(OptiKeys)))
            {
                // Each member whose bits are all set in Key is listed in enum order, and a member
                // with value 0 always passes.
                if ((this.Key & possibleOptiKey) == possibleOptiKey)
                    optiKeys.Add((OptiKeys)possibleOptiKey);
            }
            return optiKeys;
        }
        public string LicensesString
        {
            get
            {
                var list = this.GetSingleOptiKeys();
                // Drops the first entry when there are several. GetValues orders by value, so this
                // is the zero member if the enum has one.
                if (list.Count > 1)
                    list.RemoveAt(0);
                return string.Join(", ", list);
            }
        }
    }
}

/*
 * Keeps an encrypted list of USB dongle and camera MAC entries and answers license questions from
 * it. Licenses are combined as flags: each OptiKeys value is tested on its own and, when present,
 * ORed into the result.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Runtime.Remoting.Messaging;
using evdaro.ElneLia;

namespace evdaro.AdditionalTimingLibrary
{
    public class DongleManager : EncryptedList<UsbDongleOrCameraMac>
    {
        public DongleManager(string filename, string key) : base(filename, key)
        {
        }

        public OptiKeys GetLicensesForCamera(string macAddress)
        {
            // Matches after removing the manual marker from both sides, so a manually entered
            // address equals the plain one. No match gives None.
            var dongle = this.List.FirstOrDefault(usbDevice => usbDevice.SerialNumber.Replace(Properties.Resources.Manual, "") == macAddress.Replace(Properties.Resources.Manual, ""));
            if (dongle != null) return dongle.OptiKey;
            return OptiKeys.None;
        }
        public bool IsDongleWithKeyAttached(OptiKeys key)
        {
           // Checks through the base IsDonglePresent. The USB-only variant below uses IsPresent
           // instead.
           return IsDonglePresent((int)key);
        }

        public OptiKeys GetAllLicensesForAttachedUsbDonglesOrConnectedCameras()
        {
            OptiKeys availableLicenses = OptiKeys.None;
            foreach (OptiKeys license in Enum.GetValues(typeof(OptiKeys)))
            {
                // For example, if only members with values 1 and 4 pass the test, the result is 5.
                if (IsDongleWithKeyAttached(license))
                    availableLicenses |= license;
            }
            return availableLicenses;
        }
        
        public bool IsUsbDongleWithKeyAttached(OptiKeys key)
        {
            return IsPresent((int)key);
        }

        public OptiKeys GetAllLicensesForAttachedUsbDongles()
        {
            OptiKeys availableLicenses = OptiKeys.None;
            foreach (OptiKeys license in Enum.GetValues(typeof(OptiKeys)))
            {
                if (IsUsbDongleWithKeyAttached(license))
                    availableLicenses |= license;
            }
            return availableLicenses;
        }

    }
}

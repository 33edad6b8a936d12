// Stand-in for the vendor's USB dongle library (evdaro.ElneLia): the list of known dongles kept in
// an encrypted file, and the dongles attached to this machine. No USB dongle is attached here, so
// every licence check that reads it finds none.
using System.Collections.Generic;
using System.IO;

namespace evdaro.ElneLia
{
    /// <summary>
    /// One USB dongle: its licence key and serial number.
    /// </summary>
    public class UsbDongle
    {
        public int Key { get; set; }
        public string SerialNumber { get; set; } = "";
    }

    /// <summary>
    /// An attached dongle as the USB bus reports it.
    /// </summary>
    public class UsbDongleNetwork
    {
        public string DongleId { get; set; }
        public int MajorVersion { get; set; }
    }

    public class DongleManager<T> where T : UsbDongle
    {
        /// <param name="directory">Where the list of known dongles is kept</param>
        /// <param name="filename">Its file name in that folder</param>
        public DongleManager(string directory, string filename)
        {
            Filename = Path.Combine(directory, filename);
        }

        public string Filename { get; private set; }

        /// <summary>
        /// The dongles attached to this machine: none.
        /// </summary>
        public List<UsbDongleNetwork> GetUsbDongleNetworks()
        {
            return new List<UsbDongleNetwork>();
        }

        /// <summary>
        /// Whether an attached dongle holds the licence key: no dongle is attached, so none does.
        /// </summary>
        public bool HasDongle(int key)
        {
            return false;
        }
    }
}

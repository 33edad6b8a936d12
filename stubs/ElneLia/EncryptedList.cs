// Stand-in for the encrypted list of the vendor's USB dongle library (evdaro.ElneLia): the known
// USB dongles and camera MAC addresses with their licence keys, kept in a file encrypted with a
// key. The file's layout and encryption are not known here, so the stand-in reads no entry from
// it: it knows no dongle and no camera, and every licence check that reads it finds none.
using System.Collections.Generic;
using System.Linq;

namespace evdaro.ElneLia
{
    public class EncryptedList<T> where T : UsbDongle
    {
        /// <param name="filename">The encrypted file</param>
        /// <param name="key">Its key</param>
        public EncryptedList(string filename, string key)
        {
            Filename = filename;
        }

        public string Filename { get; private set; }

        /// <summary>
        /// The dongles and cameras the file lists: none.
        /// </summary>
        public List<T> List { get; } = new List<T>();

        /// <summary>
        /// The cameras connected to this machine, as the host reports them.
        /// </summary>
        public List<T> objUsbDongleOrOptiCCameraMacs { get; set; } = new List<T>();

        /// <summary>
        /// The listed dongles and cameras that are attached or connected here.
        /// </summary>
        public List<T> GetUsbDonglesAndDistributedCameraMacAddresses()
        {
            return List.Where(known => objUsbDongleOrOptiCCameraMacs.Any(connected => connected.SerialNumber == known.SerialNumber)).ToList();
        }

        /// <summary>
        /// Whether an attached USB dongle holds every bit of the key: no USB dongle is attached.
        /// </summary>
        public bool IsPresent(int key)
        {
            return false;
        }

        /// <summary>
        /// Whether an attached USB dongle or a connected, listed camera holds every bit of the key.
        /// </summary>
        public bool IsDonglePresent(int key)
        {
            return IsPresent(key) || GetUsbDonglesAndDistributedCameraMacAddresses().Any(dongle => (dongle.Key & key) == key);
        }
    }
}

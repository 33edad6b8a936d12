using System;
using System.Threading;

namespace evdaro.Dongle
{
    public delegate void DongleStateChangedEventHandler(bool validLicenseAttached);

    /// <summary>
    /// Polls the Matrix dongles. IsValidLicenseAttached is true while an attached key holds the
    /// licence bit and its validity date is today or later; DongleStateChanged reports each change.
    /// </summary>
    public class DongleManager
    {
        Matrix matrix = new Matrix();
        int license;
        bool throwOnError;
        Timer timer;

        public event DongleStateChangedEventHandler DongleStateChanged;

        public bool IsValidLicenseAttached { get; private set; }

        /// <param name="license">The licence bit(s) the key must hold.</param>
        /// <param name="interval">Poll interval in milliseconds.</param>
        /// <param name="throwOnError">False: a failed read (e.g. no vendor DLL) counts as no licence, like no key.</param>
        public DongleManager(int license, int interval, bool throwOnError)
        {
            this.license = license;
            this.throwOnError = throwOnError;
            IsValidLicenseAttached = Check();
            timer = new Timer(_ => Poll(), null, interval, interval);
        }

        bool Check()
        {
            try
            {
                matrix.GetDongleData(out int licenses, out string licenseHolders, out DateTime validity);
                return (licenses & license) != 0 && validity >= DateTime.Today;
            }
            catch (Exception e) when (e is NoDongleAttached || !throwOnError)
            {
                return false;
            }
        }

        void Poll()
        {
            bool valid = Check();
            if (valid == IsValidLicenseAttached)
                return;
            IsValidLicenseAttached = valid;
            DongleStateChanged?.Invoke(valid);
        }
    }
}

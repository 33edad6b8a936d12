/*
 * Exposes one license key string through a publicly writable static field.
 */
namespace evdaro
{
    public static class SyncfusionKey
    {
        public static string LicenseKey = "YOUR_SYNCFUSION_LICENSE_KEY";

    }
}

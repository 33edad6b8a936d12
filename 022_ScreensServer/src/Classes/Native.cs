using System;
using System.Runtime.InteropServices;

namespace ScreensServer.Classes
{
    /// <summary>
    /// Calls into the system: the display flags that the licence check reads, and the execution
    /// state that keeps the system awake.
    /// </summary>
    public static class Native
    {
        [DllImport("kernel32.dll")]
        internal static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// The flags of a licensed display device. The native query behind them is not part of
        /// this source, so no flag is set and the licence check does not pass through it.
        /// </summary>
        public static int GetDisplayFlags()
        {
            return 0;
        }

        /// <summary>
        /// The licence: a USB dongle with key 2, or else a licensed display device. Kept apart from
        /// the main window, which cannot load without WPF.
        /// </summary>
        public static bool IsLicensed(evdaro.ElneLia.DongleManager<evdaro.ElneLia.UsbDongle> dongles)
        {
            // The display check is only a fallback when HasDongle(2) reports no dongle.
            return dongles.HasDongle(2) || IsLicensedDevice();
        }

        private static bool IsLicensedDevice()
        {
            int res = GetDisplayFlags();
            bool desc = System.Windows.Forms.Screen.PrimaryScreen.DeviceName.Contains("\\\\.\\DISPLAY1");
            // Either bit 1 of the native display flags or a primary device name containing the
            // DISPLAY1 path is enough.
            if ((res & 1) == 1 || desc)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Keeps the system and the display from sleeping while the server runs.
    /// </summary>
    public static class SystemSleepManagement
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        public static void PreventSleep()
        {
            try
            {
                Native.SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
            }
            catch (Exception)
            {
                // Not on Windows.
            }
        }
    }
}

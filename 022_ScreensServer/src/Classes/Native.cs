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

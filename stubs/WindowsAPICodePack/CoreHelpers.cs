// Stand-in for the Windows API Code Pack's MS.WindowsAPICodePack.Internal.CoreHelpers: the OS version checks.
using System;

namespace MS.WindowsAPICodePack.Internal
{
    public static class CoreHelpers
    {
        static bool WindowsNtAtLeast(int major, int minor) =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(major, minor);

        public static bool RunningOnVista => WindowsNtAtLeast(6, 0);
        public static bool RunningOnWin7 => WindowsNtAtLeast(6, 1);
    }
}

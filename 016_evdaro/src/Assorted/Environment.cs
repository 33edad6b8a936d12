using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace evdaro.Assorted
{
    /// <summary>
    /// Process and desktop helpers. Code in evdaro.Assorted sees this class before System.Environment.
    /// </summary>
    public static class Environment
    {
        public static readonly CultureInfo ciUs = new CultureInfo("en-US");

        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2,
        }

        public static bool IsX64
        {
            get { return IntPtr.Size == 8; }
        }

        public static void CopyToClipboard(string text)
        {
            try
            {
                System.Windows.Forms.Clipboard.SetText(string.IsNullOrEmpty(text) ? " " : text);
            }
            catch (Exception)
            {
                // The clipboard may be held by another program; copying is best effort.
            }
        }

        /// <summary>
        /// The file name part of the path with every character a file name cannot hold replaced by
        /// '_'; the fallback name where it is empty.
        /// </summary>
        public static string GetSafeFilename(string filename, string fallback)
        {
            string name = Path.GetFileName(filename ?? "");
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            if (name.Length == 0)
                name = fallback ?? "";
            return Path.Combine(Path.GetDirectoryName(filename ?? "") ?? "", name);
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Keeps the system and the display awake while the program runs (ES_CONTINUOUS |
        /// ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED).
        /// </summary>
        public static void PreventSystemToSleep()
        {
            try
            {
                SetThreadExecutionState(0x80000003);
            }
            catch (Exception)
            {
                // Not on Windows: there is no sleep timer to hold off.
            }
        }

        [DllImport("shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr hmonitor, DpiType dpiType, out uint dpiX, out uint dpiY);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(System.Drawing.Point pt, uint dwFlags);

        /// <summary>
        /// DPI of the monitor that shows the screen; 96 where the system cannot tell.
        /// </summary>
        public static void GetDpi(System.Windows.Forms.Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            dpiX = dpiY = 96;
            try
            {
                var monitor = MonitorFromPoint(new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), 2);
                if (GetDpiForMonitor(monitor, dpiType, out uint x, out uint y) == 0)
                {
                    dpiX = x;
                    dpiY = y;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// AssemblyResolve handler: loads an assembly asked for by name from the program's folder.
        /// </summary>
        public static Assembly AssemblyResolveForObfuscation(object sender, ResolveEventArgs args)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}

/*
 * Restores a WPF window's saved bounds and state when it opens, and writes them back into the
 * settings object when it closes. The constructor places the window from the saved rectangle at
 * once and applies the saved state either now or on Loaded; the Closed handler records the state,
 * and the rectangle only for a normal window. The settings object is shared and changed in place,
 * and this class never writes it to disk.
 */
using System;
using System.Windows;

namespace evdaro.Settings
{
    public class WindowPosition
    {
        private WindowPositionSettings settings;
        private Window window;

        public WindowPosition(WindowPositionSettings settings, Window window)
        {
            this.settings = settings;
            this.window = window;

            // Manual startup location keeps WPF from overriding the Left and Top set below.
            window.WindowStartupLocation = WindowStartupLocation.Manual;

            window.Closed += new EventHandler(window_Closed);

            // A rectangle with no height or width means nothing was saved, so the default size
            // stays.
            if (settings.Rectangle.Height > 0)
            {
                if (settings.Rectangle.Width > 0)
                {
                    Rect rectVirtual = new Rect(SystemParameters.VirtualScreenLeft,
                        SystemParameters.VirtualScreenTop,
                        SystemParameters.VirtualScreenWidth,
                        SystemParameters.VirtualScreenHeight);

                    // Clipping to the desktop spanning all monitors keeps the window from opening
                    // off-screen: a saved -100,100,800,600 against a 0,0,1920,1080 desktop becomes
                    // 0,100,700,600, while a rectangle wholly outside yields Rect.Empty, which
                    // fails the size test.
                    rectVirtual.Intersect(settings.Rectangle);

                    if (rectVirtual.Width > 50 && rectVirtual.Height > 50)
                    {
                        window.Left = rectVirtual.Left;
                        window.Top = rectVirtual.Top;
                        window.Width = rectVirtual.Width;
                        window.Height = rectVirtual.Height;
                    }
                }
            }

            if (window.IsLoaded)
            {
                RestorePosition();
            }
            else
            {
                window.Loaded += new RoutedEventHandler(Window_Loaded);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RestorePosition();
        }

        private void RestorePosition()
        {
            // The flag gates only the window state; the bounds above are applied regardless.
            if (settings.PositionPersistanceEnabled) 
            {
                window.WindowState = settings.State;
            }
        }

        void window_Closed(object sender, EventArgs e)
        {
            window.Closed -= new EventHandler(window_Closed);

            settings.State = window.WindowState;
            // Bounds are saved only for a normal window, so closing while maximized or minimized
            // keeps the last normal rectangle.
            if (settings.State == System.Windows.WindowState.Normal)
                settings.Rectangle = new Rect(window.Left, window.Top, window.Width, window.Height);
        }
    }

    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(ExpandableConverter<WindowPositionSettings>))]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class WindowPositionSettings
    {
        public bool PositionPersistanceEnabled { get; set; }

        public Rect Rectangle { get; set; }
        // Held as int, so the settings also load where WPF's WindowState is missing (Mono).
        private int state;
        [System.Xml.Serialization.XmlIgnore]
        public WindowState State { get { return (WindowState)state; } set { state = (int)value; } }

        // The file keeps WindowState's names, written without its type, so it also saves there.
        private static readonly string[] stateNames = { "Normal", "Minimized", "Maximized" };
        [System.Xml.Serialization.XmlElement("State"), System.ComponentModel.Browsable(false)]
        public string StateName { get { return stateNames[state]; } set { state = Math.Max(0, Array.IndexOf(stateNames, value)); } }

        public WindowPositionSettings()
        {
            PositionPersistanceEnabled = true;
        }

        public override string ToString()
        {
            return (PositionPersistanceEnabled ? Wpf.Strings.Enabled : Wpf.Strings.Disabled) ?? "";
        }
    }
}

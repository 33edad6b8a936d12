/*
 * Persisted designer preferences: positions for two windows, and the size of a new layout, 240 by
 * 80 until MainWindow stores the size of one.
 */
using evdaro.Settings;
using System.Windows;
using System.Xml.Serialization;

namespace ScreensDesigner
{
    public class Settings : XMLSettings
    {
        public new WindowPositionSettings WindowPosition { get; set; } = new WindowPositionSettings();

        public WindowPositionSettings DesignerWindowPosition { get; set; } = new WindowPositionSettings();

        public int DefaultLayoutWidth { get; set; } = 240;

        public int DefaultLayouHeight { get; set; } = 80;
    }
}

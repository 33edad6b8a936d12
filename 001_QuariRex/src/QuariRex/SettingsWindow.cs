using System.Windows;

namespace QuariRex
{
    /// <summary>
    /// File > Settings: all settings of the program in evdaro's settings dialog; they are saved on
    /// exit.
    /// </summary>
    internal class SettingsWindow : evdaro.Communication.Wpf.EditSettings
    {
        public SettingsWindow()
            : base(AppLocalization.Localize("Settings"), (Application.Current as App).Settings)
        {
        }
    }
}

/*
 * Base for docked panels that can also be shown on their own, inside a plain WPF window sized to
 * their content.
 */
using System.Windows;
using AvalonDock;

namespace evdaro.Application.Docking
{
    public class Window : evdaro.Wpf.WindowBase
    {
        [System.Obsolete]
        public Window()
        {
            // Name comes from the runtime type, so each subclass gets its own class name.
            Name = GetType().Name;
            IsCloseable = false;
            HideOnClose = false;
            Background = evdaro.Wpf.DockingManager.EmbeddedBackground;
        }

        public void ShowAsSeperateWindow()
        {
            var wnd = new System.Windows.Window()
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = this
            };
            wnd.Show();
        }
        public void OnPropertyChanged(string propertyName = "")
        {
            RaisePropertyChanged(propertyName);
        }
    }
}

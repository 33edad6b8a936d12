/*
 * Base for docked panes: each starts with its class name as Name, which DockingManager uses to
 * match saved layout entries and find existing panes. Panes cannot be closed and take the
 * manager's shared background.
 */
using AvalonDock;

namespace evdaro.Wpf;

public class WindowBase : DockableContent
{
    public WindowBase()
    {
        Name = GetType().Name;
        IsCloseable = false;
        HideOnClose = false;
        Background = DockingManager.EmbeddedBackground;
    }

    public void ShowAsSeperateWindow()
    {
        var w = new System.Windows.Window();
        w.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
        w.Content = this;
        w.Show();
    }

    public void OnPropertyChanged(string propertyName = "")
    {
        // An empty name, the default, is passed on unchanged to RaisePropertyChanged.
        RaisePropertyChanged(propertyName);
    }

    public new string Title
    {
        get => base.Title;
        set => base.Title = value;
    }
}

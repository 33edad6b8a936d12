/*
 * HostUserControl is a tile for one Host: its context-menu handlers read the Host from the clicked
 * element's DataContext and call into it. Removing a host takes it out of both the settings list
 * and the live list, then tells the hosts dispatcher. A left-button drag past the system threshold
 * starts a move drag carrying the Host under the format "Host". Move up and down reorder the live
 * list and the settings list alike.
 */
using evdaro.Assorted;
using evdaro.RemoteManagement.Hosts;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.RemoteManagement.Views
{
    /// <summary>
    /// Interaction logic for HostUserControl.xaml
    /// </summary>
    public partial class HostUserControl : UserControl
    {
        /// <summary>
        /// Set on left-button down and cleared only on mouse leave; MouseMove also requires the
        /// button to be pressed.
        /// </summary>
        private bool isDragging;
        private Point dragStartPoint;

        public HostUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the host adjust the shared context menu whenever the tile is bound to a different
        /// host; an unlinked tile, whose data context is no Host, does nothing.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var host = (sender as FrameworkElement).DataContext as Host;
            host?.ChangeContextMenu(ContextMenu.Items);

            // The camera tooltip is created only when the camera has none, so rebinding a tile
            // does not rebuild it.
            if (host is AirCam camera && camera.TooltipElement == null)
                camera.CreateTooltipElement();
        }

        private void RemoveHostMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same order as Service.Remove: the settings list, then the live collection, then
            // Dispose, so no list still holds a disposed host.
            var host = (sender as FrameworkElement).DataContext as Host;
            host.Parent.Settings.Hosts.Remove(host.Settings);
            host.Parent.Hosts.Remove(host);
            host.Dispose();
            // The clients pane lists the clients anew.
            (App.Current as App).HostsDispatcher.OnChanged();
        }

        private void EditHostSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var host = (sender as FrameworkElement).DataContext as Host;
            evdaro.Settings.BaseSettings.ShowDialog(host.Settings, "", true);
        }

        private void HostResetStatistics_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var host = (sender as FrameworkElement).DataContext as Host;
            host.ResetStatistics();
        }

        private void HostConstantPingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var host = (sender as FrameworkElement).DataContext as Host;
            host.ConstantPing();
        }

        private void HostWebMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var host = (sender as FrameworkElement).DataContext as Host;
            host.OpenBrowser();
        }

        private void HostVncMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var host = (sender as FrameworkElement).DataContext as Host;
            host.OpenVnc();
        }

        private void HostTeamViewerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var host = (sender as FrameworkElement).DataContext as Host;
            host.OpenTeamViewer();
        }

        private void HostNetworkShareMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var host = (sender as FrameworkElement).DataContext as Host;
            host.OpenNetworkShare();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both positions are taken relative to the same element (null), so their difference
            // measures the pointer's travel.
            dragStartPoint = e.GetPosition(null);
            isDragging = true;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                Point position = e.GetPosition(null);

                Vector diff = dragStartPoint - position;
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // If both system minimums were 4 px, a move of 3 px across and 5 px down gives
                    // |−3| ≤ 4 and |−5| > 4, so the drag starts.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        var host = (sender as FrameworkElement).DataContext as Host;
                        DataObject data = new DataObject("Host", host);
                        // DoDragDrop blocks until the drop finishes or is cancelled.
                        DragDrop.DoDragDrop(e.OriginalSource as FrameworkElement, data, DragDropEffects.Move);
                    }
                }
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            isDragging = false;
        }

        private void MoveHostUpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Move(true);
        }

        private void MoveHostDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Move(false);
        }

        /// <summary>
        /// Takes the host from this control's DataContext rather than the sender. Both lists get
        /// the same direction so they keep the same order.
        /// </summary>
        private void Move(bool moveUp)
        {
            var host = DataContext as Host;
            host.Parent.Hosts.Move(host, moveUp);
            host.Parent.Settings.Hosts.Move(host.Settings, moveUp);
        }
    }
}

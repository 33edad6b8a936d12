using evdaro.Assorted;
using evdaro.RemoteManagement.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.RemoteManagement.Views
{
    /// <summary>
    /// Interaction logic for ServiceUserControl.xaml
    /// </summary>
    public partial class ServiceUserControl : UserControl
    {
        /// <summary>Creates a new instance of ServiceUserControl</summary>
        public ServiceUserControl()
        {
            InitializeComponent();
        }

        /// <summary>Flag use to know if the mouse is dragging</summary>
        bool isDragging;

        /// <summary>The point at the start of the drag</summary>
        Point dragStartPoint;

        /// <summary>The service object is set as the DataContext, update the context menu</summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as Service)?.ChangeContextMenu(this.ContextMenu);
        }

        /// <summary>Remove the service</summary>
        private void RemoveHostMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The sender is the menu item, which inherits the control's DataContext through the
            // context menu, so this is the service the menu was opened on.
            var service = (sender as FrameworkElement).DataContext as Service;
            // Both the persisted settings list and the live list of the parent must lose the
            // entry, or the service would come back on the next load or stay on screen.
            service.Parent.Settings.Services.Remove(service.Settings);
            service.Parent.Services.Remove(service);
            // Disposed only after it is out of both lists, so nothing bound to the parent still
            // holds a disposed service.
            service.Dispose();
        }

        /// <summary>Allow to edit service settings</summary>
        private void EditHostSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            evdaro.Settings.BaseSettings.ShowDialog(((sender as FrameworkElement).DataContext as Service).Settings, "", true);
        }

        /// <summary>Allow to reset statistics of the service</summary>
        private void HostResetStatistics_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as Service).ResetStatistics();
        }


        /// <summary>Start dragging and drop</summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPoint = e.GetPosition(null);
            isDragging = true;
        }

        /// <summary>While dragging, start the drag and drop if the mouse move enough</summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                Point currentPoint = e.GetPosition(null);
                Vector diff = dragStartPoint - currentPoint;
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // A drag starts only once the pointer has moved past the system drag threshold
                    // on either axis, so a plain click still reaches the statistics reset and the
                    // menu.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        Service service = (sender as FrameworkElement).DataContext as Service;
                        // The "Service" format name must match what the group controls test for in
                        // DragEnter and Drop.
                        DataObject data = new DataObject("Service", service);
                        DragDrop.DoDragDrop(e.OriginalSource as FrameworkElement, data, DragDropEffects.Move);
                    }
                }
            }
        }

        /// <summary>Cancel the drag and drop</summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the control ends the pending drag, so returning with the button still held
            // does not start one from a stale start point.
            isDragging = false;
        }

        /// <summary>Move the service up in its group</summary>
        private void MoveHostUpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Move(true);
        }

        /// <summary>Move the service down in its group</summary>
        private void MoveHostDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Move(false);
        }

        /// <summary>Move the service up or down in its group and in the settings</summary>
        private void Move(bool moveUp)
        {
            var service = this.DataContext as Service;
            // The view list and the settings list are moved the same way, keeping the saved order
            // equal to the shown order.
            service.Parent.Services.Move(service, moveUp);
            service.Parent.Settings.Services.Move(service.Settings, moveUp);
        }
    }
}

using evdaro.Assorted;
using evdaro.RemoteManagement.Services;
using evdaro.Settings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.RemoteManagement.Views
{
    /// <summary>
    /// Interaction logic for ServicesGroupUserControl.xaml
    /// </summary>
    public partial class ServicesGroupUserControl : UserControl
    {
        /// <summary>Create a new instance of the ServicesGroupUserControl</summary>
        public ServicesGroupUserControl()
        {
            InitializeComponent();
        }

        /// <summary>Add a group to the user interface</summary>
        private void AddGroupMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var parentGroup = (sender as FrameworkElement).DataContext as ServicesGroup;
            ServicesGroupSettings g = new ServicesGroupSettings() { Name = "New Group" };
            // The dialog result is not checked, so the group is added even if the dialog is closed
            // without changes.
            BaseSettings.ShowDialog(g, "New Group");
            ServicesGroup group = new ServicesGroup(parentGroup, g);
            // The settings entry is added next to the live group so the new group is saved with
            // its parent.
            parentGroup.Settings.Groups.Add(g);
            parentGroup.Groups.Add(group);
        }

        /// <summary>Remove the group from the user interface</summary>
        private void RemoveGroupMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var group = (sender as FrameworkElement).DataContext as ServicesGroup;
            if (group.Parent != null)
            {
                group.Parent.Settings.Groups.Remove(group.Settings);
                group.Parent.Groups.Remove(group);
                group.Dispose();
            }
        }

        /// <summary>Edit the group settings</summary>
        private void EditSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BaseSettings.ShowDialog(((sender as FrameworkElement).DataContext as ServicesGroup).Settings, "", true);
        }

        /// <summary>Allow or deny drag and drop</summary>
        private void GroupElement_DrageEnter(object sender, DragEventArgs e)
        {
            // Only "Service" or "Group" data is accepted, and a drop back onto the element that
            // raised the event is refused.
            if ((!e.Data.GetDataPresent("Service") && !e.Data.GetDataPresent("Group")) || (sender == e.Source))
            {
                e.Effects = DragDropEffects.None;
            }
        }


        /// <summary>Move the group or service</summary>
        private void GroupElement_Drop(object sender, DragEventArgs e)
        {
            var group = (sender as FrameworkElement).DataContext as ServicesGroup;
            if (e.Data.GetDataPresent("Service"))
            {
                Service s = e.Data.GetData("Service") as Service;
                // The group's Add takes care of moving the service here from wherever it was.
                group.Add(s);
                e.Handled = true;
            }
            else if (e.Data.GetDataPresent("Group"))
            {
                ServicesGroup sourceGroup = e.Data.GetData("Group") as ServicesGroup;
                // Dropping a group onto itself is ignored.
                if (sourceGroup != group)
                {
                    group.Add(sourceGroup);
                    e.Handled = true;
                }
            }
        }

        /// <summary>Since we are using MouseMove as a basis for drag</summary>
        bool isDragging;

        /// <summary>The point at which the drag step started</summary>
        Point dragStartPoint;

        /// <summary>Start a drag and drop when the left mouse button is pressed</summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPoint = e.GetPosition(null);
            isDragging = true;
        }

        /// <summary>Do the drag and drop in the user control - handles the MouseMove event</summary>
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                Point currentPos = e.GetPosition(null);
                Vector diff = dragStartPoint - currentPos;
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Test for the minimum distance
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        var group = (sender as FrameworkElement).DataContext as ServicesGroup;
                        // The root group has no parent and cannot be dragged, which keeps the tree
                        // from losing its top.
                        if (group.Parent != null)
                        {
                            DataObject data = new DataObject("Group", group);
                            // The "Group" format name must match what DragEnter and Drop look for.
                            DragDrop.DoDragDrop(e.OriginalSource as FrameworkElement, data, DragDropEffects.Move);
                        }
                    }
                }
            }
        }

        /// <summary>Stop the Drag and drop</summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            isDragging = false;
        }

        /// <summary>Move this group up the group list</summary>
        private void MoveGroupUpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MoveGroup(true);
        }

        /// <summary>Move this group down the group list</summary>
        private void MoveGroupDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MoveGroup(false);
        }

        /// <summary>Move this group up or down the group list</summary>
        private void MoveGroup(bool moveUp)
        {
            var group = this.DataContext as ServicesGroup;
            // The root group has no sibling list to move within.
            if (group.Parent == null) { return; }
            // The live list and the settings list are moved together so the saved order follows
            // the shown order.
            group.Parent.Groups.Move(group, moveUp);
            group.Parent.Settings.Groups.Move(group.Settings, moveUp);
        }

        /// <summary>Add an APC UPS connected by serial port</summary>
        private void AddUpsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var parentGroup = (sender as FrameworkElement).DataContext as ServicesGroup;
            UpsSettings g = new UpsSettings() { Name = "New APC UPS (Serial)" };
            // As with new groups, the UPS is added whatever the dialog returns.
            BaseSettings.ShowDialog(g, "New APC UPS (Serial)");
            // The service gets its parent group at construction, which removal and moving later
            // rely on.
            UpsSerial group = new UpsSerial(parentGroup, g);
            parentGroup.Settings.Services.Add(g);
            parentGroup.Services.Add(group);
        }

        /// <summary>Add an APC UPS connected by USB</summary>
        private void AddUpsUsbMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var parentGroup = (sender as FrameworkElement).DataContext as ServicesGroup;
            UpsUsbSettings g = new UpsUsbSettings() { Name = "New APC UPS (USB)" };
            BaseSettings.ShowDialog(g, "New APC UPS (USB)");
            UpsUsb group = new UpsUsb(parentGroup, g);
            parentGroup.Settings.Services.Add(g);
            parentGroup.Services.Add(group);
        }
    }
}

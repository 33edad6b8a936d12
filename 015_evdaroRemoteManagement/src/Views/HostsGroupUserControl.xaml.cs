/*
 * Code-behind for one group node in the hosts tree. Its context-menu handlers create, remove, edit
 * and reorder groups and the various host kinds, and its mouse handlers let the user drag a group
 * onto another group. Each handler reads the HostsGroup from a DataContext and applies every
 * change twice: once to the settings lists and once to the live collections, so the two stay
 * parallel. The mouse handlers share isDragging and dragStartPoint: a left press records the
 * start, a move past the system threshold begins the drag, and leaving the border clears the flag.
 */
using evdaro.Assorted;
using evdaro.RemoteManagement.Hosts;
using evdaro.Settings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.RemoteManagement.Views
{
    /// <summary>
    /// Interaction logic for HostsGroupUserControl.xaml
    /// </summary>
    public partial class HostsGroupUserControl : UserControl
    {
        /// <summary>Create a new instance of the HostsGroupUserControl</summary>
        public HostsGroupUserControl()
        {
            InitializeComponent();
        }

        /// <summary>Add a group to the user interface</summary>
        private void AddGroupMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var parentGroup = (sender as FrameworkElement).DataContext as HostsGroup;
            // The placeholder name is replaced at once by the prompt's answer, and InputBox
            // returns an empty string when the user cancels.
            HostsGroupSettings g = new HostsGroupSettings() { Name = "New Group" };
            g.Name = Microsoft.VisualBasic.Interaction.InputBox("Enter name of new group", "Name", "");
            // A blank or cancelled name leaves before anything is constructed, so neither list
            // changes.
            if (g.Name.IsNullOrEmpty()) { return; }
            // The settings object is appended first and the live group second, keeping both lists
            // at the same length and order.
            HostsGroup group = new HostsGroup(parentGroup, g);
            parentGroup.Settings.Groups.Add(g);
            parentGroup.Groups.Add(group);
        }

        /// <summary>Remove the group from the user interface</summary>
        private void RemoveGroupMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var group = (sender as FrameworkElement).DataContext as HostsGroup;
            // The root group has no parent, so removing it does nothing.
            if (group.Parent != null)
            {
                group.Parent.Settings.Groups.Remove(group.Settings);
                group.Parent.Groups.Remove(group);
                // Disposal happens only after the group is detached from both the settings list
                // and the live list.
                group.Dispose();
            }
        }

        /// <summary>Edit the group settings</summary>
        private void EditSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the dialog on the group's own settings object, so edits apply directly to the
            // instance held in the parent's settings list.
            BaseSettings.ShowDialog(((sender as FrameworkElement).DataContext as HostsGroup).Settings, "", true);
        }

        /// <summary>Add a host</summary>
        private void AddHostMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var parentGroup = (sender as FrameworkElement).DataContext as HostsGroup;
            HostSettings hostSettings = new HostSettings() { Name = "New Host" };
            hostSettings.Name = Microsoft.VisualBasic.Interaction.InputBox("Enter name", "Name", "");
            // Each of the two prompts can abort. An empty name or an empty hostname discards the
            // new host without adding it anywhere.
            if (hostSettings.Name.IsNullOrEmpty()) { return; }
            hostSettings.RemoteHost = Microsoft.VisualBasic.Interaction.InputBox("Enter hostname or IP", "Hostname", "");
            if (hostSettings.RemoteHost.IsNullOrEmpty()) { return; }
            // As with groups, the settings go into the parent's Hosts settings list and the live
            // host into its Hosts collection.
            Host host = new Host(parentGroup, hostSettings);
            parentGroup.Settings.Hosts.Add(hostSettings);
            parentGroup.Hosts.Add(host);
        }

        /// <summary>Add an EthernetVoltmeter</summary>
        private void AddEthernetVoltmeterMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var parentGroup = (sender as FrameworkElement).DataContext as HostsGroup;
            EthernetVoltmeterSettings s = new EthernetVoltmeterSettings() { Name = "New Voltmeter" };
            s.Name = Microsoft.VisualBasic.Interaction.InputBox("Enter name", "Name", "");
            if (s.Name.IsNullOrEmpty()) { return; }
            s.RemoteHost = Microsoft.VisualBasic.Interaction.InputBox("Enter hostname or IP", "Hostname", "");
            if (s.RemoteHost.IsNullOrEmpty()) { return; }
            // Voltmeters are stored in the same Hosts lists as ordinary hosts.
            EthernetVoltmeter h = new EthernetVoltmeter(parentGroup, s);
            parentGroup.Settings.Hosts.Add(s);
            parentGroup.Hosts.Add(h);
        }

        /// <summary>Add a Client</summary>
        private void AddClientMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var parentGroup = (sender as FrameworkElement).DataContext as HostsGroup;
            ClientSettings c = new ClientSettings() { Name = "New Client" };
            c.Name = Microsoft.VisualBasic.Interaction.InputBox("Enter name", "Name", "");
            if (c.Name.IsNullOrEmpty()) { return; }
            c.RemoteHost = Microsoft.VisualBasic.Interaction.InputBox("Enter hostname or IP", "Hostname", "");
            if (c.RemoteHost.IsNullOrEmpty()) { return; }
            Client client = new Client(parentGroup, c);
            parentGroup.Settings.Hosts.Add(c);
            parentGroup.Hosts.Add(client);
            // The clients pane lists the clients anew.
            (App.Current as App).HostsDispatcher.OnChanged();
        }

        /// <summary>Allow or deny drag and drop</summary>
        private void GroupElement_DrageEnter(object sender, DragEventArgs e)
        {
            // A drop is refused when the payload carries neither a "Host" nor a "Group" format, or
            // when the element raising the event is the drag's own source. Setting Effects to None
            // shows the no-drop cursor.
            if ((!e.Data.GetDataPresent("Host") && !e.Data.GetDataPresent("Group")) || (sender == e.Source))
            {
                e.Effects = DragDropEffects.None;
            }
        }


        /// <summary>Move the group or host</summary>
        private void GroupElement_Drop(object sender, DragEventArgs e)
        {
            // The target group is the one bound to the element that received the drop, not the
            // control's own DataContext.
            var group = (sender as FrameworkElement).DataContext as HostsGroup;
            if (e.Data.GetDataPresent("Host"))
            {
                Host h = e.Data.GetData("Host") as Host;
                group.Add(h);
                // Marking the event handled stops handlers further up the element tree from also
                // acting on the same bubbling drop.
                e.Handled = true;
            }
            else if (e.Data.GetDataPresent("Group"))
            {
                HostsGroup sourceGroup = e.Data.GetData("Group") as HostsGroup;
                // Dropping a group on itself is ignored and left unhandled.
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
            // GetPosition(null) is used here and on every move, so both points are in the same
            // coordinate space.
            dragStartPoint = e.GetPosition(null);
            isDragging = true;
        }

        /// <summary>Do the drag and drop in the user control - handles the MouseMove event</summary>
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                Point currentPos = e.GetPosition(null);
                // Example: a start point of (100,50) and a current point of (103,58) give a diff
                // of (-3,-8). With a vertical threshold of 4, the |-8| exceeds it and the drag
                // begins.
                Vector diff = dragStartPoint - currentPos;
                // isDragging stays true after the button is released, so this check is what stops
                // moves with the button up from starting a drag.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Test for the minimum distance
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        var group = (sender as FrameworkElement).DataContext as HostsGroup;
                        // Only groups with a parent can be dragged. The root never becomes a
                        // "Group" payload.
                        if (group.Parent != null)
                        {
                            DataObject data = new DataObject("Group", group);
                            // DoDragDrop is synchronous and returns only after the drop or cancel,
                            // which is why the Drop handler runs before this line completes.
                            DragDrop.DoDragDrop(e.OriginalSource as FrameworkElement, data, DragDropEffects.Move);
                        }
                    }
                }
            }
        }

        /// <summary>Stop the Drag and drop</summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            // Only leaving the border resets the flag. Releasing the button does not.
            isDragging = false;
        }

        /// <summary>Add a Nanostation</summary>
        private void AddNanostationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var parentGroup = (sender as FrameworkElement).DataContext as HostsGroup;
            NanostationSettings m = new NanostationSettings() { Name = "New Nanostation" };
            m.Name = Microsoft.VisualBasic.Interaction.InputBox("Enter name", "Name", "");
            if (m.Name.IsNullOrEmpty()) { return; }
            m.RemoteHost = Microsoft.VisualBasic.Interaction.InputBox("Enter hostname or IPr", "Hostname", "");
            if (m.RemoteHost.IsNullOrEmpty()) { return; }
            // Nanostations go into the parent's Hosts lists in the same settings-then-live order.
            Nanostation n = new Nanostation(parentGroup, m);
            parentGroup.Settings.Hosts.Add(m);
            parentGroup.Hosts.Add(n);
        }

        /// <summary>Add a AirCam</summary>
        private void AddAirCamMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var parentGroup = (sender as FrameworkElement).DataContext as HostsGroup;
            AirCamSettings m = new AirCamSettings() { Name = "New AirCam" };
            m.Name = Microsoft.VisualBasic.Interaction.InputBox("Enter name", "Name", "");
            if (m.Name.IsNullOrEmpty()) { return; }
            m.RemoteHost = Microsoft.VisualBasic.Interaction.InputBox("Enter hostname or IPr", "Hostname", "");
            if (m.RemoteHost.IsNullOrEmpty()) { return; }
            // AirCams follow the same pattern: the host is created with the parent group, then
            // added to both Hosts lists.
            AirCam n = new AirCam(parentGroup, m);
            parentGroup.Settings.Hosts.Add(m);
            parentGroup.Hosts.Add(n);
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
            // The group comes from this control's DataContext rather than from the sender.
            var group = this.DataContext as HostsGroup;
            // The root group has no parent list to reorder within.
            if (group.Parent == null) { return; }
            group.Parent.Groups.Move(group, moveUp);
            // The same direction is applied to the settings list, so the saved order matches the
            // displayed order.
            group.Parent.Settings.Groups.Move(group.Settings, moveUp);
        }
    }
}

/*
 * Dialog that shows a meet's sessions, events and heats in a tree and returns the heats the user
 * chooses in SelectedHeats. The tree selection is mirrored into sics, and OK turns that item into
 * heats; a double click on a heat item picks it at once. Typing in the filter box narrows the
 * top-level sessions, and Escape there cancels. DialogResult is true only when at least one heat
 * was chosen.
 */
using evdaro.Assorted;
using evdaro.Settings;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Interaktionslogik für selectHeatFromMeetWindow.xaml
    /// </summary>
    public partial class SelectHeatFromMeetWindow : Window
    {
        OptiMeet Meet;
        OptiExchange _owner;
        private List<OptiHeat> _selectedHeats;
        /// <summary>
        /// Holds the tree's current selection. It starts empty, so pressing OK before any click
        /// yields no heats.
        /// </summary>
        SelectedItemsContainer sics = new SelectedItemsContainer();


        public SelectHeatFromMeetWindow(OptiExchange exchange, OptiMeet meet)
        {
            _owner = exchange;
            Meet = meet;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            new WindowPosition(_owner.Settings.SelectHeatFromMeetWindowSettings, this);

            MeetTreeView.DataContext = sics;
            // Each selection change replaces the list with one item, so sics never holds more than
            // the newest selected node.
            MeetTreeView.SelectedItemChanged += (s, args) => sics.SelectedItems = new List<object> { args.NewValue };

            MeetTreeView.ItemsSource = Meet.Sessions;

            
        }

        public List<OptiHeat> SelectedHeats { get { return _selectedHeats; } private set { _selectedHeats = value; } }


        private void SelectHeatFromMeetWindow_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Reacts to a double click on a line and selects the heat on double click
        /// </summary>
        private void TreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The enclosing event and session items get the same double click after the heat's.
            if (SelectedHeats != null && SelectedHeats.Count > 0) return;
            // A double click on an event or session item leaves this list empty, which closes the
            // window with DialogResult false.
            SelectedHeats = new List<OptiHeat>();
            while (true)
            {
                OptiHeat h = (sender as FrameworkElement).DataContext as OptiHeat;

                if (h != null)
                {
                    SelectedHeats.Add((sender as FrameworkElement).DataContext as OptiHeat);
                    break;
                }
                break;
            }

            DialogResult = SelectedHeats.Count > 0;
            Close();
        }


        private void FilterTextBlock_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
            }
        }


        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterSessions(FilterTextBlock.Text);
        }

        private void FilterSessions(string filter = null)
        {
            // The filter applies to the default view of Meet.Sessions, so only sessions are shown
            // or hidden; events and heats inside a kept session stay visible. Names match
            // case-insensitively as substrings of session, event or heat names, while numbers must
            // match exactly: "3" keeps session or event 3 but not 13.
            CollectionViewSource.GetDefaultView(Meet.Sessions).Filter = item =>
            {
                string filterLower = filter.ToLower();

                if (item is OptiSession session)
                {
                    if (session.Name.ToLower().Contains(filterLower)) { return true; }

                    if (session.Nr.ToString() == filterLower) { return true; }


                    foreach (OptiEvent evt in session.Events)
                    {
                        if (evt.Name.ToLower().Contains(filterLower)) { return true; }

                        if (evt.Nr.ToString() == filterLower) { return true; }

                        foreach (OptiHeat heat in evt.Heats)
                        {
                            if (heat.HeatName.ToLower().Contains(filterLower)) { return true; }
                        }
                    }
                }

                return false;
            };
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedHeats = new List<OptiHeat>();


            // Only the newest selected node is here. A heat adds itself and an event adds all its
            // heats. A session matches no case, so selecting a session and pressing OK closes with
            // DialogResult false.
            foreach (object o in sics.SelectedItems)
            {
                switch (o)
                {
                    case OptiHeat h:
                        SelectedHeats.Add(o as OptiHeat);
                        break;
                    case OptiEvent d:
                        SelectedHeats.AddRange((o as OptiEvent).Heats);
                        break;
                }
            }

            DialogResult = SelectedHeats.Count > 0;
            Close();
        }
    }

    /// <summary>
    /// Bound as the tree's DataContext; the window replaces SelectedItems on every selection
    /// change.
    /// </summary>
    public class SelectedItemsContainer
    {
        private List<object> _SelectedItems = new List<object>();
        public List<object> SelectedItems
        {
            get { return _SelectedItems; }
            set { _SelectedItems = value; }
        }


    }
}

/*
 * Loads bib numbers and start times from the first two columns of an Excel sheet and stores each
 * time as an offset from the first row's time, which is shown in a text box. Two text boxes split
 * the rows into groups: every n-th row, starting at a chosen row, passes the filter. That filter
 * both hides rows in the grid and limits what the save buttons hand to the App's Logging object to
 * build and run commands.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using C1.WPF.Excel;
using evdaro.Competition;
using evdaro.Wpf;
using Microsoft.Win32;

namespace QuariRex
{
    public partial class StartingTimesControl
    {
        private App _app;
        /// <summary>
        /// The grid binds to this view, so filtering hides rows without removing them from _items,
        /// whose indexes the filter relies on.
        /// </summary>
        private System.Windows.Data.CollectionView _view;
        private ObservableCollection<Starttime> _items = new ObservableCollection<Starttime>();

        public StartingTimesControl()
        {
            InitializeComponent();
        }

        private void UserControlLoaded(object sender, EventArgs e)
        {
            _app = Application.Current as App;
            _view = System.Windows.Data.CollectionViewSource.GetDefaultView(_items) as System.Windows.Data.CollectionView;
            StartingOrderDataGrid.ItemsSource = _view;
        }

        private void LoadExcelButton_OnClick(object sender, RoutedEventArgs e)
        {
            var opd = new OpenFileDialog();
            opd.Filter = "Excel files (*.xlsx)|*.xlsx";

            if (opd.ShowDialog() == true)            
            {
                _items.Clear();
                try
                {
                    C1XLBook book = new C1XLBook();
                    book.Load(opd.FileName);
                    XLSheet sheet = book.Sheets[0];
                    LoadExcelToItems(sheet);
                }
                catch (Exception x)
                {
                    MessageBox.Show(string.Format("Failed to read Excel: {0}", x.Message), "Excel", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
             }
         }

        private void LoadExcelToItems(XLSheet sheet)
        {
            // Absolute time of the first accepted row; every accepted row is stored as an offset
            // from it.
            Time s = null;
            for (int row = 0; row < sheet.Rows.Count; row++)
            {
                // Rows whose first cell is empty are skipped without taking a position.
                if (string.IsNullOrEmpty(Convert.ToString(sheet[row, 0].Value)))
                {
                    continue;
                }

                var t = Convert.ToInt32(sheet[row, 0].Value);

                var time = Convert.ToDateTime(sheet[row, 1].Value);
                // A converted value of exactly 1 January 1900 is reparsed from the cell text. Text
                // without a colon gets ":00" appended, so "12" becomes "12:00", and the Time flag
                // is set only when there are two colons, as in "9:30:15".
                if (time == new DateTime(1900, 1, 1))
                {
                    var strTime = sheet[row, 1].Value?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(strTime))
                    {
                        if (!strTime.Contains(":"))
                        {
                            strTime = strTime + ":00";
                        }
                        time = new Time(strTime, strTime.Count(e => e == ':') == 2).ToDateTime();
                    }
                }

                var dtt = Time.FromDateTime(time);
                // The first row sets the base and, if positive, is shown as the race start. It
                // then subtracts itself, so with a base of 10:00:00 a row at 10:01:30 gets 1:30.
                if (s == null)
                {
                    s = dtt;
                    if (s.Value > 0)
                    {
                         FirstStarttimeTextBox.Text = s.ToString(Precision.Second, true);

                    }
                }
                dtt = dtt.Subtract(s);
                // Rows earlier than the first row are dropped.
                if (dtt.Value < 0)
                {
                    continue;
                }

                var i = new Starttime();
                i.StartPos = _items.Count + 1;
                i.Bib = t;
                i.Time = dtt;
                _items.Add(i);
            }

            RefreshView();
        }

        private void SaveTimingRecordsButton_Click(object sender, RoutedEventArgs e)
        {
            var filter = GetFilter();
            var starttimes = _items.Where(i => filter(i)).ToList<Starttime>();
            _app.Logging.RunCommandsWithIndicator(_app.Logging.BuildIntPacketCommands(starttimes.Select(i => i.Bib).ToList()), SaveStatusControl, sender as Control);
        }
        private void SaveStarttimesButton_Click(object sender, RoutedEventArgs e)
        {
            var first = _items.FirstOrDefault();
            Time startof = null;
            if (first != null)
            {
                // The original first time is kept in startof because the loop replaces the first
                // item's Time before it reaches the others.
                startof = first.Time;
                if (first.Time.Value > 0)
                {
                    FirstStarttimeTextBox.Text = first.Time.ToString(Precision.Second, true);
                    foreach (var starttime in _items)
                    {
                        starttime.Time = starttime.Time.Subtract(startof);
                    }
                }
            }
            var filter = GetFilter();
            var starttimes = _items.Where(i => filter(i)).ToList<Starttime>();
            // Start-time commands are handed over before the bib commands, and both use the same
            // status control.
            _app.Logging.RunCommandsWithIndicator(_app.Logging.BuildStarttimeCommands(starttimes), SaveStarttimesStatusControl, sender as Control);
            _app.Logging.RunCommandsWithIndicator(_app.Logging.BuildIntPacketCommands(starttimes.Select(i => i.Bib).ToList()), SaveStarttimesStatusControl, sender as Control);
        }

        private void SaveRaceStartButton_OnClick(object sender, RoutedEventArgs e)
        {
            var t = new Time(FirstStarttimeTextBox.Text, true);
            _app.Logging.RunWithIndicator(_app.Logging.CreateTimeCommand(t), SaveStarttimeStatusControl, sender as Control);
        }

        private void CountStartingRowsTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshView();
        }

        private void CurrentStartingRowTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshView();
        }

        private void RefreshView()
        {
            // Text-changed handlers can fire before Loaded has created _view, so the filter is set
            // only once the control is loaded.
            if (!IsLoaded)
            {
                return;
            }
            _view.Filter = GetFilter();
        }

        private Predicate<object> GetFilter()
        {
            var countstartingrows = 0;
            // Unparseable text makes TryParse yield 0 for both values. The current row is then
            // clamped to 1..count, so with 3 groups row 5 becomes 3; with count 0 it ends as 0,
            // which does not matter because count 0 shows every row.
            Int32.TryParse(CountStartingRowsTextBox.Text, out countstartingrows);
            if (countstartingrows < 0)
            {
                countstartingrows = 0;
            }

            var currentstartingrow = 1;
            Int32.TryParse(CurrentStartingRowTextBox.Text, out currentstartingrow);
            if (currentstartingrow < 1)
            {
                currentstartingrow = 1;
            } 
            else if (currentstartingrow > countstartingrows)
            {
                currentstartingrow = countstartingrows;
            }
           
            if (countstartingrows == 1)
            {
                // With one group every row passes.
                return e => true;
            }

            return delegate(object e)
            {
                var s = e as Starttime;
                var i = _items.IndexOf(s);
                // Rows are grouped by their index in _items: with 3 groups and row 2, indexes 1, 4
                // and 7 pass, which are start positions 2, 5 and 8.
                return countstartingrows == 0 || i % countstartingrows + 1 == currentstartingrow;
            };
        }
    }
}

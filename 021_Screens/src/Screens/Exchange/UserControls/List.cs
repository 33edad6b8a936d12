/*
 * An ItemsControl that shows a moving window of rows from a DataTable and advances it on a
 * DispatcherTimer. Data arrives through Data, SetData or the coerced Data/ItemsSource properties.
 * ApplyData numbers the rows in an Index column, sets the start position and installs a DataView
 * row filter. On each tick, tmr_Tick moves currentIndex forward by RowIncrementPerChange and
 * rewrites the filter through RowFilter. At the end of a pass it raises Finished and wraps around.
 * With DelayUpdate, new data waits in newData until the current pass finishes.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;

namespace Screens.Exchange.UserControls
{
    public class List : ItemsControl
    {
        /// <summary>
        /// Non-null exactly while scrolling is active; ScrollEnabled reports this.
        /// </summary>
        private DispatcherTimer tmr;
        /// <summary>
        /// Start position of a pass. It is negative when the increment differs from RowsVisible,
        /// which holds the first page on screen for extra ticks.
        /// </summary>
        private int minIndex;
        private int maxIndex;
        private int currentIndex;
        private int finishedCount;
        /// <summary>
        /// Table currently shown. ApplyData writes an Index value into each of its rows.
        /// </summary>
        private ListData data;
        /// <summary>
        /// Set when the window reaches the end. The next tick consumes it to count the pass and
        /// raise Finished.
        /// </summary>
        private bool finished;
        /// <summary>
        /// Pending data kept while DelayUpdate is on. Only the most recent value is kept, and it is
        /// applied at the next completed pass.
        /// </summary>
        private ListData newData;
        /// <summary>
        /// Bounds of the visible range computed by RowFilter: indexFrom is inclusive, indexTo
        /// exclusive.
        /// </summary>
        private int indexFrom;
        private int indexTo;

        #region List Properties

        public ListData Data
        {
            get { return this.data; }
            set
            {
                SetData(value);
            }
        }

        public List()
        {
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;

            ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Hidden);
            ScrollViewer.SetVerticalScrollBarVisibility(this, ScrollBarVisibility.Hidden);
            this.Focusable = false;
            this.BorderThickness = new Thickness(0);

            // Item template parsed from inline XAML: each row is drawn as a red 100 by 16 canvas
            // unless ItemTemplate is replaced.
            object dt = System.Windows.Markup.XamlReader.Parse(
                "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Canvas Background=\"Red\" Width=\"100\" Height=\"16\" /></DataTemplate>"
                );
            this.ItemTemplate = (DataTemplate)dt;

            // Scrolling stops on unload, and nothing restarts it on a later load; assigning data
            // or ScrollEnabled starts it again.
            this.Unloaded += List_Unloaded;
        }

        private void List_Unloaded(object sender, RoutedEventArgs e)
        {
            StopScroll();
        }

        private void StopScroll()
        {
            if (tmr != null)
            {
                tmr.Stop();
                tmr.Tick -= tmr_Tick;
                tmr = null;
            }
        }

        public bool ScrollEnabled
        {
            get { return tmr != null; }
            set
            {
                if (value)
                    StartScroll();
                else
                    StopScroll();
            }
        }

        /// <summary>
        /// Any existing timer is torn down first, so only one Tick handler is attached at a time.
        /// The interval is read from ChangeInterval at this point.
        /// </summary>
        private void StartScroll()
        {
            if (tmr != null)
                StopScroll();
            tmr = new System.Windows.Threading.DispatcherTimer();
            tmr.Interval = this.ChangeInterval;
            tmr.Tick += tmr_Tick;
            tmr.Start();
        }

        /// <summary>
        /// Without DelayUpdate the data is applied immediately. With DelayUpdate it is applied
        /// immediately only when nothing is shown yet; otherwise it waits for the end of the
        /// current pass.
        /// </summary>
        public void SetData(ListData data)
        {
            if (!DelayUpdate)
            {
                this.data = data;
                ApplyData();
                return;
            }
            if (this.data != null)
            {
                newData = data;
                return;
            }
            this.data = data;
            ApplyData();
        }

        private void ApplyData()
        {
            if (UpdateAndStartAgain)
                currentIndex = 0;
            if (data != null)
            {
                int i = 0;
                // Renumbers rows 0..n-1 in table order. The table must contain an Index column, or
                // the assignment throws.
                foreach (DataRow row in data.Table.Rows)
                {
                    row["Index"] = i++;
                }
                DefineIndices();
                currentIndex = minIndex;
                data.Table.DefaultView.RowFilter = RowFilter;
                this.ItemsSource = data.Table.DefaultView;
                // Every data assignment restarts the timer, so the first move happens a full
                // ChangeInterval after the new data appears.
                StartScroll();
                return;
            }
            // Null data stops scrolling but leaves the previous ItemsSource in place.
            StopScroll();
        }

        private void DefineIndices()
        {
            if (data == null)
                return;
            // Example: RowsVisible 5 and increment 1 give num 2 and minIndex -2, so the first page
            // stays for two extra ticks before moving. In page mode (increment equal to
            // RowsVisible) the pass starts at 0.
            int num = (RowIncrementPerChange == RowsVisible) ? 0 : (RowIncrementPerChange * 2);
            minIndex = -1 * num;
            // Last valid row index; it is -1 for an empty table.
            maxIndex = data.Table.Rows.Count - 1;
        }

        [Category("List")]
        public TimeSpan ChangeInterval
        {
            get { return (TimeSpan)GetValue(ChangeIntervalProperty); }
            set { SetValue(ChangeIntervalProperty, value); }
        }

        [Category("List")]
        public int RowIncrementPerChange
        {
            get { return (int)GetValue(RowIncrementPerChangeProperty); }
            set { SetValue(RowIncrementPerChangeProperty, value); }
        }

        [Category("List")]
        public int RowsVisible
        {
            get { return (int)GetValue(RowsVisibleProperty); }
            set { SetValue(RowsVisibleProperty, value); }
        }

        public bool SuppressFinished
        {
            get { return (bool)GetValue(SuppressFinishedProperty); }
            set { SetValue(SuppressFinishedProperty, value); }
        }

        [Category("List")]
        public bool DelayUpdate
        {
            get { return (bool)GetValue(DelayUpdateProperty); }
            set { SetValue(DelayUpdateProperty, value); }
        }

        [Category("List")]
        public bool UpdateAndStartAgain
        {
            get { return (bool)GetValue(UpdateAndStartAgainProperty); }
            set { SetValue(UpdateAndStartAgainProperty, value); }
        }

        [Category("List")]
        public Brush RowBackground
        {
            get { return (Brush)GetValue(RowBackgroundProperty); }
            set { SetValue(RowBackgroundProperty, value); }
        }

        [Category("List")]
        public Brush AlternateRowBackground
        {
            get { return (Brush)GetValue(AlternateRowBackgroundProperty); }
            set { SetValue(AlternateRowBackgroundProperty, value); }
        }
        #endregion

        # region List methods

        /// <summary>
        /// Builds a DataView filter on the Index column and stores the bounds in indexFrom and
        /// indexTo. Example with 10 rows, RowsVisible 5 and increment 1: currentIndex -2 gives
        /// Index&gt;=0 AND Index&lt;5, and currentIndex 6 gives 6..11, which slides back to
        /// Index&gt;=5 AND Index&lt;10. The last page therefore stays full.
        /// </summary>
        private string RowFilter
        {
            get
            {
                indexFrom = (currentIndex >= 0) ? currentIndex : 0;
                indexTo = indexFrom + RowsVisible;
                // In scrolling mode the window is pulled back so it never runs past the last row.
                // In page mode the last page may be partly filled, and a start beyond maxIndex
                // wraps to the first page.
                if ((this.RowsVisible != this.RowIncrementPerChange))
                {
                    while (indexTo > data.Table.Rows.Count)
                    {
                        indexTo--;
                        indexFrom--;
                    }
                }
                else if (indexFrom > maxIndex)
                {
                    indexFrom = 0;
                    indexTo = indexFrom + RowsVisible;
                }
                return "Index>=" + indexFrom + " AND Index<" + indexTo;
            }
        }

        /// <summary>
        /// Switches to page mode, where each change shows the next full page of rows, and applies
        /// the new filter at once. minIndex is left as it was.
        /// </summary>
        public void SetRowsAndPerChange(int rows)
        {
            RowsVisible = rows;
            RowIncrementPerChange = rows;
            if (data != null)
                data.Table.DefaultView.RowFilter = RowFilter;
        }

        static List()
        {
            // Defaults are one change per second, one row per change, five visible rows, and
            // white/WhiteSmoke row brushes.
            ChangeIntervalProperty =
                DependencyProperty.Register(
                    "ChangeInterval",
                    typeof(TimeSpan), typeof(List),
                    new FrameworkPropertyMetadata(
                        new TimeSpan(0, 0, 1),
                        new PropertyChangedCallback(OnChangeIntervalChanged)
                    ));
            RowIncrementPerChangeProperty =
                DependencyProperty.Register(
                    "RowIncrementPerChange",
                    typeof(int), typeof(List),
                    new FrameworkPropertyMetadata(
                        1,
                        new PropertyChangedCallback(OnRowIncrementPerChangeChanged)
                    ));
            RowsVisibleProperty =
                DependencyProperty.Register(
                    "RowsVisible",
                    typeof(int), typeof(List),
                    new FrameworkPropertyMetadata(
                        5,
                        new PropertyChangedCallback(OnRowsVisibleChanged)
                    ));
            RowBackgroundProperty =
                DependencyProperty.Register(
                    "RowBackground",
                    typeof(System.Windows.Media.Brush), typeof(List),
                    new FrameworkPropertyMetadata(
                        System.Windows.Media.Brushes.White,
                        new PropertyChangedCallback(OnRowBackgroundChanged)
                    ));
            AlternateRowBackgroundProperty =
                DependencyProperty.Register(
                    "AlternateRowBackground",
                    typeof(System.Windows.Media.Brush), typeof(List),
                    new FrameworkPropertyMetadata(
                        System.Windows.Media.Brushes.WhiteSmoke,
                        new PropertyChangedCallback(OnAlternateRowBackgroundChanged)
                    ));
            // Shares BaseWindow's SuppressFinished property, so a value set through either owner's
            // property identifier is the same property.
            SuppressFinishedProperty =
                BaseWindow.SuppressFinishedProperty.AddOwner(typeof(List));
            DelayUpdateProperty =
                DependencyProperty.Register(
                    "DelayUpdate", typeof(bool), typeof(List),
                    new FrameworkPropertyMetadata(false)
                );
            UpdateAndStartAgainProperty =
                DependencyProperty.Register(
                    "UpdateAndStartAgain", typeof(bool), typeof(List),
                    new FrameworkPropertyMetadata(true)
                );
            // Data and ItemsSource use coercion as a hook: a DataTable is wrapped in a ListData
            // and passed to SetData.
            DataProperty =
                DependencyProperty.Register("Data", typeof(DataTable), typeof(List),
                    new FrameworkPropertyMetadata(null, new CoerceValueCallback(OnDataChanged)));
            ItemsSourceProperty =
                DependencyProperty.Register("ItemsSource", typeof(DataTable), typeof(List),
                    new FrameworkPropertyMetadata(null, new CoerceValueCallback(OnItemsSourceChanged)));
            LogOccuredEvent = BaseWindow.LogOccuredEvent.AddOwner(typeof(List));
            FinishedEvent = BaseWindow.FinishedEvent.AddOwner(typeof(List));
            FinishCountdownEvent = BaseWindow.FinishCountdownEvent.AddOwner(typeof(List));
        }

        public static DependencyProperty ChangeIntervalProperty;
        public static DependencyProperty RowIncrementPerChangeProperty;
        public static DependencyProperty RowsVisibleProperty;
        public static DependencyProperty RowBackgroundProperty;
        public static DependencyProperty AlternateRowBackgroundProperty;
        public static DependencyProperty SuppressFinishedProperty;
        public const string catList = "List";
        public static DependencyProperty RowElementMarginProperty;
        public static DependencyProperty DelayUpdateProperty;
        public static DependencyProperty UpdateAndStartAgainProperty;
        public static DependencyProperty DataProperty;
        public static DependencyProperty ItemsSourceProperty;
        public static readonly RoutedEvent LogOccuredEvent;
        public static readonly RoutedEvent FinishedEvent;
        public static readonly RoutedEvent FinishCountdownEvent;

        /// <summary>
        /// The coerced value is always null, so the property itself never holds the table. Values
        /// that are not DataTables are ignored, which also means assigning null does not clear the
        /// list.
        /// </summary>
        private static object OnItemsSourceChanged(DependencyObject sender, object baseValue)
        {
            List list = sender as List;
            DataTable dt = baseValue as DataTable;
            if (dt != null)
            {
                ListData data = new ListData();
                data.Table = dt;
                list.SetData(data);
            }
            return null;
        }

        private static object OnDataChanged(DependencyObject sender, object baseValue)
        {
            List list = sender as List;
            DataTable dt = baseValue as DataTable;
            if (dt != null)
            {
                ListData data = new ListData();
                data.Table = dt;
                list.SetData(data);
            }
            return null;
        }

        /// <summary>
        /// Restarting an enabled timer applies the new interval and also restarts the wait for the
        /// next tick. A stopped or absent timer picks up the value on the next StartScroll.
        /// </summary>
        private static void OnChangeIntervalChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            List list = sender as List;
            list.ChangeInterval = (TimeSpan)e.NewValue;
            if (list.tmr != null)
            {
                if (list.tmr.IsEnabled)
                {
                    list.tmr.Stop();
                    list.tmr.Interval = list.ChangeInterval;
                    list.tmr.Start();
                }
            }
        }

        private static void OnRowIncrementPerChangeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            List list = sender as List;
            list.RowIncrementPerChange = (int)e.NewValue;
        }

        /// <summary>
        /// A pass ends over two ticks: the tick that reaches the end sets finished, and the next
        /// one counts the pass and raises Finished. If pending data exists, that tick applies it
        /// and does not advance the window.
        /// </summary>
        private void tmr_Tick(object sender, EventArgs e)
        {
            try
            {
                if (finished)
                {
                    finishedCount += 1;

                    if (!SuppressFinished)
                        this.RaiseEvent(new FinishedRoutedEventArgs(FinishedEvent, this, finishedCount, this.Name));
                    finished = false;
                    if (DelayUpdate && newData != null)
                    {
                        this.data = newData;
                        newData = null;
                        ApplyData();
                        return;
                    }
                }

                // Do the scroll and alert if done
                currentIndex += this.RowIncrementPerChange;
                if (currentIndex > maxIndex)
                    currentIndex = 0;
                // Marks the pass finished as soon as the next move would go past the last row,
                // while the final window is still shown.
                if (currentIndex + RowIncrementPerChange > maxIndex)
                    finished = true;
                data.Table.DefaultView.RowFilter = RowFilter;
            }
            catch (Exception ex)
            {
                this.RaiseEvent(new LogOccuredRoutedEventArgs(LogOccuredEvent, this, "Exception when changing UserControls:List.tmr_Tick: " + ex.Message));
            }
        }

        private static void OnRowsVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            List list = sender as List;
            list.RowsVisible = (int)e.NewValue;
        }

        private static void OnRowBackgroundChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            List list = sender as List;
            list.RowBackground = (System.Windows.Media.Brush)e.NewValue;
        }

        private static void OnAlternateRowBackgroundChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            List list = sender as List;
            list.AlternateRowBackground = (System.Windows.Media.Brush)e.NewValue;
        }
        #endregion
    }

    /// <summary>
    /// Wraps a DataTable whose constructor adds Index, Selected and Zebra columns. List replaces
    /// Table outright when given a bare DataTable, and then those columns are not added.
    /// </summary>
    [Serializable()]
    public class ListData
    {
        public DataTable Table = new DataTable();

        public ListData()
        {
            Table.Columns.Add("Index", typeof(int));
            Table.Columns.Add("Selected", typeof(bool));
            Table.Columns.Add("Zebra", typeof(bool));
        }

        /// <summary>
        /// Numbers rows from 0 and sets Zebra on alternate rows. Because i is incremented before
        /// the test, the first row gets true, the second false, and so on.
        /// </summary>
        public void Update()
        {

            int i = 0;
            foreach (DataRow row in Table.Rows)
            {
                row["Index"] = i++;
                row["Zebra"] = i % 2 == 1;
            }
        }

        public override string ToString()
        {
            return Table.Rows.Count + " rows";
        }
    }


}

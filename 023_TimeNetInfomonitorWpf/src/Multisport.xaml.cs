/*
 * Window that shows result list, live and pre-finish data in three grids, plus a server clock. The
 * On... methods store each incoming packet and rebind their grid. Two comboboxes filter the result
 * list by group and the live list by measurement point, and entry 0 is always the localized "All".
 * Column widths come from App.Settings on load and are written back on unload, when the window
 * also clears its reference in App.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TimeNet.InfomonitorWpf.Localization;
using TimeNet.Packets.Multisport;
using evdaro.Communication.Packets;
using TimeNet.Packets;

namespace TimeNet.InfomonitorWpf
{
    public partial class Multisport : Window
    {
        /// <summary>
        /// Null until the first OnResultlist call, which is the only place it is set.
        /// </summary>
        private List<ResultlistCompetitor> resultlistCompetitors;
        App app;
        List<string> _measurementPoints;
        /// <summary>
        /// Kept so the live grid can be filtered again when the measurement point selection
        /// changes.
        /// </summary>
        private Live _live;

        /// <summary>
        /// Rebuilds the combobox right away only if the window is already loaded; before that,
        /// Window_Loaded builds it.
        /// </summary>
        public List<string> MeasurementPoints { get => _measurementPoints; internal set { _measurementPoints = value; if (IsLoaded) SetMeasurementPointCombobox(); } }

        public Multisport(List<string> measurementPoints)
        {
            // IsLoaded is still false here, so the setter does not touch the combobox yet.
            MeasurementPoints = measurementPoints;

            InitializeComponent();

            app = System.Windows.Application.Current as App;
        }

        // --------------------- Events ----------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The same width settings feed the result, pre-finish and live grids.
            Settings settings = App.Settings;

            // Datengrid Result
            columnFinishFlag.Width = settings.WidthFinishFlag;
            columnRank.Width = settings.WidthRank;
            columnBib.Width = settings.WidthBib;
            columnName.Width = settings.WidthName;
            columnNation.Width = settings.WidthNation;
            columnNation.Header = settings.HeaderNation;
            columnTime.Width = settings.WidthTime;
            columnGroup.Width = settings.WidthGroup;

            // Datengrid PreFinish

            preFinishColumnBib.Width = settings.WidthBib;
            preFinishColumnName.Width = settings.WidthName;
            preFinishColumnNation.Width = settings.WidthNation;
            preFinishColumnNation.Header = settings.HeaderNation;
            preFinishColumnTime.Width = settings.WidthTime;
            preFinishColumnGroup.Width = settings.WidthGroup;
            // The pre-finish area starts at zero width and only appears once OnPreFinish receives
            // data.
            PreFinishColumn.Width = new GridLength(0);

            // Datengrid Live
            liveColumnFlag.Width = settings.WidthFinishFlag;
            liveColumnBib.Width = settings.WidthBib;
            liveColumnName.Width = settings.WidthName;
            liveColumnNation.Width = settings.WidthNation;
            liveColumnNation.Header = settings.HeaderNation;
            liveColumnTime.Width = settings.WidthTime;
            liveColumnGroup.Width = settings.WidthGroup;
            liveColumnRank.Width = settings.WidthRank;
            liveColumnMeasurementPoint.Width = settings.WidthMeasurementPoint;

            SetMeasurementPointCombobox();



            // The window is in Normal state at this point, so ChangeWindowMode switches it to
            // maximized without a border.
            if (app.Halted)
            {
                ChangeWindowMode();
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Referenz auf Multisport Window in App entfernen
            (Application.Current as App).MultisportWindow = null;

            Settings settings = App.Settings;

            // Only the result grid widths and the live measurement point column are saved;
            // resizing the pre-finish or live columns is not kept.
            settings.WidthFinishFlag = columnFinishFlag.ActualWidth;
            settings.WidthRank = columnRank.ActualWidth;
            settings.WidthBib = columnBib.ActualWidth;
            settings.WidthName = columnName.ActualWidth;
            settings.WidthNation = columnNation.ActualWidth;
            settings.WidthTime = columnTime.ActualWidth;
            settings.WidthGroup = columnGroup.ActualWidth;
            settings.WidthMeasurementPoint = liveColumnMeasurementPoint.ActualWidth;
        }

        public void OnClock(Ping ping)
        {
            lblClock.Content = ping.ServerTime;
        }

        internal void OnPreFinish(PreFinish preFinish)
        {
            lvPreFinish.ItemsSource = preFinish.Competitors;
            PreFinishColumn.Width = new GridLength(1, GridUnitType.Star);
        }

        internal void OnLive(Live live)
        {
            _live = live;

            ShowLive();
        }

        internal void OnResultlist(Resultlist resultlist)
        {
            List<ResultlistCompetitor> competitors = resultlist.Competitors;
            this.resultlistCompetitors = competitors;
            SetGroupCombobox();
            ShowResultlist();
        }

        private void ShowResultlist()
        {
            // Any index other than 0 filters by the selected group name, compared as a string.
            if (cbGroup.SelectedIndex == 0)
                lvRanking.ItemsSource = resultlistCompetitors;
            else
                lvRanking.ItemsSource = resultlistCompetitors.Where(e => e.Group == cbGroup.SelectedItem.ToString());
        }

        /// <summary>
        /// Keeps the earlier choice by value, not by position, because group order can change
        /// between result lists. The handler is detached so that clearing and refilling do not call
        /// ShowResultlist, which OnResultlist calls once afterwards.
        /// </summary>
        private void SetGroupCombobox()
        {
            // SelectionChanged Event deaktivieren
            cbGroup.SelectionChanged -= CbGroup_SelectionChanged;

            // This is -1 when nothing was selected yet, and 0 for "All".
            int index = cbGroup.SelectedIndex;

            object selectedObject = cbGroup.SelectedItem;

            // ComboBox leeren
            cbGroup.Items.Clear();

            // Fügt den Eintrag "Alle" am Anfang der Combobox ein
            cbGroup.Items.Add(app.Localization.GetText("All"));

            // Fügt am Ende der Combobox alle Gruppen hinzu
            foreach (IGrouping<string, ResultlistCompetitor> item in resultlistCompetitors.GroupBy(e => e.Group))
            {
                cbGroup.Items.Add(item.Key);
            }

            // On the first call the index is -1, so Math.Max selects 0. If "W" was at index 2
            // among groups M and W, and the new list has only W, then "W" is selected again at
            // index 1.
            if (index <= 0)
            {
                // noch keine Gruppen ausgewählt, also:

                cbGroup.SelectedIndex = Math.Max(0, index); // Gruppenauswahlfeld immer mit Eintrag "Alle" initialisieren;
            }
            else
            {
                // vorher schon eine Gruppe ausgewählt --> suche am aktualisierten Datensatz die ausgewählte Gruppe

                if (!cbGroup.Items.Contains(selectedObject))
                {
                    // aber Gruppe nicht mehr vorhanden --> stattdessen auf "Alle" springen
                    cbGroup.SelectedIndex = 0;
                }
                else
                {
                    // gefunden
                    cbGroup.SelectedItem = selectedObject;
                }
            }

            cbGroup.SelectionChanged += CbGroup_SelectionChanged;
        }

        private void CbGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowResultlist();
        }

        private void btnFullscreen_Click(object sender, RoutedEventArgs e)
        {
            ChangeWindowMode();
        }

        private void ChangeWindowMode()
        {
            // Normal or Minimized goes to borderless maximized; Maximized returns to a normal
            // bordered window.
            if (WindowState == WindowState.Normal || WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Maximized;
                WindowStyle = WindowStyle.None;
            }
            else
            {
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.SingleBorderWindow;
            }
        }

        private void ShowLive()
        {
            // The combobox can change before any live packet arrives, so nothing is bound until
            // then.
            if (_live == null)
            {
                return;
            }

            // SetMeasurementPointCombobox never selects an entry, so an empty selection after a
            // rebuild is treated like "All".
            if (cbLiveMeasurementPoint.SelectedIndex == 0 || cbLiveMeasurementPoint.SelectedItem == null)
            {
                lvLive.ItemsSource = _live.Competitors;
            }
            else
            {
                lvLive.ItemsSource = _live.Competitors.Where(e => e.MeasurementPoint == cbLiveMeasurementPoint.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// The handler is detached while the items are rebuilt so that the live grid is not
        /// filtered again, and the selection is left empty.
        /// </summary>
        private void SetMeasurementPointCombobox()
        {
            // SelectionChanged Event deaktivieren
            cbLiveMeasurementPoint.SelectionChanged -= LiveMeasurementPointCombobox_SelectionChanged;

            // ComboBox leeren
            cbLiveMeasurementPoint.Items.Clear();

            // Fügt den Eintrag "Alle" am Anfang der Combobox ein
            cbLiveMeasurementPoint.Items.Add(app.Localization.GetText("All"));

            // Fügt am Ende der Combobox alle Messpunkte hinzu
            foreach (string measurementPoint in MeasurementPoints)
            {
                cbLiveMeasurementPoint.Items.Add(measurementPoint);
            }

            cbLiveMeasurementPoint.SelectionChanged += LiveMeasurementPointCombobox_SelectionChanged;
        }

        private void LiveMeasurementPointCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowLive();
        }
    }
}

/*
 * Loads bib numbers from the first column of the first sheet of an .xlsx workbook into a grid, one
 * row per sheet row. The save button hands the bibs, in grid order, to the App's Logging object,
 * which builds commands from them and runs them with the status control and the clicked button.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using C1.WPF.Excel;
using evdaro.Wpf;
using Microsoft.Win32;

namespace QuariRex
{
    public partial class StartingOrderControl
    {
        private App _app;
        private ObservableCollection<StartingOrder> _items = new ObservableCollection<StartingOrder>();

        public StartingOrderControl()
        {
            InitializeComponent();
        }

        private void UserControlLoaded(object sender, EventArgs e)
        {
            _app = Application.Current as App;
            StartingOrderDataGrid.ItemsSource = _items;
        }

        private void LoadExcelButton_OnClick(Object sender, RoutedEventArgs e)
        {
            var opd = new OpenFileDialog();
            opd.Filter = "Excel files (*.xlsx)|*.xlsx";

            if (opd.ShowDialog() == true)
            {
                // The grid is cleared before reading, so a read that fails partway keeps the rows
                // read before the error.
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
            for (var row = 0; row < sheet.Rows.Count; row++)
            {
                // An empty cell converts to 0, while text that is not a number throws and ends the
                // load through the catch in the caller.
                var i = Convert.ToInt32(sheet[row, 0].Value);
                var so = new StartingOrder();
                so.Bib = i;
                // Positions count up from 1 in sheet order.
                so.StartPos = _items.Count + 1;
                _items.Add(so);
            }
        }

        private void SaveStartingOrderButton_Click(object sender, RoutedEventArgs e)
        {
            var bibs = _items.Select(i => i.Bib).ToList<int>();
            _app.Logging.RunCommandsWithIndicator(_app.Logging.BuildIntPacketCommands(bibs), SaveStatusControl, sender as Control);
        }
    }
}

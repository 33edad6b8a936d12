/*
 * A dialog that loads an Excel workbook into a read-only grid. The user maps each grid column to
 * one of the caller's menu items through a context menu on a header or a cell. A click records the
 * column, a chosen item is stored on the matching Workbook.Columns entry, and the header shows the
 * item's caption. Mappings can be saved to and loaded from XML as one menu item Tag per column
 * position, together with the uppercase-lastname flag. A workbook must be loaded through Filename
 * or OpenWorkbook before mappings are loaded or saved.
 */
using evdaro.Settings;
using evdaro.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace evdaro.Excel {
    /// <summary>
    /// Interaction logic for ExcelImportWindow.xaml
    /// </summary>
    public partial class ExcelImportWindow : Window {
        /// <summary>
        /// Only the constructor that takes menu items builds this menu, with "None" first, then a
        /// separator, then the caller's items.
        /// </summary>
        ContextMenu contextMenu;
        /// <summary>
        /// The caller's items, which LoadColumnMapping searches by Tag. This may be null.
        /// </summary>
        List<MenuItem> menuItems;

        public ExcelImportWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so that the XAML controls exist before the menu
        /// is built. Every item, "None" included, routes its Click to menuItem_Click.
        /// </summary>
        public ExcelImportWindow(List<MenuItem> menuItems = null) :this() {
            contextMenu = new ContextMenu();

            this.menuItems = menuItems;
            var noneMenuItem = new MenuItem {
                Header = Strings.None,
                Tag = "None"
            };
            noneMenuItem.Click += menuItem_Click;

            contextMenu.Items.Add(noneMenuItem);
            contextMenu.Items.Add(new Separator());

            if (menuItems != null) {
                foreach (var menuItem in menuItems) {
                    menuItem.Click += menuItem_Click;
                    contextMenu.Items.Add(menuItem);
                }
            }
        }

        private void CancelButton_Click(object sender ,RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }

        void menuItem_Click(object sender,RoutedEventArgs e) {
            var mi = sender as MenuItem;
            AssignMenuItemToColumn(mi);
        }

        /// <summary>
        /// A negative index means a context-menu click. In that case the column is the one last
        /// clicked, and its DisplayIndex serves as its position in Workbook.Columns. A non-negative
        /// index comes from a loaded mapping file.
        /// </summary>
        void AssignMenuItemToColumn(MenuItem menuItem,int columnnIndex = -1) {
            DataGridColumn dataGridColumn;
            if (columnnIndex < 0) {

                // Context Menu
                // Assign this menu item to the clicked on column
                dataGridColumn = this.clickedOnColumn;
                columnnIndex = dataGridColumn.DisplayIndex;

            } else {

                // Load mapping from file
                dataGridColumn = DataGrid.Columns[columnnIndex];
            }

            // The "None" item clears both the header text and the stored mapping for this column.
            if ((string)menuItem.Tag == "None") {
                dataGridColumn.Header = "";
                this.Workbook.Columns[columnnIndex].MenuItem = null;
                return;
            }
            dataGridColumn.Header = menuItem.Header;
            // The MenuItem itself is stored, and SaveColumnMapping later reads its Tag.
            this.Workbook.Columns[columnnIndex].MenuItem = menuItem;
        }

        private void OkButton_Click(object sender,RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Stays null until Filename is set, and every mapping and selection method reads it.
        /// </summary>
        public ExcelWorkbook Workbook { get; set; }

        private void OpenWorkbookButton_Click(object sender ,RoutedEventArgs e) {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Filter = "Excel Workbooks (*.xls, *.xlsx, *.xlsm)|*.xls;*.xlsx;*.xlsm";

            if (dlg.ShowDialog().GetValueOrDefault()) {
                OpenWorkbook(dlg.FileName);
            }
        }

        /// <summary>
        /// ShowContextMenu sets this before opening the menu, and AssignMenuItemToColumn reads it
        /// when an item is clicked.
        /// </summary>
        private DataGridColumn clickedOnColumn;

        /// <summary>
        /// The workbook's file: setting it loads and shows the workbook, and throws when the file
        /// cannot be read.
        /// </summary>
        public string Filename {
            get { return FilenameTextBlock.Text; }
            set {
                // The old columns are removed before the new workbook is read, so a reload never
                // shows stale columns.
                DataGrid.Columns.Clear();
                Workbook = new ExcelWorkbook(value);
                FilenameTextBlock.Text = value;

                int i = 0;
                foreach (var column in Workbook.Columns) {
                    DataGrid.Columns.Add(new DataGridTextColumn {
                        IsReadOnly = true,
                        Header = column.Caption,
                        Binding = new System.Windows.Data.Binding("Cells[" + i.ToString() + "]")
                    });
                    i++;
                }

                DataGrid.ItemsSource = Workbook.Rows;
            }
        }

        /// <summary>
        /// Added to the window's title, to say what the columns are mapped for.
        /// </summary>
        public string AppendText {
            // Set-only, and every assignment appends another " - value" to the current title.
            set { Title += " - " + value; }
        }

        /// <summary>
        /// On failure the error is shown, the window closes and false is returned, so callers
        /// should check the result before using Workbook.
        /// </summary>
        public bool OpenWorkbook(string filename) {
            try {
                Filename = filename;
                return true;
            } catch (Exception ex) {
                MessageBox.Show(Strings.UnableToLoadExcelFile + "\n\n" + ex.Message,Strings.Error,MessageBoxButton.OK,MessageBoxImage.Warning);
                Close();
                return false;
            }
        }

        private void Cell_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ShowContextMenu(e);
        }

        void ShowContextMenu(System.Windows.Input.MouseButtonEventArgs e) {
            // Walks up the visual tree from the clicked element to the nearest cell or column
            // header.
            var dataGridCellBorder = (DependencyObject)e.OriginalSource;

            while (dataGridCellBorder != null && !(dataGridCellBorder is DataGridCell || dataGridCellBorder is DataGridColumnHeader)) {
                dataGridCellBorder = VisualTreeHelper.GetParent(dataGridCellBorder);
            }

            if (dataGridCellBorder == null) {
                // Clicks outside any cell or header return here without being marked handled.
                return;
            }

            if (dataGridCellBorder is DataGridColumnHeader) {
                var header = dataGridCellBorder as DataGridColumnHeader;
                clickedOnColumn = header.Column;
                contextMenu.PlacementTarget = header;
                contextMenu.IsOpen = true;
            }

            if (dataGridCellBorder is DataGridCell) {
                var cell = dataGridCellBorder as DataGridCell;
                clickedOnColumn = cell.Column;
                contextMenu.PlacementTarget = cell;
                contextMenu.IsOpen = true;
            }
            // Marking the event handled stops it from bubbling on, so the second handler does not
            // reopen the menu.
            e.Handled = true;
        }

        private void ColumnHeader_MouseUp(object sender , System.Windows.Input.MouseButtonEventArgs e) {
            ShowContextMenu(e);
        }

        /// <summary>
        /// An empty filename returns a new, empty mapping and leaves the grid untouched.
        /// </summary>
        public ExcelImportColumnMapping LoadColumnMapping(string filename) {
            if (!String.IsNullOrEmpty(filename)) {
                var m = Settings.XMLSettings.LoadFromFile<ExcelImportColumnMapping>(filename);

                LastnameUppercaseCheckbox.IsChecked = m.LastnameUppercase;

                // The loop stops at the shorter of the saved list and the workbook's columns.
                // Saved ["A","","Z"] against two columns maps column 0 to the item tagged "A",
                // sets column 1 to None, and ignores "Z".
                for (int columnIndex = 0; columnIndex < Math.Min(m.ColumnMappings.Count,Workbook.Columns.Count); columnIndex++) {
                    // Each column starts at the "None" item, so an empty or unmatched tag clears
                    // that column.
                    var menuItem = contextMenu.Items[0] as MenuItem;
                    string tag = m.ColumnMappings[columnIndex];
                    if (!String.IsNullOrEmpty(tag)) {
                        var mi = menuItems.FirstOrDefault(item=>(string)item.Tag == tag);
                        if (mi != null) {
                            menuItem = mi;
                        }
                    }
                    AssignMenuItemToColumn(menuItem,columnIndex);
                }
                return m;
            }
            return new ExcelImportColumnMapping();
        }

        public ExcelImportColumnMapping SaveColumnMapping(string filename) {
            ExcelImportColumnMapping m = new ExcelImportColumnMapping();
            m.LastnameUppercase = LastnameUppercaseCheckbox.IsChecked.GetValueOrDefault();
            foreach (var w in Workbook.Columns) {

                // There is one entry per workbook column, in order, with "" for an unmapped
                // column, which is the format LoadColumnMapping reads back.
                m.ColumnMappings.Add((w.MenuItem != null && w.MenuItem.Tag != null) ? w.MenuItem.Tag.ToString() : "");
            }
            m.SaveToFile(filename);
            return m;
        }

        private void CheckBox_Unchecked(object sender ,RoutedEventArgs e) {

        }

        private void DataGrid_SelectionChanged(object sender ,SelectionChangedEventArgs e) {
            // Copies the grid's selection onto each row's IsSelected, so rows that are no longer
            // selected are reset to false.
            foreach (var row in Workbook.Rows) {
                row.IsSelected = DataGrid.SelectedItems.Contains(row);
            }
        }

    }

    /// <summary>
    /// Persisted through XMLSettings, with ColumnMappings holding one tag per column position.
    /// </summary>
    public class ExcelImportColumnMapping : Settings.XMLSettings {
        public bool LastnameUppercase { get; set; }
        public List<String> ColumnMappings { get; set; }

        public ExcelImportColumnMapping() {
            // Created here so that SaveColumnMapping can add to it straight away.
            ColumnMappings = new List<string>();
        }
    }
}

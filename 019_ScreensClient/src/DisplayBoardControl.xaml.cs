/*
 * Code-behind for a WPF control that operates a display board through the application's shared
 * DisplayBoard object, which serves as its data context. It also shows the board port's connection
 * state as a coloured rectangle, logs lines received on that port, and imports start and result
 * lists from .xlsx files. UserControl_Initialized must run first: it sets the app field that the
 * grid, import and button handlers read, and it subscribes to the board and port events. An import
 * goes through an ExcelImportWindow, where the user maps spreadsheet columns to menu items. Each
 * row is then read into a new list on DisplayBoard, and the grid is re-bound to that list.
 */
namespace ScreensClient
{
  using evdaro.Communication;
  using evdaro.Competition;
  using evdaro.Excel;
  using Microsoft.Win32;
  using Screens.Exchange;
  using Screens.Exchange.UserControls;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.IO.Ports;
  using System.Linq;
  using System.Text;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Media;
  using System.Windows.Shapes;
  using Translations = ScreensClient.Localization.Localization;

  public partial class DisplayBoardControl : UserControl
  {
    /// <summary>
    /// Set from Application.Current in UserControl_Initialized; the list, import and button
    /// handlers dereference it, so they depend on that event having run.
    /// </summary>
    App app;

    public DisplayBoardControl()
    {
      this.InitializeComponent();
    }

    private void UserControl_Initialized(object sender, EventArgs e)
    {
      // The "as" cast gives null when the current application is not an App, and the next line
      // would then throw.
      this.app = Application.Current as App;

      // The text boxes are the board's layout and caption texts.
      this.DataContext = this.app.DisplayBoard;
      // DisplayBoard_ResultlistChanged re-binds the result grid whenever the board raises this
      // event.
      this.app.DisplayBoard.ResultlistChanged += this.DisplayBoard_ResultlistChanged;

      this.app.DisplayBoardPort.LineReceived += this.Communication_LineReceived;
      this.app.DisplayBoardPort.PortConnectionStateChanged += this.Communication_PortConnectionStateChanged;
      // Invoked once by hand with the port's current state so the rectangle is correct from the
      // start, not only after the first state change.
      this.Communication_PortConnectionStateChanged(
        this.app.DisplayBoardPort,
        new PortConnectionStateChangedEventArgs { ConnectionState = this.app.DisplayBoardPort.ConnectionState });

      // Port names are read once at initialization, so ports that appear later are not offered
      // until the control is created again.
      this.PortComboBox.ItemsSource = SerialPort.GetPortNames().ToList();
      this.PortComboBox.SelectedItem = this.app.Settings.DisplayBoardPort.SerialSettings.Port;

      // The converter is asked for its standard values with a null context, and each value is
      // unboxed as an int to fill the baud rate list.
      this.BaudrateComboBox.ItemsSource = new evdaro.Communication.Serial.BaudrateConverter().GetStandardValues(null).Cast<int>().ToList();
      this.BaudrateComboBox.SelectedItem = this.app.Settings.DisplayBoardPort.SerialSettings.Baudrate;

      this.StartlistDataGrid.ItemsSource = this.app.DisplayBoard.StartlistEntries;
      this.ResultlistDataGrid.ItemsSource = this.app.DisplayBoard.ResultlistEntries;
    }

    /// <summary>
    /// Maps the state to a colour: Connected gives green, Connecting orange and Disconnected red.
    /// Any other enum value throws ArgumentOutOfRangeException instead of leaving the colour unset.
    /// </summary>
    private void Communication_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
    {
      Color color;

      switch (e.ConnectionState)
      {
        case enumConnectionState.Connected: color = Colors.Green; break;
        case enumConnectionState.Connecting: color = Colors.Orange; break;
        case enumConnectionState.Disconnected: color = Colors.Red; break;
        default: throw new ArgumentOutOfRangeException("Unknown connection state", e.ConnectionState, null);
      }

      this.StatusRectangle.Fill = new SolidColorBrush(color);
    }

    /// <summary>
    /// The newest line goes on top. The log is trimmed by clearing, not by dropping old lines: at
    /// 101 items the next line clears the list first, so the count falls back to 1.
    /// </summary>
    private void Communication_LineReceived(object sender, LineReceivedEventArgs e)
    {
      string line = e.Line;

      if (this.LogItemsControl.Items.Count > 100)
      {
        this.LogItemsControl.Items.Clear();
      }

      this.LogItemsControl.Items.Insert(0, line);
    }

    private void DisplayBoard_ResultlistChanged(object sender, EventArgs e)
    {
      // Setting the source to null first forces the grid to rebuild its rows; assigning the same
      // list reference again would not count as a change.
      this.ResultlistDataGrid.ItemsSource = null;
      this.ResultlistDataGrid.ItemsSource = this.app.DisplayBoard.ResultlistEntries;
    }

    private void btnSelectStartlistFile_Click(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog openFilenameDialog = new Microsoft.Win32.OpenFileDialog();
      openFilenameDialog.Filter = "Excel (*.xlsx)|*.xlsx";

      if (openFilenameDialog.ShowDialog() == true)
      {
        this.ExcelImportStartlist(openFilenameDialog.FileName);
      }
    }

    /// <summary>
    /// Builds one menu item per importable field and lets the user map spreadsheet columns to them
    /// in ExcelImportWindow. If the dialog is confirmed, it replaces the board's start list with
    /// one entry per workbook row.
    /// </summary>
    private void ExcelImportStartlist(string filename)
    {
      const string columnNameStartNumber = "StartNumber";
      const string columnNameLeftCaption = "LeftCaption";
      const string columnNameRightCaption = "RightCaption";
      const string columnNameLeftRightCaption = "LeftRightCaption";
      const string columnNameRightLeftCaption = "RightLeftCaption";
      const string columnNameCommaSeparatedCaption = "CommaSeparatedCaption";
      const string columnNameClub = "Club";
      const string columnNameCountry = "Country";
      const string columnNameYearOfBirth = "YearOfBirth";

      string leftCaption;
      string rightCaption;

      // Each Tag holds the untranslated column key and each Header its translated label. The
      // MenuItem objects themselves are later passed to GetString to read the cell mapped to that
      // field.
      MenuItem leftCaptionMenuItem = new MenuItem { Header = Translations.GetText(columnNameLeftCaption), Tag = columnNameLeftCaption };
      MenuItem rightCaptionMenuItem = new MenuItem { Header = Translations.GetText(columnNameRightCaption), Tag = columnNameRightCaption };
      MenuItem rightLeftCaptionMenuItem = new MenuItem { Header = Translations.GetText(columnNameRightLeftCaption), Tag = columnNameRightLeftCaption };
      MenuItem leftRightCaptionMenuItem = new MenuItem { Header = Translations.GetText(columnNameLeftRightCaption), Tag = columnNameLeftRightCaption };
      MenuItem commaSeparatedCaptionMenuItem = new MenuItem { Header = Translations.GetText(columnNameCommaSeparatedCaption), Tag = columnNameCommaSeparatedCaption };
      MenuItem yearOfBirthMenuItem = new MenuItem { Header = Translations.GetText(columnNameYearOfBirth), Tag = columnNameYearOfBirth };
      MenuItem startNumberMenuItem = new MenuItem { Header = Translations.GetText(columnNameStartNumber), Tag = columnNameStartNumber };
      MenuItem countryMenuItem = new MenuItem { Header = Translations.GetText(columnNameCountry), Tag = columnNameCountry };
      MenuItem clubMenuItem = new MenuItem { Header = Translations.GetText(columnNameClub), Tag = columnNameClub };

      // This list sets which fields the import window offers and in what order; the right caption
      // comes before the left.
      List<MenuItem> menuItems = new List<MenuItem>
      {
        rightCaptionMenuItem,
        leftCaptionMenuItem,
        rightLeftCaptionMenuItem,
        leftRightCaptionMenuItem,
        commaSeparatedCaptionMenuItem,
        countryMenuItem,
        clubMenuItem,
        startNumberMenuItem,
        yearOfBirthMenuItem,
      };

      string appendText = Translations.GetText("txtStartlistXlsxMapColumns");

      ExcelImportWindow window;
      // Constructing the window or assigning the file name may fail. Any exception is reported
      // with the translated "could not read Excel" message and the import is abandoned.
      try
      {
        window = new ExcelImportWindow(menuItems);
        window.Filename = filename;
      }
      catch (Exception)
      {
        System.Windows.MessageBox.Show(Translations.GetText("strKeyCouldNotReadExcelNotInstalled"),
          Translations.GetText("strKeyError"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return;
      }

      window.AppendText = appendText;

      bool? dialogResult = window.ShowDialog();
      if (dialogResult == true)
      {
        // The mapping is stored in the user's documents folder under the translated prompt text
        // plus ".xml", and only when the dialog is confirmed. Its LastnameUppercase flag is used
        // below.
        ExcelImportColumnMapping mapping = window.SaveColumnMapping(System.IO.Path.Combine(this.app.Path.MyDocumentsPath, appendText + ".xml"));

        // A new list replaces the old one, so an import never appends to entries from an earlier
        // import.
        this.app.DisplayBoard.StartlistEntries = new List<StartlistEntry>();

        foreach (ExcelWorkbookRow workbookRow in window.Workbook.Rows)
        {
          StartlistEntry startlistEntry = new StartlistEntry();
          this.app.DisplayBoard.StartlistEntries.Add(startlistEntry);

          // Captions are filled in order of precedence: the separate left and right columns first,
          // then LeftRight, RightLeft and CommaSeparated. Each combined column overwrites both
          // captions only when its cell is non-empty, so the last non-empty source wins.
          startlistEntry.LeftCaption = workbookRow.GetString(leftCaptionMenuItem);
          startlistEntry.RightCaption = workbookRow.GetString(rightCaptionMenuItem);

          string text = workbookRow.GetString(leftRightCaptionMenuItem);
          if (!string.IsNullOrEmpty(text))
          {
            CaptionParser.SplitLeftRight(text, out leftCaption, out rightCaption);
            startlistEntry.LeftCaption = leftCaption;
            startlistEntry.RightCaption = rightCaption;
          }

          text = workbookRow.GetString(rightLeftCaptionMenuItem);
          if (!string.IsNullOrEmpty(text))
          {
            // SplitRightLeft takes its out arguments right first, which is why rightCaption comes
            // before leftCaption here.
            CaptionParser.SplitRightLeft(text, out rightCaption, out leftCaption);
            startlistEntry.LeftCaption = leftCaption;
            startlistEntry.RightCaption = rightCaption;
          }

          text = workbookRow.GetString(commaSeparatedCaptionMenuItem);
          if (!string.IsNullOrEmpty(text))
          {
            CaptionParser.SplitCommaSeparated(text, out leftCaption, out rightCaption);
            startlistEntry.LeftCaption = leftCaption;
            startlistEntry.RightCaption = rightCaption;
          }

          // Uppercasing runs after every caption source has been applied, so it affects whichever
          // left caption won. The null check covers rows where no caption column was mapped or
          // filled.
          if (mapping.LastnameUppercase && startlistEntry.LeftCaption != null)
          {
            startlistEntry.LeftCaption = startlistEntry.LeftCaption.ToUpper();
          }

          startlistEntry.YearOfBirth = workbookRow.GetString(yearOfBirthMenuItem);
          startlistEntry.Bib = workbookRow.GetString(startNumberMenuItem);
          startlistEntry.Club = workbookRow.GetString(clubMenuItem);
          startlistEntry.Nation = workbookRow.GetString(countryMenuItem);
        }

        // Re-bound because StartlistEntries now refers to a different list object.
        this.StartlistDataGrid.ItemsSource = this.app.DisplayBoard.StartlistEntries;
      }
    }

    private void btnRefreshStartlistLayoutTextBox_Click(object sender, RoutedEventArgs e)
    {
      this.app.DisplayBoard.ShowStartlist();
    }

    private void btnSelectResultlistFile_Click(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
      openFileDialog.Filter = "Excel (*.xlsx)|*.xlsx";

      if (openFileDialog.ShowDialog() == true)
      {
        this.ExcelImportResultlist(openFileDialog.FileName);
      }
    }

    /// <summary>
    /// Works like the start list import, with these differences: there is no comma-separated
    /// caption, year of birth or uppercase option. GridColumn6 fills Rank, Time fills Result, and
    /// the column mapping is saved whatever the dialog result.
    /// </summary>
    private void ExcelImportResultlist(string filename)
    {
      const string columnNameStartNumber = "StartNumber";
      const string columnNameLeftCaption = "LeftCaption";
      const string columnNameRightCaption = "RightCaption";
      const string columnNameLeftRightCaption = "LeftRightCaption";
      const string columnNameRightLeftCaption = "RightLeftCaption";
      const string columnNameGridColumn6 = "GridColumn6";
      const string columnNameTime = "Time";
      const string columnNameClub = "Club";
      const string columnNameCountry = "Country";

      string leftCaption;
      string rightCaption;

      MenuItem leftCaptionMenuItem = new MenuItem { Header = Translations.GetText(columnNameLeftCaption), Tag = columnNameLeftCaption };
      MenuItem rightCaptionMenuItem = new MenuItem { Header = Translations.GetText(columnNameRightCaption), Tag = columnNameRightCaption };
      MenuItem rightLeftCaptionMenuItem = new MenuItem { Header = Translations.GetText(columnNameRightLeftCaption), Tag = columnNameRightLeftCaption };
      MenuItem leftRightCaptionMenuItem = new MenuItem { Header = Translations.GetText(columnNameLeftRightCaption), Tag = columnNameLeftRightCaption };
      MenuItem startNumberMenuItem = new MenuItem { Header = Translations.GetText(columnNameStartNumber), Tag = columnNameStartNumber };
      MenuItem gridColumn6MenuItem = new MenuItem { Header = Translations.GetText(columnNameGridColumn6), Tag = columnNameGridColumn6 };
      MenuItem timeMenuItem = new MenuItem { Header = Translations.GetText(columnNameTime), Tag = columnNameTime };
      MenuItem countryMenuItem = new MenuItem { Header = Translations.GetText(columnNameCountry), Tag = columnNameCountry };
      MenuItem clubMenuItem = new MenuItem { Header = Translations.GetText(columnNameClub), Tag = columnNameClub };

      List<MenuItem> menuItems = new List<MenuItem>
      {
        rightCaptionMenuItem,
        leftCaptionMenuItem,
        rightLeftCaptionMenuItem,
        leftRightCaptionMenuItem,
        countryMenuItem,
        clubMenuItem,
        startNumberMenuItem,
        gridColumn6MenuItem,
        timeMenuItem,
      };

      string appendText = Translations.GetText("txtResultlistXlsxMapColumns");

      ExcelImportWindow window;
      try
      {
        window = new ExcelImportWindow(menuItems);
        window.Filename = filename;
      }
      catch (Exception)
      {
        System.Windows.MessageBox.Show(Translations.GetText("strKeyCouldNotReadExcelNotInstalled"),
          Translations.GetText("strKeyError"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return;
      }

      window.AppendText = appendText;

      bool? dialogResult = window.ShowDialog();
      if (dialogResult == true)
      {
        // As with the start list, a new list replaces the previous results instead of extending
        // them.
        this.app.DisplayBoard.ResultlistEntries = new List<ResultlistEntry>();

        foreach (ExcelWorkbookRow workbookRow in window.Workbook.Rows)
        {
          ResultlistEntry resultlistEntry = new ResultlistEntry();
          this.app.DisplayBoard.ResultlistEntries.Add(resultlistEntry);

          resultlistEntry.LeftCaption = workbookRow.GetString(leftCaptionMenuItem);
          resultlistEntry.RightCaption = workbookRow.GetString(rightCaptionMenuItem);

          // LeftRight and then RightLeft override the separate caption columns when their cells
          // are non-empty, with the same precedence as in the start list import.
          string text = workbookRow.GetString(leftRightCaptionMenuItem);
          if (!string.IsNullOrEmpty(text))
          {
            CaptionParser.SplitLeftRight(text, out leftCaption, out rightCaption);
            resultlistEntry.LeftCaption = leftCaption;
            resultlistEntry.RightCaption = rightCaption;
          }

          text = workbookRow.GetString(rightLeftCaptionMenuItem);
          if (!string.IsNullOrEmpty(text))
          {
            CaptionParser.SplitRightLeft(text, out rightCaption, out leftCaption);
            resultlistEntry.LeftCaption = leftCaption;
            resultlistEntry.RightCaption = rightCaption;
          }

          resultlistEntry.Bib = workbookRow.GetString(startNumberMenuItem);
          resultlistEntry.Rank = workbookRow.GetString(gridColumn6MenuItem);
          resultlistEntry.Result = workbookRow.GetString(timeMenuItem);
          resultlistEntry.Club = workbookRow.GetString(clubMenuItem);
          resultlistEntry.Nation = workbookRow.GetString(countryMenuItem);
        }

        // Re-bound because ResultlistEntries now refers to a new list object.
        this.ResultlistDataGrid.ItemsSource = this.app.DisplayBoard.ResultlistEntries;
      }

      // This runs after the dialog whether it was confirmed or cancelled, so the column mapping is
      // saved in both cases.
      window.SaveColumnMapping(System.IO.Path.Combine(this.app.Path.MyDocumentsPath, appendText + ".xml"));
    }

    private void btnResetResultlistEntries_Click(object sender, RoutedEventArgs e)
    {
      // The existing list is emptied in place, so the grid still holds the same reference; that is
      // why the source is set to null and then reassigned.
      this.app.DisplayBoard.ResultlistEntries.Clear();

      this.ResultlistDataGrid.ItemsSource = null;

      this.ResultlistDataGrid.ItemsSource = this.app.DisplayBoard.ResultlistEntries;
      // Clears the result caption text and moves focus there so a new caption can be typed at
      // once.
      this.ResultlistLayoutCaptionTextBox.Clear();
      this.ResultlistLayoutCaptionTextBox.Focus();
    }

    private void btnAlteResultlisteanzeigeZeigen_Click(object sender, RoutedEventArgs e)
    {
      this.app.DisplayBoard.ShowResultlist();
    }

    private void btnLiveFenster_Click(object sender, RoutedEventArgs e)
    {
      this.app.DisplayBoard.ShowLive();
    }

    private void btnFreitextFenster_Click(object sender, RoutedEventArgs e)
    {
      this.app.DisplayBoard.ShowFreetext();
    }

    private void cbLivetimingModi_Click(object sender, RoutedEventArgs e)
    {
      // Opens the port with the port and baud rate currently selected in the combo boxes, not the
      // values stored in settings; both selections are unboxed directly by cast.
      this.app.DisplayBoard.OpenPort((string)this.PortComboBox.SelectedItem, (int)this.BaudrateComboBox.SelectedItem);
    }

    private void btnCommunicationClose_Click(object sender, RoutedEventArgs e)
    {
      this.app.DisplayBoard.ClosePort();
    }
  }
}

namespace ScreensClient
{
  using evdaro.Communication;
  using evdaro.Competition;
  using evdaro.Wpf;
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

  public partial class DisplayBoardControl : UserControl
  {
    App app;

    int? currentTime = null;

    public DisplayBoardControl()
    {
      this.InitializeComponent();
    }

    private void UserControl_Initialized(object sender, EventArgs e)
    {
      this.app = Application.Current as App;

      this.app.Communication.LineReceived += this.Communication_LineReceived;
      this.app.Communication.PortConnectionStateChanged += this.Communication_PortConnectionStateChanged;
      // Called once directly so the status rectangle shows the current state at startup, not only
      // after the next change.
      this.Communication_PortConnectionStateChanged(
        this.app.Communication,
        new PortConnectionStateChangedEventArgs { ConnectionState = this.app.Communication.PortConnectionState });

      this.PortComboBox.ItemsSource = SerialPort.GetPortNames().ToList();
      this.PortComboBox.SelectedItem = this.app.Settings.CommunicationSettings.PortSettings.PortName;

      this.BaudrateComboBox.ItemsSource = PortSettings.AvailableBaudrates.ToList();
      this.BaudrateComboBox.SelectedItem = this.app.Settings.CommunicationSettings.PortSettings.Baudrate;

      this.StartlistDataGrid.ItemsSource = this.StartlistEntries;
      this.ResultlistDataGrid.ItemsSource = this.ResultlistEntries;
    }

    private void Communication_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
    {
      Color color;

      switch (e.ConnectionState)
      {
        case enumConnectionState.Connected: color = Colors.Green; break;
        case enumConnectionState.Connecting: color = Colors.Orange; break;
        case enumConnectionState.Disconnected: color = Colors.Red; break;
        // A connection state other than the three above throws.
        default: throw new ArgumentOutOfRangeException("Unknown connection state", e.ConnectionState, null);
      }

      this.StatusRectangle.Fill = new SolidColorBrush(color);
    }

    private void Communication_LineReceived(object sender, LineReceivedEventArgs e)
    {
      string line = e.Line;

      // Once the log holds more than 100 lines it is emptied completely rather than trimmed. The
      // new line then goes on top, so the newest is always first.
      if (this.LogItemsControl.Items.Count > 100)
      {
        this.LogItemsControl.Items.Clear();
      }

      this.LogItemsControl.Items.Insert(0, line);

      // Result lines update the result list and screens themselves, so the live fields are left
      // alone for them.
      if (this.IsParsableSettingLine(e.Line))
      {
        return;
      }

      string s1 = "";
      int time = 0;
      string s = "";
      string place = "";
      try
      {
        // Lines starting with a capital letter from A to L are not shown live. If a line is too
        // short for any step in this block, the values already set stay and the rest keep their
        // defaults of 0 and "".
        if (line[0] >= 'A' && line[0] <= 'L')
        {
          return;
        }

        // Fixed columns: characters 0 to 2 hold the number, 8 to 19 the running time, 20 and 21
        // the rank. " 07" trims to "07", parses to 7 and s1 becomes "7" for the startlist lookup.
        // If parsing fails, time is 0 and s1 becomes "0".
        s1 = line.Substring(0, 3).Trim();
        int.TryParse(s1, out time);
        s1 = time.ToString();

        s = line.Substring(8, 12);
        place = line.Substring(20, 2);
      }
      catch (Exception)
      {
      }

      // With an empty live layout box, values go to raceId "" instead of "LV_raceId".
      string raceId = string.IsNullOrEmpty(this.LiveLayoutTextBox.Text) ? "" : "LV_raceId";

      // Everything set between BeginChanges and ApplyChanges goes out to the screens as one
      // update.
      this.app.Screens.BeginChanges();
      this.app.Screens.SetLiveValue(raceId, "StartNumber", "Text", time);
      this.app.Screens.SetLiveFormattedValue(raceId, "CurrentTime", "{0}", s);
      this.app.Screens.SetLiveValue(raceId, "GridColumn6", "Text", place);

      // Athlete fields are looked up and sent only when the value parsed from characters 0 to 2
      // changes, since a line arrives for every running-time update. currentTime is null at first,
      // so the first line always sends them.
      if (!this.currentTime.HasValue || this.currentTime.Value != time)
      {
        StartlistEntry startlistEntry = this.StartlistEntries.FirstOrDefault(x => x.StartNumber == s1);

        // A number with no startlist entry blanks these fields instead of leaving the previous
        // athlete on screen.
        this.app.Screens.SetLiveValue(raceId, "Athletename", "Text", startlistEntry?.Athletename ?? "");
        this.app.Screens.SetLiveValue(raceId, "LeftCaption", "Text", startlistEntry?.LeftCaption ?? "");
        this.app.Screens.SetLiveValue(raceId, "RightCaption", "Text", startlistEntry?.RightCaption ?? "");
        this.app.Screens.SetLiveValue(raceId, "Club", "Text", startlistEntry?.Club ?? "");
        this.app.Screens.SetLiveValue(raceId, "Country", "Text", startlistEntry?.Country ?? "");

        this.currentTime = time;
      }

      // Update the clients connected to this screen
      this.app.Screens.ApplyChanges();
    }

    private bool IsParsableSettingLine(string line)
    {
      // Lines shorter than 23 characters are rejected before any Substring call; Substring(10, 13)
      // below needs at least 10 + 13 = 23 characters.
      const int resolution = 23;
      int length = line.Length;

      if (length < resolution)
      {
        return false;
      }

      if (!line.StartsWith("SAVE_RESULTLIST;"))
      {
        return false;
      }

      // The required keyword depends on LivetimingModeCompetition2019. The line must start with
      // "SAVE_RESULTLIST;" and also contain that keyword.
      string startlistRequest = this.app.Settings.LivetimingModeCompetition2019 ? "SENDE_STARTZEITEN" : "SENDE_STARTLISTE";
      if (!line.Contains(startlistRequest))
      {
        return false;
      }

      // Characters 1 to 4 must parse as an integer. Otherwise false is returned and the line goes
      // on to live handling.
      string s = line.Substring(1, 4);
      if (!int.TryParse(s, out int time))
      {
        return false;
      }

      Time t = new Time(line.Substring(10, 13), false);
      // Going through int normalises the number, e.g. "0012" becomes "12", so it matches entries
      // stored without leading zeros.
      s = time.ToString();
      StartlistEntry startlistEntry = this.StartlistEntries.FirstOrDefault(x => x.StartNumber == s);

      ResultlistEntry resultlistEntry = this.ResultlistEntries.FirstOrDefault(x => x.StartNumber == s);
      // A new number gets a result entry filled from its startlist entry. A repeated number only
      // overwrites the time of its existing entry, so the list holds one entry per number.
      if (resultlistEntry == null)
      {
        resultlistEntry = new ResultlistEntry
        {
          StartNumber = s,
          RightCaption = startlistEntry?.RightCaption ?? "",
          LeftCaption = startlistEntry?.LeftCaption ?? "",
          Country = startlistEntry?.Country ?? "",
          Club = startlistEntry?.Club ?? ""
        };

        this.ResultlistEntries.Add(resultlistEntry);
      }

      // The stored time is rounded to hundredths.
      resultlistEntry.Time = t.ToString(this.app.Settings.WithFinish, false, RoundingMode.RoundingToHundredths);

      // Sorting must come before the ranking loop, because ranks are assigned by position in the
      // list.
      this.ResultlistEntries.Sort(new ResultlistEntryComparer());

      // Ranks follow sorted order and ties share a rank: an entry whose Rtos equals the previous
      // one copies its GridColumn6, and lastPlace still counts every entry, so the next different
      // time skips places. Example: times 10.00, 10.00, 10.50 give ranks 1, 1, 3.
      ResultlistEntry previousResultlistEntry = null;
      int lastPlace = 1;
      foreach (ResultlistEntry entry in this.ResultlistEntries)
      {
        if (previousResultlistEntry != null && previousResultlistEntry.TimeValue.Rtos == entry.TimeValue.Rtos)
        {
          entry.GridColumn6 = previousResultlistEntry.GridColumn6;
        }
        else
        {
          entry.GridColumn6 = lastPlace.ToString();
        }

        lastPlace++;
        previousResultlistEntry = entry;
      }

      // Setting ItemsSource to null and back makes the grid re-read the list. A List gives no
      // change notification for sorting or edits.
      this.ResultlistDataGrid.ItemsSource = null;
      this.ResultlistDataGrid.ItemsSource = this.ResultlistEntries;

      // Sends the result values without re-creating or showing the layout, and highlights the
      // entry just updated.
      this.ApplyChangesToClients(false, resultlistEntry);
      return true;
    }

    public List<StartlistEntry> StartlistEntries { get; set; } = new List<StartlistEntry>();

    private void btnSelectStartlistFile_Click(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog openFilenameDialog = new Microsoft.Win32.OpenFileDialog();
      openFilenameDialog.Filter = "Excel (*.xlsx)|*.xlsx";

      if (openFilenameDialog.ShowDialog() == true)
      {
        this.ExcelImportStartlist(openFilenameDialog.FileName);
      }
    }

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

      MenuItem leftCaptionMenuItem = new MenuItem { Header = Translations.GetString(columnNameLeftCaption), Tag = columnNameLeftCaption };
      MenuItem rightCaptionMenuItem = new MenuItem { Header = Translations.GetString(columnNameRightCaption), Tag = columnNameRightCaption };
      MenuItem rightLeftCaptionMenuItem = new MenuItem { Header = Translations.GetString(columnNameRightLeftCaption), Tag = columnNameRightLeftCaption };
      MenuItem leftRightCaptionMenuItem = new MenuItem { Header = Translations.GetString(columnNameLeftRightCaption), Tag = columnNameLeftRightCaption };
      MenuItem commaSeparatedCaptionMenuItem = new MenuItem { Header = Translations.GetString(columnNameCommaSeparatedCaption), Tag = columnNameCommaSeparatedCaption };
      MenuItem yearOfBirthMenuItem = new MenuItem { Header = Translations.GetString(columnNameYearOfBirth), Tag = columnNameYearOfBirth };
      MenuItem startNumberMenuItem = new MenuItem { Header = Translations.GetString(columnNameStartNumber), Tag = columnNameStartNumber };
      MenuItem countryMenuItem = new MenuItem { Header = Translations.GetString(columnNameCountry), Tag = columnNameCountry };
      MenuItem clubMenuItem = new MenuItem { Header = Translations.GetString(columnNameClub), Tag = columnNameClub };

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

      string appendText = (Application.Current as App).Texts.GetString("txtStartlistXlsxMapColumns");

      ExcelImportWindow window;
      try
      {
        // Any exception while creating the window or setting Filename is reported as Excel being
        // unreadable or not installed, and the import stops.
        window = new ExcelImportWindow(menuItems);
        window.Filename = filename;
      }
      catch (Exception)
      {
        System.Windows.MessageBox.Show(Translations.GetString("strKeyCouldNotReadExcelNotInstalled"),
          Translations.GetString("strKeyError"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return;
      }

      window.AppendText = appendText;

      bool? dialogResult = window.ShowDialog();
      if (dialogResult == true)
      {
        // Here the mapping is saved only when the dialog is confirmed, and before the rows are
        // read.
        ExcelImportColumnMapping mapping = window.SaveColumnMapping(appendText);

        // An import replaces the list object, so the grid is rebound to the new list below.
        this.StartlistEntries = new List<StartlistEntry>();

        foreach (ExcelWorkbookRow workbookRow in window.ExcelImportColumnMapping.ExcelWorkbookRows)
        {
          StartlistEntry startlistEntry = new StartlistEntry();
          this.StartlistEntries.Add(startlistEntry);

          startlistEntry.LeftCaption = workbookRow.GetCellValue(leftCaptionMenuItem);
          startlistEntry.RightCaption = workbookRow.GetCellValue(rightCaptionMenuItem);

          // Caption columns are applied in order: plain, then LeftRight, then RightLeft, then
          // CommaSeparated. Each non-empty one overwrites the captions set before it.
          string text = workbookRow.GetCellValue(leftRightCaptionMenuItem);
          if (!string.IsNullOrEmpty(text))
          {
            CaptionParser.SplitLeftRight(text, out leftCaption, out rightCaption);
            startlistEntry.LeftCaption = leftCaption;
            startlistEntry.RightCaption = rightCaption;
          }

          text = workbookRow.GetCellValue(rightLeftCaptionMenuItem);
          if (!string.IsNullOrEmpty(text))
          {
            CaptionParser.SplitRightLeft(text, out rightCaption, out leftCaption);
            startlistEntry.LeftCaption = leftCaption;
            startlistEntry.RightCaption = rightCaption;
          }

          text = workbookRow.GetCellValue(commaSeparatedCaptionMenuItem);
          if (!string.IsNullOrEmpty(text))
          {
            CaptionParser.SplitCommaSeparated(text, out leftCaption, out rightCaption);
            startlistEntry.LeftCaption = leftCaption;
            startlistEntry.RightCaption = rightCaption;
          }

          // Upper-casing comes after all splits, so it applies whichever column supplied the left
          // caption.
          if (mapping.ConvertLeftCaptionToUpperCase && startlistEntry.LeftCaption != null)
          {
            startlistEntry.LeftCaption = startlistEntry.LeftCaption.ToUpper();
          }

          startlistEntry.YearOfBirth = workbookRow.GetCellValue(yearOfBirthMenuItem);
          startlistEntry.StartNumber = workbookRow.GetCellValue(startNumberMenuItem);
          startlistEntry.Club = workbookRow.GetCellValue(clubMenuItem);
          startlistEntry.Country = workbookRow.GetCellValue(countryMenuItem);
        }

        this.StartlistDataGrid.ItemsSource = this.StartlistEntries;
      }
    }

    private void btnRefreshStartlistLayoutTextBox_Click(object sender, RoutedEventArgs e)
    {
      ScreenClient screens = this.app.Screens;
      screens.BeginChanges();

      // The live handler uses the same "LV_raceId" naming for its values, so each id must match
      // between where values are set and where the layout is registered.
      string layoutId = "ST_raceId";
      ScreensClientLayout screensLayout = this.app.Screens.CreateAndRegisterLayout(
        this.StartlistLayoutTextBlock.Text,
        layoutId);

      this.app.Screens.SetLiveValue(layoutId, "Caption", "Text", this.StartlistLayoutCaptionTextBox.Text);

      ListData listData = new ListData();
      listData.Table.Columns.Add("StartNumber", typeof(string));
      listData.Table.Columns.Add("LeftCaption", typeof(string));
      listData.Table.Columns.Add("RightCaption", typeof(string));
      listData.Table.Columns.Add("Athletename", typeof(string));
      listData.Table.Columns.Add("Club", typeof(string));
      listData.Table.Columns.Add("Country", typeof(string));

      int row = 0;
      foreach (StartlistEntry entry in this.StartlistEntries)
      {
        DataRow dataRow = listData.Table.NewRow();
        // "Row" is not added above, so the ListData table must already have it. Indexing a DataRow
        // by a missing column throws. The same applies to "Highlighted" in the result list.
        dataRow["Row"] = row++;
        dataRow["StartNumber"] = entry.StartNumber.FormatByArgumentClass();
        dataRow["LeftCaption"] = entry.LeftCaption;
        dataRow["RightCaption"] = entry.RightCaption;
        dataRow["Athletename"] = entry.Athletename;
        dataRow["Club"] = entry.Club;
        dataRow["Country"] = entry.Country;

        listData.Table.Rows.Add(dataRow);
      }

      this.app.Screens.SetLiveValue(layoutId, "List", "ItemsSource", listData);

      this.app.Screens.SetLiveLayout(layoutId, displayImmediate: true);
      this.app.Screens.ApplyChanges();
    }

    public List<ResultlistEntry> ResultlistEntries { get; set; } = new List<ResultlistEntry>();

    private void btnSelectResultlistFile_Click(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
      openFileDialog.Filter = "Excel (*.xlsx)|*.xlsx";

      if (openFileDialog.ShowDialog() == true)
      {
        this.ExcelImportResultlist(openFileDialog.FileName);
      }
    }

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

      MenuItem leftCaptionMenuItem = new MenuItem { Header = Translations.GetString(columnNameLeftCaption), Tag = columnNameLeftCaption };
      MenuItem rightCaptionMenuItem = new MenuItem { Header = Translations.GetString(columnNameRightCaption), Tag = columnNameRightCaption };
      MenuItem rightLeftCaptionMenuItem = new MenuItem { Header = Translations.GetString(columnNameRightLeftCaption), Tag = columnNameRightLeftCaption };
      MenuItem leftRightCaptionMenuItem = new MenuItem { Header = Translations.GetString(columnNameLeftRightCaption), Tag = columnNameLeftRightCaption };
      MenuItem startNumberMenuItem = new MenuItem { Header = Translations.GetString(columnNameStartNumber), Tag = columnNameStartNumber };
      MenuItem gridColumn6MenuItem = new MenuItem { Header = Translations.GetString(columnNameGridColumn6), Tag = columnNameGridColumn6 };
      MenuItem timeMenuItem = new MenuItem { Header = Translations.GetString(columnNameTime), Tag = columnNameTime };
      MenuItem countryMenuItem = new MenuItem { Header = Translations.GetString(columnNameCountry), Tag = columnNameCountry };
      MenuItem clubMenuItem = new MenuItem { Header = Translations.GetString(columnNameClub), Tag = columnNameClub };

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

      string appendText = (Application.Current as App).Texts.GetString("txtResultlistXlsxMapColumns");

      ExcelImportWindow window;
      try
      {
        window = new ExcelImportWindow(menuItems);
        window.Filename = filename;
      }
      catch (Exception)
      {
        System.Windows.MessageBox.Show(Translations.GetString("strKeyCouldNotReadExcelNotInstalled"),
          Translations.GetString("strKeyError"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return;
      }

      window.AppendText = appendText;

      bool? dialogResult = window.ShowDialog();
      if (dialogResult == true)
      {
        this.ResultlistEntries = new List<ResultlistEntry>();

        foreach (ExcelWorkbookRow workbookRow in window.ExcelImportColumnMapping.ExcelWorkbookRows)
        {
          ResultlistEntry resultlistEntry = new ResultlistEntry();
          this.ResultlistEntries.Add(resultlistEntry);

          resultlistEntry.LeftCaption = workbookRow.GetCellValue(leftCaptionMenuItem);
          resultlistEntry.RightCaption = workbookRow.GetCellValue(rightCaptionMenuItem);

          string text = workbookRow.GetCellValue(leftRightCaptionMenuItem);
          if (!string.IsNullOrEmpty(text))
          {
            CaptionParser.SplitLeftRight(text, out leftCaption, out rightCaption);
            resultlistEntry.LeftCaption = leftCaption;
            resultlistEntry.RightCaption = rightCaption;
          }

          text = workbookRow.GetCellValue(rightLeftCaptionMenuItem);
          if (!string.IsNullOrEmpty(text))
          {
            CaptionParser.SplitRightLeft(text, out rightCaption, out leftCaption);
            resultlistEntry.LeftCaption = leftCaption;
            resultlistEntry.RightCaption = rightCaption;
          }

          resultlistEntry.StartNumber = workbookRow.GetCellValue(startNumberMenuItem);
          resultlistEntry.GridColumn6 = workbookRow.GetCellValue(gridColumn6MenuItem);
          resultlistEntry.Time = workbookRow.GetCellValue(timeMenuItem);
          resultlistEntry.Club = workbookRow.GetCellValue(clubMenuItem);
          resultlistEntry.Country = workbookRow.GetCellValue(countryMenuItem);
        }

        this.ResultlistDataGrid.ItemsSource = this.ResultlistEntries;
      }

      // This runs whether or not the import dialog was confirmed.
      window.SaveColumnMapping(appendText);
    }

    private void btnResetResultlistEntries_Click(object sender, RoutedEventArgs e)
    {
      this.ResultlistEntries.Clear();

      // Cleared in place, then rebound, because the grid is not told when a List is cleared.
      this.ResultlistDataGrid.ItemsSource = null;

      this.ResultlistDataGrid.ItemsSource = this.ResultlistEntries;
      this.ResultlistLayoutCaptionTextBox.Clear();
      this.ResultlistLayoutCaptionTextBox.Focus();
    }

    private void btnAlteResultlisteanzeigeZeigen_Click(object sender, RoutedEventArgs e)
    {
      this.ApplyChangesToClients(true, null);
    }

    private void ApplyChangesToClients(bool useLayoutTextBox, ResultlistEntry highlightedEntry = null)
    {
      ScreenClient screens = this.app.Screens;
      screens.BeginChanges();

      string layoutId = "RT_raceId";
      // Only the button re-creates the layout and switches screens to it. Updates driven by
      // incoming lines refresh the values of "RT_raceId" without bringing it to the front.
      if (useLayoutTextBox)
      {
        this.app.Screens.CreateAndRegisterLayout(
          this.ResultlistLayoutTextBox.Text,
          layoutId);
      }

      this.app.Screens.SetLiveValue(layoutId, "Caption", "Text", this.ResultlistLayoutCaptionTextBox.Text);

      ListData listData = new ListData();
      listData.Table.Columns.Add("GridColumn6", typeof(string));
      listData.Table.Columns.Add("StartNumber", typeof(string));
      listData.Table.Columns.Add("LeftCaption", typeof(string));
      listData.Table.Columns.Add("RightCaption", typeof(string));
      listData.Table.Columns.Add("Athletename", typeof(string));
      listData.Table.Columns.Add("Club", typeof(string));
      listData.Table.Columns.Add("Country", typeof(string));
      listData.Table.Columns.Add("Time", typeof(string));

      int row = 0;
      foreach (ResultlistEntry entry in this.ResultlistEntries)
      {
        DataRow dataRow = listData.Table.NewRow();
        dataRow["Row"] = row++;
        // Reference comparison marks only the entry from the latest result line; a null
        // highlightedEntry marks none.
        dataRow["Highlighted"] = entry == highlightedEntry;
        dataRow["GridColumn6"] = entry.GridColumn6?.FormatByArgumentClass() ?? "";
        dataRow["StartNumber"] = entry.StartNumber?.FormatByArgumentClass() ?? "";
        dataRow["LeftCaption"] = entry.LeftCaption ?? "";
        dataRow["RightCaption"] = entry.RightCaption ?? "";
        dataRow["Athletename"] = entry.Athletename ?? "";
        dataRow["Club"] = entry.Club ?? "";
        dataRow["Country"] = entry.Country ?? "";
        dataRow["Time"] = entry.Time ?? "";

        listData.Table.Rows.Add(dataRow);
      }

      this.app.Screens.SetLiveValue(layoutId, "List", "ItemsSource", listData);

      if (useLayoutTextBox)
      {
        this.app.Screens.SetLiveLayout(layoutId, displayImmediate: true);
      }

      this.app.Screens.ApplyChanges();
    }

    private void btnLiveFenster_Click(object sender, RoutedEventArgs e)
    {
      ScreenClient screens = this.app.Screens;
      screens.BeginChanges();

      string layoutId = "LV_raceId";
      this.app.Screens.CreateAndRegisterLayout(this.LiveLayoutTextBox.Text, layoutId);
      this.app.Screens.SetLiveValue(layoutId, "Caption", "Text", this.LiveLayoutCaptionTextBox.Text);

      this.app.Screens.SetLiveLayout(layoutId, displayImmediate: true);
      this.app.Screens.ApplyChanges();
    }

    private void btnFreitextFenster_Click(object sender, RoutedEventArgs e)
    {
      ScreenClient screens = this.app.Screens;
      screens.BeginChanges();

      this.app.Screens.CreateAndRegisterLayout(this.FreetextLayoutTextBox.Text, "FT_raceId");
      this.app.Screens.SetLiveValue("FT_raceId", "Text", "Text", this.FreetextTextBox.Text);

      this.app.Screens.SetLiveLayout("FT_raceId", displayImmediate: true);
      this.app.Screens.ApplyChanges();
    }

    private void cbLivetimingModi_Click(object sender, RoutedEventArgs e)
    {
      Communication communication = this.app.Communication;
      // Closes first so that Open starts with the selected port and baud rate.
      communication.Close();

      this.app.Communication.Settings.PortSettings.PortName = (string)this.PortComboBox.SelectedItem;
      // A baud rate must be selected; unboxing null to int throws.
      this.app.Communication.Settings.PortSettings.Baudrate = (int)this.BaudrateComboBox.SelectedItem;

      this.app.Communication.Open();
    }

    private void btnCommunicationClose_Click(object sender, RoutedEventArgs e)
    {
      this.app.Communication.Close();
    }
  }
}

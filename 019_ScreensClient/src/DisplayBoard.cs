namespace ScreensClient
{
  using evdaro.Communication;
  using evdaro.Competition;
  using Screens.Exchange;
  using Screens.Exchange.UserControls;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;

  /// <summary>
  /// The live timing of the display board control, apart from the control (which cannot load
  /// where WPF is absent): the board's lines become live and result-list values on the screens,
  /// and the start list, result list, live and free-text layouts are shown from here. The layout
  /// and caption texts are the control's text boxes.
  /// </summary>
  public class DisplayBoard
  {
    int? currentTime = null;

    public DisplayBoard(ScreenClient screens, Communication communication, Settings settings)
    {
      this.Screens = screens;
      this.Communication = communication;
      this.Settings = settings;

      this.Communication.LineReceived += this.Communication_LineReceived;
    }

    public ScreenClient Screens { get; private set; }

    public Communication Communication { get; private set; }

    public Settings Settings { get; private set; }

    public string StartlistLayout { get; set; } = "";

    public string StartlistCaption { get; set; } = "";

    public string LiveLayout { get; set; } = "";

    public string LiveCaption { get; set; } = "";

    public string ResultlistLayout { get; set; } = "";

    public string ResultlistCaption { get; set; } = "";

    public string FreetextLayout { get; set; } = "";

    public string Freetext { get; set; } = "";

    public List<StartlistEntry> StartlistEntries { get; set; } = new List<StartlistEntry>();

    public List<ResultlistEntry> ResultlistEntries { get; set; } = new List<ResultlistEntry>();

    /// <summary>
    /// Raised when a result line has changed and ranked the result list, before it is sent.
    /// </summary>
    public event EventHandler ResultlistChanged;

    private void Communication_LineReceived(object sender, LineReceivedEventArgs e)
    {
      string line = e.Line;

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
      string raceId = string.IsNullOrEmpty(this.LiveLayout) ? "" : "LV_raceId";

      // Everything set between BeginSetProperties and EndSetProperties goes out to the screens as
      // one update.
      this.Screens.BeginSetProperties();
      this.Screens.SetProperty(raceId, "StartNumber", "Text", time);
      this.Screens.SetProperty(raceId, "CurrentTime", "Text", string.Format("{0}", s));
      this.Screens.SetProperty(raceId, "GridColumn6", "Text", place);

      // Athlete fields are looked up and sent only when the value parsed from characters 0 to 2
      // changes, since a line arrives for every running-time update. currentTime is null at first,
      // so the first line always sends them.
      if (!this.currentTime.HasValue || this.currentTime.Value != time)
      {
        StartlistEntry startlistEntry = this.StartlistEntries.FirstOrDefault(x => x.Bib == s1);

        // A number with no startlist entry blanks these fields instead of leaving the previous
        // athlete on screen.
        this.Screens.SetProperty(raceId, "Athletename", "Text", startlistEntry?.Name ?? "");
        this.Screens.SetProperty(raceId, "LeftCaption", "Text", startlistEntry?.LeftCaption ?? "");
        this.Screens.SetProperty(raceId, "RightCaption", "Text", startlistEntry?.RightCaption ?? "");
        this.Screens.SetProperty(raceId, "Club", "Text", startlistEntry?.Club ?? "");
        this.Screens.SetProperty(raceId, "Country", "Text", startlistEntry?.Nation ?? "");

        this.currentTime = time;
      }

      // Update the clients connected to this screen
      this.Screens.EndSetProperties();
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

      // The number and the time stand in fixed columns at the start of the line, so the command
      // follows them.
      if (!line.Contains("SAVE_RESULTLIST;"))
      {
        return false;
      }

      // The required keyword depends on LivetimingModeCompetition2019. The line must carry
      // "SAVE_RESULTLIST;" and also that keyword.
      string startlistRequest = this.Settings.LivetimingModeCompetition2019 ? "SENDE_STARTZEITEN" : "SENDE_STARTLISTE";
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
      StartlistEntry startlistEntry = this.StartlistEntries.FirstOrDefault(x => x.Bib == s);

      ResultlistEntry resultlistEntry = this.ResultlistEntries.FirstOrDefault(x => x.Bib == s);
      // A new number gets a result entry filled from its startlist entry. A repeated number only
      // overwrites the time of its existing entry, so the list holds one entry per number.
      if (resultlistEntry == null)
      {
        resultlistEntry = new ResultlistEntry
        {
          Bib = s,
          RightCaption = startlistEntry?.RightCaption ?? "",
          LeftCaption = startlistEntry?.LeftCaption ?? "",
          Nation = startlistEntry?.Nation ?? "",
          Club = startlistEntry?.Club ?? ""
        };

        this.ResultlistEntries.Add(resultlistEntry);
      }

      // The stored time is rounded to the precision of the settings.
      resultlistEntry.Result = t.ToString(this.Settings.Precision, false, RoundingMode.Round);

      // Sorting must come before the ranking loop, because ranks are assigned by position in the
      // list.
      this.ResultlistEntries.Sort(new ResultlistSorter());

      // Ranks follow sorted order and ties share a rank: an entry whose time equals the previous
      // one copies its Rank, and lastPlace still counts every entry, so the next different
      // time skips places. Example: times 10.00, 10.00, 10.50 give ranks 1, 1, 3.
      ResultlistEntry previousResultlistEntry = null;
      int lastPlace = 1;
      foreach (ResultlistEntry entry in this.ResultlistEntries)
      {
        if (previousResultlistEntry != null && previousResultlistEntry.Runtime.Value == entry.Runtime.Value)
        {
          entry.Rank = previousResultlistEntry.Rank;
        }
        else
        {
          entry.Rank = lastPlace.ToString();
        }

        lastPlace++;
        previousResultlistEntry = entry;
      }

      this.ResultlistChanged?.Invoke(this, EventArgs.Empty);

      // Sends the result values without re-creating or showing the layout, and highlights the
      // entry just updated.
      this.ApplyChangesToClients(false, resultlistEntry);
      return true;
    }

    public void ShowStartlist()
    {
      ScreenClient screens = this.Screens;
      screens.BeginSetProperties();

      // The live handler uses the same "LV_raceId" naming for its values, so each id must match
      // between where values are set and where the layout is registered.
      string layoutId = "ST_raceId";
      ScreensClientLayout screensLayout = this.Screens.LoadLayout(
        this.StartlistLayout,
        layoutId);

      this.Screens.SetProperty(layoutId, "Caption", "Text", this.StartlistCaption);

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
        // "Index" is one of the columns every ListData has; the same goes for "Selected" in the
        // result list.
        dataRow["Index"] = row++;
        dataRow["StartNumber"] = entry.Bib.FormatByArgumentClass();
        dataRow["LeftCaption"] = entry.LeftCaption;
        dataRow["RightCaption"] = entry.RightCaption;
        dataRow["Athletename"] = entry.Name;
        dataRow["Club"] = entry.Club;
        dataRow["Country"] = entry.Nation;

        listData.Table.Rows.Add(dataRow);
      }

      this.Screens.SetProperty(layoutId, "List", "Data", listData);

      this.Screens.ShowLayout(layoutId);
      this.Screens.EndSetProperties();
    }

    public void ShowResultlist()
    {
      this.ApplyChangesToClients(true, null);
    }

    private void ApplyChangesToClients(bool useLayoutTextBox, ResultlistEntry highlightedEntry = null)
    {
      ScreenClient screens = this.Screens;
      screens.BeginSetProperties();

      string layoutId = "RT_raceId";
      // Only the button re-creates the layout and switches screens to it. Updates driven by
      // incoming lines refresh the values of "RT_raceId" without bringing it to the front.
      if (useLayoutTextBox)
      {
        this.Screens.LoadLayout(
          this.ResultlistLayout,
          layoutId);
      }

      this.Screens.SetProperty(layoutId, "Caption", "Text", this.ResultlistCaption);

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
        dataRow["Index"] = row++;
        // Reference comparison marks only the entry from the latest result line; a null
        // highlightedEntry marks none.
        dataRow["Selected"] = entry == highlightedEntry;
        dataRow["GridColumn6"] = entry.Rank?.FormatByArgumentClass() ?? "";
        dataRow["StartNumber"] = entry.Bib?.FormatByArgumentClass() ?? "";
        dataRow["LeftCaption"] = entry.LeftCaption ?? "";
        dataRow["RightCaption"] = entry.RightCaption ?? "";
        dataRow["Athletename"] = entry.Name ?? "";
        dataRow["Club"] = entry.Club ?? "";
        dataRow["Country"] = entry.Nation ?? "";
        dataRow["Time"] = entry.Result ?? "";

        listData.Table.Rows.Add(dataRow);
      }

      this.Screens.SetProperty(layoutId, "List", "Data", listData);

      if (useLayoutTextBox)
      {
        this.Screens.ShowLayout(layoutId);
      }

      this.Screens.EndSetProperties();
    }

    public void ShowLive()
    {
      ScreenClient screens = this.Screens;
      screens.BeginSetProperties();

      string layoutId = "LV_raceId";
      this.Screens.LoadLayout(this.LiveLayout, layoutId);
      this.Screens.SetProperty(layoutId, "Caption", "Text", this.LiveCaption);

      this.Screens.ShowLayout(layoutId);
      this.Screens.EndSetProperties();
    }

    public void ShowFreetext()
    {
      ScreenClient screens = this.Screens;
      screens.BeginSetProperties();

      this.Screens.LoadLayout(this.FreetextLayout, "FT_raceId");
      this.Screens.SetProperty("FT_raceId", "Text", "Text", this.Freetext);

      this.Screens.ShowLayout("FT_raceId");
      this.Screens.EndSetProperties();
    }

    public void OpenPort(string portName, int baudrate)
    {
      Communication communication = this.Communication;
      // Closes first so that Open starts with the selected port and baud rate.
      communication.Disconnect();

      this.Communication.Settings.SerialSettings.Port = portName;
      this.Communication.Settings.SerialSettings.Baudrate = baudrate;

      this.Communication.Connect();
    }

    public void ClosePort()
    {
      this.Communication.Disconnect();
    }
  }
}

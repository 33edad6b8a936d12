namespace ExcelWriter
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Ports;
    using System.Threading;
    using System.Windows.Forms;
    using System.Reflection;
    using System.Globalization;
    using evdaro.Competition;
    using evdaro.Communication;
    using evdaro.Communication.Serial;
    using evdaro.Communication.Timing;
    using evdaro.Communication.Timing.Usb;
    using evdaro.Localization;
    using evdaro.Settings;
    using evdaro.UserInterface;
    using Microsoft.VisualBasic;

    public partial class FormMain : Form
    {
        private Settings settings;

        #region variables

        private Timing timing;
        private Timing timing2;
        private AlgeTimy timyusb;
        private IDCam idcam;
        private bool suspendEvents = true;
        private enum BibTimeKind { BibTimeFinished = 0, BibTotalTimeFinished = 1, BibMemoryTime = 2, BibSequentialTime = 3 }
        #endregion

        #region variables for excel program

        private bool isConnected = false;
        private object excelApplication = null;
        private object workbooks = null;
        private object workbook = null;
        private object worksheets = null;
        private object worksheet = null;
        private ResourceLocalization localization;
        private SupportedTimingDeviceFacade algeTimerModel;
        private SupportedTimingDeviceFacade idCamModel;
        private Thread excelThread;
        private string decimalSeparator;
        // Filled on the UI thread, emptied by the Excel thread.
        private ConcurrentQueue<object> commandQueue = new ConcurrentQueue<object>();

        #endregion

        #region controls

        private System.ComponentModel.IContainer components;
        private GroupBox groupBoxExcel;
        private PictureBox pictureBoxExcel;
        internal ComboBox SheetSelector;
        internal Label SheetLabel;
        internal Label FileLabel;
        internal Button BrowseButton;
        internal TextBox FilePathTextBox;
        private GroupBox groupBoxBuffer;
        private ListView lvBuffer;
        private ColumnHeader columnHeaderBib;
        private ColumnHeader columnHeaderChannel;
        private ColumnHeader columnHeaderTime;
        private ColumnHeader columnHeaderType;
        private OpenFileDialog openFileDialog1;
        private DataGridView dataGridView1;
        private GroupBox groupBoxMappings;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private TabControl tabControl1;
        private TabPage tabPageExcel;
        private TabPage tabPageSettings;
        private GroupBox groupBoxDefaultMappings;
        private Button buttonApplyDefaultMappings;
        private GroupBox groupBoxInteraction;
        private ToolTip toolTip1;
        private RadioButton radioButtonChannelTimeToCurrentCellSelection;
        private RadioButton radioButtonFindRowByBib;
        private RadioButton radioButtonAdvanceRows;
        private Button buttonResetBibMappings;
        private NotifyIcon notifyIcon1;
        private CheckBox checkBoxUseSystemTray;
        private Button buttonResetSettings;
        private ContextMenuStrip contextMenuStripTray;
        private ToolStripMenuItem restoreToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitTrayToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusLabelVersion;
        private CheckBox checkBoxIncrementAllRows;
        private ContextMenuStrip contextMenuStripCommand;
        private ToolStripMenuItem sendCommandToolStripMenuItem;
        private TabPage tabPageTiming;
        private GroupBox groupBoxTimer;
        private PictureBox pictureBoxTimer;
        private ComboBox comboBoxBaudrate;
        private ComboBox comboBoxTimer;
        private ComboBox comboBoxCom;
        private GroupBox groupBoxUsbTimer;
        private PictureBox pictureBoxUsbTimer;
        private ComboBox comboBoxUsbTimer;
        private Label labelUsbTimer;
        private Label labelComPort;
        private Label labelBaudrate;
        private Label labelTimer;
        private ImageList imageListTabs;
        private Button buttonTestTimer;
        private Button buttonTestUsbTimer;
        private Label labelUsbTimerState;
        private Label labelTimerState;
        private RadioButton radioButtonRuntimeInCurrrentCellSelection;
        private TextBox textBoxNumberRowsPassedEmptyBeforeAbortBibSearch;
        private Label labelNumberRowsPassedEmptyBeforeAbortBibSearch;
        private CheckBox checkBoxUseCustomStartTime;
        private Button buttonChannelTimes;
        private RadioButton radioButtonSpeedInCurrrentCellSelection;
        private LinkLabel linkLabelEditSettings;
        private Button buttonClassementMemory;
        private GroupBox groupBoxIDCam;
        private Label labelIDCamState;
        private Button buttonTestIDCam;
        private Label labelIDCam;
        private PictureBox pictureBoxIDCam;
        private ComboBox comboBoxIDCam;
        private TextBox textBoxTimingserverUri;
        private Label labelTimingserverUri;
        private LinkLabel linkLabelSettings;
        private Button buttonClassementTotal;
        private Button buttonClassementRun;
        private Button buttonTestDeviceOutput;
        private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;

        #endregion

        #region Constructor and events

        public FormMain()
        {
            InitializeComponent();
            //Ensure that the tools windows start with the standard system font (e.g. Windows/Control or Seoge UI on Windows 8.1)
            Font = SystemFonts.DefaultFont;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            new FormPosition(Program.CurrentSettings.FormsPosition, this);
            settings = Program.CurrentSettings;

            localization = new ResourceLocalization(App.String("63"));
            this.statusLabelVersion.Text = localization[App.String("31"), Application.ProductVersion.ToString()];
            CreateDataTable();
            decimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            excelThread = new Thread(new ThreadStart(excelQueueListener));
            excelThread.Name = App.String("32");
            excelThread.IsBackground = true;
            excelThread.Priority = ThreadPriority.Lowest;
            excelThread.Start();
            ConnectDevice();
            this.suspendEvents = false;
            this.timing.Reconnect();
            this.timing2.Reconnect();
            this.idcam.Reconnect();
            checkBoxUseCustomStartTime.CheckedChanged += OnUseCustomStartTimeCheckedChanged;
            if (Debugger.IsAttached)
            {
                this.buttonTestDeviceOutput.Visible = true;
            }
            else
            {
                this.buttonTestDeviceOutput.Visible = false;
            }
#if (!DEBUG)
            try
            {
                var updateService = new SoftwareUpdate.SoftwareUpdateService(new SoftwareUpdate.SoftwareUpdateServiceSettings("https://softwareupdate.example/excelwriter/update.xml"));
                updateService.AutomaticallyCheckForUpdates(true);
            }
            catch (Exception)
            {
                //No exception handling, since the automatic update should not block the application if there is a problem
            }
#endif
        }

        private void OnUseCustomStartTimeCheckedChanged(object sender, EventArgs e)
        {
            if(checkBoxUseCustomStartTime.Checked)
            {
                timyusb.Start();
            }
            else
            {
                timyusb.Stop();
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                ApplySettings();
            }
            catch (Exception)
            {
                //No exception handling, since the user should still be able to quit the application, even when there is an error with the settings
            }
        }

        private void OnExitClick(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void OnHelpClick(object sender, EventArgs e)
        {
        }

        #endregion

        #region create Datatable and connect Device

        private void CreateDataTable()
        {
            if (settings.Mappings == null)
            {
                settings.Mappings = new DataTable("Mappings");
                DataColumn channelColumn = settings.Mappings.Columns.Add("Channel", typeof(string));
                DataColumn bibColumn = settings.Mappings.Columns.Add("Bib", typeof(string));
                settings.Mappings.Columns.Add("Time", typeof(string));
                settings.Mappings.Columns.Add("Runtime", typeof(string));
                settings.Mappings.Columns.Add("RowOffset", typeof(int));
                settings.Mappings.Columns.Add("ColumnOffset", typeof(int));
                ApplyDefaultCellMappings(null, null);
            }
            else if(!settings.Mappings.Columns.Contains("ColumnOffset"))
            {
                settings.Mappings.Columns.Add("ColumnOffset", typeof(int));
            }

            this.dataGridView1.DataSource = settings.Mappings;
            switch (settings.Interaction)
            {
                case Settings.enumInteraction.AdvanceRows:
                    this.radioButtonAdvanceRows.Checked = true;
                    break;
                case Settings.enumInteraction.ChannelToCurrentSelection:
                    this.radioButtonChannelTimeToCurrentCellSelection.Checked = true;
                    break;
                case Settings.enumInteraction.RuntimeToCurrentSelection:
                    this.radioButtonRuntimeInCurrrentCellSelection.Checked = true;
                    break;
                case Settings.enumInteraction.SpeedToCurrentSelection:
                    this.radioButtonSpeedInCurrrentCellSelection.Checked = true;
                    break;
                case Settings.enumInteraction.FindRowByBib:
                    this.radioButtonFindRowByBib.Checked = true;
                    break;
            }
            this.checkBoxIncrementAllRows.Checked = settings.IncrementAllRows;
            DataGridViewHeaders();

            foreach (DataGridViewColumn c in this.dataGridView1.Columns)
            {
                c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                c.Width = 70;
            }

            this.checkBoxUseSystemTray.Checked = settings.UseSystemTray;
            this.textBoxNumberRowsPassedEmptyBeforeAbortBibSearch.Text = settings.NumberRowsPassedEmptyBeforeAbortBibSearch.ToString();

            this.notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
            this.notifyIcon1.BalloonTipTitle = "Contoso ExcelWriter";
            this.notifyIcon1.BalloonTipText = App.String("64") + Application.ProductVersion.ToString();
        }

        private void DataGridViewHeaders()
        {
            DataGridViewColumn column = this.dataGridView1.Columns[0];
            column.HeaderText = localization.GetString("4008");
            this.dataGridView1.Columns[0].DefaultCellStyle.BackColor = Color.WhiteSmoke;
            this.dataGridView1.Columns[0].ToolTipText = localization.GetString(App.String("65"));
            this.dataGridView1.Columns[1].HeaderText = localization.GetString("4001");
            this.dataGridView1.Columns[1].ToolTipText = localization.GetString("4006");
            this.dataGridView1.Columns[2].HeaderText = localization.GetString("4060");
            this.dataGridView1.Columns[2].ToolTipText = localization.GetString("4073");
            this.dataGridView1.Columns[3].HeaderText = localization.GetString("4028");
            this.dataGridView1.Columns[3].ToolTipText = localization.GetString("4020");

            switch (settings.Interaction)
            {
                case Settings.enumInteraction.AdvanceRows:
                    this.dataGridView1.Columns[4].HeaderText = localization.GetString("4033");
                    this.dataGridView1.Columns[4].ToolTipText = localization.GetString("4064");
                    this.dataGridView1.Columns[4].ReadOnly = false;

                    this.dataGridView1.Columns[5].HeaderText = "";
                    this.dataGridView1.Columns[5].ToolTipText = "";
                    this.dataGridView1.Columns[5].ReadOnly = true;

                    this.groupBoxMappings.Enabled = true;
                    break;
                case Settings.enumInteraction.ChannelToCurrentSelection:
                case Settings.enumInteraction.RuntimeToCurrentSelection:
                case Settings.enumInteraction.SpeedToCurrentSelection:
                    this.dataGridView1.Columns[4].HeaderText = "";
                    this.dataGridView1.Columns[4].ToolTipText = "";
                    this.dataGridView1.Columns[4].ReadOnly = true;

                    this.dataGridView1.Columns[5].HeaderText = "";
                    this.dataGridView1.Columns[5].ToolTipText = "";
                    this.dataGridView1.Columns[5].ReadOnly = true;
                    this.groupBoxMappings.Enabled = false;
                    break;
                case Settings.enumInteraction.FindRowByBib:
                    this.dataGridView1.Columns[4].HeaderText = localization.GetString("4058");
                    this.dataGridView1.Columns[4].ToolTipText = "";
                    this.dataGridView1.Columns[4].ReadOnly = false;
                    this.dataGridView1.Columns[5].HeaderText = localization.GetString("4043");
                    this.dataGridView1.Columns[5].ToolTipText = localization.GetString("4049");
                    this.dataGridView1.Columns[5].ReadOnly = false;
                    this.groupBoxMappings.Enabled = true;
                    break;
            }
        }

        private void ConnectDevice()
        {
            if (timing == null)
            {
                timing = new Timing(this, settings.TimingSettings);
                timing2 = new Timing(this, settings.Timing2Settings);
                timyusb = new AlgeTimy(this, settings.TimyUsbSettings, true);
                idcam = new IDCam(this, settings.IDCamSettings);
            }

            this.InitializeComboBoxes();
            this.AssignEvents();

            this.OnTimerConnectionStateChanged(null, new PortConnectionStateChangedEventArgs() { ConnectionState = timing.ConnectionState });
            this.OnTimyConnectionStateChanged(null, null);
            this.onIDCamConnectionStateChanged(null, new PortConnectionStateChangedEventArgs() { ConnectionState = idcam.ConnectionState });

            this.comboBoxCom.Text = settings.TimingSettings.SerialSettings.Port;
            this.comboBoxBaudrate.Text = settings.TimingSettings.SerialSettings.Baudrate.ToString();
            this.comboBoxTimer.SelectedItem = this.algeTimerModel.SelectedDevice;
            this.comboBoxUsbTimer.SelectedItem = this.algeTimerModel.SelectedUsbDevice;
            this.checkBoxUseCustomStartTime.Checked = settings.TimyUsbSettings.Enabled;

            this.OnSettingsChanged(null, null);
            this.textBoxTimingserverUri.Text = settings.IDCamSettings.TcpClientSettings.RemoteHost;
            this.comboBoxIDCam.SelectedItem = this.idCamModel.SelectedDevice;
        }

        #endregion

        #region data gridfilling ...

        private void InitializeComboBoxes()
        {
            this.algeTimerModel = new SupportedTimingDeviceFacade(settings.TimingSettings.Device, (Devices)settings.TimyUsbSettings.Program, /*supported devices*/new List<Devices>(){Devices.Alge_Comet_Memotimer,Devices.Alge_Comet_Stopwatch,Devices.Alge_S3,Devices.Alge_S4_Channel,Devices.Alge_Tdc_4000,Devices.Alge_Tdc_8000,Devices.Alge_Tdc_8000_Speed,Devices.Alge_Timy_Backup,Devices.Alge_Timy_PCTimer,Devices.Alge_Timy_Speed,Devices.Alge_Timy_Stopwatch,Devices.Alge_Timy_TrackTimer,Devices.Alge_SelftimerSF3,Devices.Alge_Timy_ParallelDiff,Devices.Alge_Tdc_8000_Parallel,Devices.Alge_Mt1,Devices.Microgate_Rei2});
            this.idCamModel = new SupportedTimingDeviceFacade(settings.IDCamSettings.Device, (Devices)settings.TimyUsbSettings.Program, /*supported devices*/new List<Devices>(){Devices.Alge_Comet_Memotimer,Devices.Alge_Comet_Stopwatch,Devices.Alge_S3,Devices.Alge_S4_Channel,Devices.Alge_Tdc_4000,Devices.Alge_Tdc_8000,Devices.Alge_Tdc_8000_Speed,Devices.Alge_Timy_Backup,Devices.Alge_Timy_PCTimer,Devices.Alge_Timy_Speed,Devices.Alge_Timy_Stopwatch,Devices.Alge_Timy_TrackTimer,Devices.Alge_SelftimerSF3,Devices.Alge_Timy_ParallelDiff,Devices.Alge_Tdc_8000_Parallel,Devices.Alge_Mt1});
            this.comboBoxTimer.DataSource = this.algeTimerModel.SupportedDevices;
            this.comboBoxTimer.DisplayMember = App.String("34");
            this.comboBoxUsbTimer.DataSource = this.algeTimerModel.SupportedUsbDevices;
            this.comboBoxUsbTimer.DisplayMember = App.String("34");
            this.comboBoxIDCam.DataSource = this.idCamModel.SupportedDevices;
            this.comboBoxIDCam.DisplayMember = App.String("34");
            foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
            {
                this.comboBoxCom.Items.Add(s );
            }
        }

        private void ApplySettingsAndReconnect()
        {
            this.ApplySettings();
            this.timing.Reconnect();
            this.timing2.Reconnect();
        }

        private void ApplySettings()
        {
            SerialSettings currentSerialPortSettings = settings.TimingSettings.SerialSettings;
            string port = this.comboBoxCom.Text;
            currentSerialPortSettings.Port = port;
            int baudrate = int.Parse(this.comboBoxBaudrate.Text);
            currentSerialPortSettings.Baudrate = baudrate;
            Devices device = (this.comboBoxTimer.SelectedItem as TimingDevice).Device;
            settings.TimingSettings.Device = device;
            settings.TimyUsbSettings.Program = (TimyDevices)(this.comboBoxUsbTimer.SelectedItem as TimingDevice).Device;
            settings.TimyUsbSettings.Enabled = this.checkBoxUseCustomStartTime.Checked;
            settings.IDCamSettings.TcpClientSettings.RemoteHost = this.textBoxTimingserverUri.Text;
            settings.IDCamSettings.Device = (this.comboBoxIDCam.SelectedItem as TimingDevice).Device;

            this.labelUsbTimer.Enabled = settings.TimyUsbSettings.Enabled;
            this.comboBoxUsbTimer.Enabled = settings.TimyUsbSettings.Enabled;

            this.timing.ApplySerialDefaults();
            timyusb.Restart();
            this.idcam.ApplySerialDefaults();
        }

        private void OnComPortChanged(object sender, EventArgs e)
        {
            if (!this.suspendEvents)
            {
                this.ApplySettingsAndReconnect();
            }
        }

        private void OnBaudrateChanged(object sender, EventArgs e)
        {
            if (!this.suspendEvents)
            {
                this.ApplySettingsAndReconnect();
            }
        }

        private void OnTimerDeviceChanged(object sender, EventArgs e)
        {
            if (!this.suspendEvents)
            {
                this.ApplySettings();
            }
        }

        private void OnUsbTimerDeviceChanged(object sender, EventArgs e)
        {
            if (!this.suspendEvents)
            {
                this.ApplySettings();
            }
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            if (this.suspendEvents)
            {
                return;
            }
            this.ApplySettings();
        }

        #endregion

        #region AssignEvents

        private void AssignEvents()
        {
            //Timer events
            this.timing.PortConnectionStateChanged += this.OnTimerConnectionStateChanged;
            this.timing.TimingEvents.Channel += this.ChannelSender;
            this.timing.TimingEvents.Speed += this.SpeedReceived;
            this.timing.TimingEvents.BibTimeFinished += this.BibTimeReceived;
            this.timing.TimingEvents.BibTotaltimeFinished += this.BibTotalTimeReceived;
            this.timing.TimingEvents.BibMemorytime += this.BibMemorytimeReceived;
            this.timing.TimingEvents.SecondsOrPointsReceived += this.SecondsOrPointsReceived;
            this.timing.TimingEvents.BibSequentialTime += this.BibSequentialTimeReceived;
            this.timing.TimingEvents.Passing += this.OnPassingReceved;

            //Timer2 events
            this.timing2.PortConnectionStateChanged += this.OnTimerConnectionStateChanged;
            this.timing2.TimingEvents.Channel += this.ChannelSender;
            this.timing2.TimingEvents.Speed += this.SpeedReceived;
            this.timing2.TimingEvents.BibTimeFinished += this.BibTimeReceived;
            this.timing2.TimingEvents.BibTotaltimeFinished += this.BibTotalTimeReceived;
            this.timing2.TimingEvents.BibMemorytime += this.BibMemorytimeReceived;
            this.timing2.TimingEvents.SecondsOrPointsReceived += this.SecondsOrPointsReceived;
            this.timing2.TimingEvents.BibSequentialTime += this.BibSequentialTimeReceived;

            //TimerUsb events
            this.timyusb.DeviceConnectionStateChanged += this.OnTimyConnectionStateChanged;
            this.timyusb.TimingEvents.Channel += this.ChannelSender;
            this.timyusb.TimingEvents.Speed += this.SpeedReceived;
            this.timyusb.TimingEvents.BibTimeFinished += this.BibTimeReceived;
            this.timyusb.TimingEvents.BibTotaltimeFinished += this.BibTotalTimeReceived;
            this.timyusb.TimingEvents.BibMemorytime += this.BibMemorytimeReceived;
            this.timyusb.TimingEvents.BibSequentialTime += this.BibSequentialTimeReceived;

            //IDCam events
            this.idcam.PortConnectionStateChanged += this.onIDCamConnectionStateChanged;
            this.idcam.TimingEvents.Channel += this.ChannelSender;
            this.idcam.TimingEvents.Speed += this.SpeedReceived;
            this.idcam.TimingEvents.BibTimeFinished += this.BibTimeReceived;
            this.idcam.TimingEvents.BibTotaltimeFinished += this.BibTotalTimeReceived;
            this.idcam.TimingEvents.BibMemorytime += this.BibMemorytimeReceived;
            this.idcam.TimingEvents.SecondsOrPointsReceived += this.SecondsOrPointsReceived;
            this.idcam.TimingEvents.BibSequentialTime += this.BibSequentialTimeReceived;
        }

        private void OnPassingReceved(object sender, PassingEventArgs e)
        {
            ChannelSender(sender, new ChannelEventArgs(e));
        }

        private void onIDCamConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            switch (e.ConnectionState)
            {
                case enumConnectionState.Connected:
                    this.labelIDCamState.BackColor = Color.LightGreen;
                    break;
                case enumConnectionState.Disconnected:
                    this.labelIDCamState.BackColor = Color.Yellow;
                    break;
                case enumConnectionState.Connecting:
                    this.labelIDCamState.BackColor = Color.Salmon;
                    break;
            }
            this.labelIDCamState.Text = this.idcam.Settings.ToString();
        }

        private void OnTimerConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            switch (e.ConnectionState)
            {
                case enumConnectionState.Connected:
                    this.labelTimerState.BackColor = Color.LightGreen;
                    break;
                case enumConnectionState.Disconnected:
                    this.labelTimerState.BackColor = Color.Yellow;
                    break;
                case enumConnectionState.Connecting:
                    this.labelTimerState.BackColor = Color.Salmon;
                    break;
            }
            this.labelTimerState.Text = this.timing.Settings.ToString();
        }

        private void OnTimyConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            if (timyusb.UsbEnabled)
            {
                this.labelUsbTimerState.Text = timyusb.CountConnectedDevices == 0 ? localization["4038"] : localization["4041", timyusb.CountConnectedDevices];
            }
            else
            {
                this.labelUsbTimerState.Text = localization["4039"];
            }
            this.labelUsbTimerState.BackColor = timyusb.CountConnectedDevices == 0 ? Color.Salmon : Color.LightGreen;
        }


        #endregion

        #region Methods receiving events

        private void SecondsOrPointsReceived(object sender, SecondsOrPointsEventArgs e)
        {
            //write Impulse to ListBox
            int currentRow = e.BibInteger;
            ListViewItem item = new ListViewItem(currentRow.ToString());
            item.UseItemStyleForSubItems = true;
            item.SubItems.Add(e.Channel);
            item.SubItems.Add(e.ValueString);
            item.SubItems.Add(e.ChannelType.ToString());
            this.lvBuffer.Items.Add(item);
            item.EnsureVisible();
            this.lvBuffer.Refresh();
            //Notify user
            if (Program.CurrentSettings.ShowNotificationOnEveryImpulse)
            {
                string title = e.ChannelType.ToString() + App.String("37") + e.Type.ToString();
                string info = App.String("38") + e.BibInteger + App.String("39") + e.Channel + App.String("39") + e.ValueString;

                this.notifyIcon1.ShowBalloonTip(1000, title, info, ToolTipIcon.Info);
            }

            //if excel is not opened, so return
            if (this.excelApplication == null)
            {
                return;
            }
            this.Cursor = Cursors.WaitCursor;

            if (this.radioButtonAdvanceRows.Checked)
            {
                this.ProcessCurrentCell(e.Channel, e.BibInteger, e.Value);
            }
            else if (radioButtonChannelTimeToCurrentCellSelection.Checked)
            {
                this.SetCellValueDouble(e.Value);
            }
            else if (radioButtonFindRowByBib.Checked)
            {
                this.FindCellByBib(e.Channel, e.BibInteger, e.Value, item);
            }
            this.Cursor = Cursors.Default;
        }

        private void SpeedReceived(object sender, SpeedEventArgs e)
        {
            ListViewItem lvItem = new ListViewItem(e.Bib);
            lvItem.UseItemStyleForSubItems = true;
            lvItem.SubItems.Add(e.Channel);
            lvItem.SubItems.Add(e.Speed.ToString(@"0.000"));
            lvItem.SubItems.Add(localization.GetString("4000"));
            this.lvBuffer.Items.Add(lvItem);
            lvItem.EnsureVisible();

            //give data to excel
            string channel = e.Channel;
            int bibInteger = e.BibInteger;
            if (this.radioButtonAdvanceRows.Checked)
            {
                this.ProcessCurrentCell(channel, bibInteger, e.Speed);
            }
            else if (this.radioButtonFindRowByBib.Checked)
            {
                this.FindCellByBib(channel, bibInteger, e.Speed, null);
            }
            else if (radioButtonSpeedInCurrrentCellSelection.Checked)
            {
                this.SetCellValueDouble(e.Speed);
            }
        }

        private void ChannelSender(object sender, ChannelEventArgs e)
        {
            int currentRow = e.BibInteger;
            string channel = e.Channel;
            Time time = e.Time;
            ListViewItem item = new ListViewItem(currentRow.ToString());
            item.UseItemStyleForSubItems = true;
            item.SubItems.Add(channel);
            item.SubItems.Add(time.ToString(true));
            item.SubItems.Add(e.ChannelType.ToString());
            this.lvBuffer.Items.Add(item);
            item.EnsureVisible();
            this.lvBuffer.Refresh();
            if (Program.CurrentSettings.ShowNotificationOnEveryImpulse)
            {
                string title = e.ChannelType.ToString() + App.String("25");
                string info = App.String("38") + currentRow + App.String("39") + channel + App.String("39") + time.ToString(true);
                this.notifyIcon1.ShowBalloonTip(1000, title, info, ToolTipIcon.Info);
            }

            #region Do processing in excel

            //if excel not opened, so return
            if (this.excelApplication == null)
            {
                return;
            }
            this.Cursor = Cursors.WaitCursor;

            switch (e.ChannelType)
            {
                case ChannelTypes.Channel0:
                case ChannelTypes.Channel3:
                    //startso(0) oder ende (3) oder zeit
                    if (this.radioButtonAdvanceRows.Checked)
                    {
                        this.ProcessCurrentCell(channel, currentRow, time);
                    }
                    else if (this.radioButtonChannelTimeToCurrentCellSelection.Checked)
                    {
                        this.SetCellValueDT(time.GetExcelDaytime());
                    }
                    else if (this.radioButtonFindRowByBib.Checked)
                    {
                        this.FindCellByBib(channel, currentRow, time, item);
                    }
                    break;
                case ChannelTypes.Regular:
                    // impulse
                    if (settings.Interaction == Settings.enumInteraction.FindRowByBib)
                    {
                        break;
                    }
                    if (this.radioButtonAdvanceRows.Checked)
                    {
                        this.ProcessCurrentCell(channel, currentRow, time);
                    }
                    else if (this.radioButtonChannelTimeToCurrentCellSelection.Checked)
                    {
                        this.SetCellValueDT(time.GetExcelDaytime());
                    }
                    else if (this.radioButtonFindRowByBib.Checked)
                    {
                        this.FindCellByBib(channel, currentRow, time, item);
                    }
                    break;
                default:
                    //e.g. distance
                    break;
            }
            this.Cursor = Cursors.Default;

            #endregion
        }

        private void BibMemorytimeReceived(object sender, int Bib, Time time) 
        {
            HandleBibTimeReceived(sender, Bib, time, BibTimeKind.BibMemoryTime, ChannelTypes.Channel0);
        }

        private void BibTotalTimeReceived(object sender, int Bib, Time time)
        {
            HandleBibTimeReceived(sender, Bib, time, BibTimeKind.BibTotalTimeFinished, ChannelTypes.Channel0);
        }

        private void BibSequentialTimeReceived(object sender, int Bib, Time time)
        {
            HandleBibTimeReceived(sender, Bib, time, BibTimeKind.BibSequentialTime, ChannelTypes.Channel0);
        }

        private void BibTimeReceived(object sender, int Bib, Time time)
        {
            HandleBibTimeReceived(sender, Bib, time, BibTimeKind.BibTimeFinished, ChannelTypes.Channel0);
        }

        private void HandleBibTimeReceived(object sender, int Bib, Time time, BibTimeKind dataType, ChannelTypes type)
        {
            string channel = "";
            string typeName = "";
            switch (dataType)
            {
                case BibTimeKind.BibTimeFinished:
                    channel = "C1";
                    typeName = App.String("66");
                    break;
                case BibTimeKind.BibTotalTimeFinished:
                    channel = "Speed";
                    typeName = App.String("67");
                    break;
                case BibTimeKind.BibMemoryTime:
                    channel = "Date";
                    typeName = App.String("68");
                    break;
                case BibTimeKind.BibSequentialTime:
                    channel = "Impulse";
                    typeName = App.String("69");
                    break;
                default:
                    throw new NotSupportedException();
            }

            ListViewItem item = new ListViewItem(Bib.ToString());
            item.SubItems.Add(channel);
            item.SubItems.Add(time.GetTime(false));
            item.SubItems.Add(typeName);
            this.lvBuffer.Items.Add(item);
            item.EnsureVisible();
            if (Program.CurrentSettings.ShowNotificationOnEveryImpulse)
            {
                this.notifyIcon1.ShowBalloonTip(1000, typeName, App.String("38") + Bib.ToString() + App.String("39") + time.GetTime(false), ToolTipIcon.Info);
            }
            //if excel not opened return now
            if (this.excelApplication == null)
            {
                return;
            }

            if (this.radioButtonAdvanceRows.Checked)
            {
                this.ProcessCurrentCell(channel, Bib, time);
            }
            else if (this.radioButtonFindRowByBib.Checked)
            {
                this.FindCellByBib(channel, Bib, time, item);
            }
            else if (this.radioButtonRuntimeInCurrrentCellSelection.Checked)
            {
                this.SetCellValueDT(time.GetExcelRuntime());
            }
            this.Cursor = Cursors.Default;
        }

        #endregion

        #region methods to handle excel

        private void OnButtonOpenExcelClick(object sender, System.EventArgs e)
        {
            if (this.openFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            this.OpenExcel(this.openFileDialog1.FileName, !File.Exists(this.openFileDialog1.FileName));
        }

        private void OpenExcel(string filename, bool createNew)
        {
            CultureInfo OldCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(App.String("40"));
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

            //start exceloblicht
            if (!this.isConnected)
            {
                this.CreateExcel();
            }

            //open workbook
            try
            {
                this.workbooks = this.excelApplication.GetType().InvokeMember(App.String("41"), System.Reflection.BindingFlags.GetProperty, null, this.excelApplication, null);
                if (createNew == false)
                {
                    this.workbook = this.workbooks.GetType().InvokeMember(App.String("42"), System.Reflection.BindingFlags.InvokeMethod, null, this.workbooks, new Object[] { filename });
                }
                else
                {
                    this.workbook = this.workbooks.GetType().InvokeMember(App.String("43"), System.Reflection.BindingFlags.InvokeMethod, null, this.workbooks, null);
                    this.workbook.GetType().InvokeMember(App.String("44"),
                    System.Reflection.BindingFlags.InvokeMethod, null, this.workbook, new Object[] { filename });
                }
            }
            catch (Exception ex)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = OldCultureInfo;
                MessageBox.Show(localization.GetString("4046", new string[] { ex.Message }), localization.GetString("4047"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.FilePathTextBox.Text = Path.GetFileName(filename);
            this.worksheets = this.workbook.GetType().InvokeMember(App.String("45"), System.Reflection.BindingFlags.GetProperty, null, this.workbook, null);

            //worksheets

            this.SheetSelector.Items.Clear();
            int worksheetsCount = (int)this.worksheets.GetType().InvokeMember(App.String("46"), System.Reflection.BindingFlags.GetProperty, null, this.worksheets, null);
            for (int i = 0; i < worksheetsCount; i++)
            {
                this.worksheet = this.worksheets.GetType().InvokeMember(App.String("47"), System.Reflection.BindingFlags.GetProperty, null, this.worksheets, new Object[] { i + 1 });
                this.SheetSelector.Items.Add(this.worksheet.GetType().InvokeMember(App.String("34"), System.Reflection.BindingFlags.GetProperty, null, this.worksheet, null));
            }
            this.SheetSelector.SelectedIndex = 0;
            this.SheetSelector.Enabled = true;
            this.FileLabel.Enabled = true;
            System.Threading.Thread.CurrentThread.CurrentCulture = OldCultureInfo;
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        }

        private void CreateExcel(object sender = null, EventArgs e = null)
        {
            //createobject
            try
            {
                this.excelApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(localization.GetString("4048", new string[] { ex.Message }), localization.GetString("4047"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (this.excelApplication == null)
            {
                MessageBox.Show(localization.GetString("4050"), localization.GetString("4047"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                this.groupBoxExcel.Text = App.String("49") + this.excelApplication.GetType().InvokeMember(App.String("31"), System.Reflection.BindingFlags.GetProperty, null, this.excelApplication, null).ToString() + App.String("50");

            }
            catch (Exception)
            {
                MessageBox.Show(App.String("51"), localization.GetString("4047"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new Exception();
            }

            try
            {
                this.excelApplication.GetType().InvokeMember(App.String("52"), System.Reflection.BindingFlags.SetProperty, null, this.excelApplication, new Object[] { true });
            }
            catch (Exception)
            {
                MessageBox.Show(localization.GetString("4052"), localization.GetString("4047"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region DataGridView send values to excel

        private void ApplyDefaultCellMappings(object sender, EventArgs e)
        {
            DataTable dataTable = settings.Mappings;
            dataTable.Clear();
            char columnLetter = 'A';  // use char for auto increment since it can be incremented with 'C+=1'
            for (int i = 0; i < 9; i++)
            {
                DataRow dataRow = settings.Mappings.NewRow();
                dataRow["Channel"] = "C" + i;
                dataRow["Bib"] = GetCellLetter(columnLetter++);
                dataRow["Time"] = GetCellLetter(columnLetter++);
                dataRow["Runtime"] = GetCellLetter(columnLetter++);
                dataRow["RowOffset"] = 1;
                settings.Mappings.Rows.Add(dataRow);
            }
        }

        private string GetCellLetter(char c)
        {
            if (c <= 'Z')
            {
                return c.ToString();
            }
            return ( "A" + ((char)( c - 'Z' - 1 + 'A' )).ToString() );
        }

        private void OnInteractionChanged(object sender, EventArgs e)
        {
            if (this.radioButtonAdvanceRows.Checked)
            {
                settings.Interaction = Settings.enumInteraction.AdvanceRows;
                this.DataGridViewHeaders();
            }
            this.checkBoxIncrementAllRows.Enabled = this.radioButtonAdvanceRows.Checked;
        }

        private void OnBibMappingModeChanged(object sender, EventArgs e)
        {
            if (this.radioButtonFindRowByBib.Checked)
            {
                settings.Interaction = Settings.enumInteraction.FindRowByBib;
                this.DataGridViewHeaders();
            }
        }

        private void OnChannelToCurrentCellSelection(object sender, EventArgs e)
        {
            if (this.radioButtonChannelTimeToCurrentCellSelection.Checked)
            {
                settings.Interaction = Settings.enumInteraction.ChannelToCurrentSelection;
                this.DataGridViewHeaders();
            }
        }

        private void onRuntimeInCurrentSelection(object sender, EventArgs e)
        {
            if (this.radioButtonRuntimeInCurrrentCellSelection.Checked)
            {
                settings.Interaction = Settings.enumInteraction.RuntimeToCurrentSelection;
                this.DataGridViewHeaders();
            }
        }

        private void OnSpeedInCurrentSelection(object sender, EventArgs e)
        {
            if (this.radioButtonSpeedInCurrrentCellSelection.Checked)
            {
                settings.Interaction = Settings.enumInteraction.SpeedToCurrentSelection;
                this.DataGridViewHeaders();
            }
        }

        private void OnResetCellMappinsgToDefault(object sender, EventArgs e)
        {
            DataTable dataTable = settings.Mappings;
            dataTable.Clear();
            this.radioButtonFindRowByBib.Checked = true;
            DataRow dataRow = settings.Mappings.NewRow();
            dataRow["Channel"] = "Time";
            dataRow["Bib"] = "C";
            dataRow["Time"] = "";
            dataRow["Runtime"] = "C";
            dataRow["RowOffset"] = 1;
            settings.Mappings.Rows.Add(dataRow);
            dataRow = settings.Mappings.NewRow();
            dataRow["Channel"] = "C0";
            dataRow["Bib"] = "C";
            dataRow["Time"] = "";
            dataRow["Runtime"] = "C0Runtime";
            dataRow["RowOffset"] = 1;
            settings.Mappings.Rows.Add(dataRow);
            dataRow = settings.Mappings.NewRow();
            dataRow["Channel"] = "C1";
            dataRow["Bib"] = "C";
            dataRow["Time"] = "";
            dataRow["Runtime"] = "C1Runtime";
            dataRow["RowOffset"] = 1;
            settings.Mappings.Rows.Add(dataRow);
        }

        private void OnUseSystemTray(object sender, EventArgs e)
        {
            if (settings == null)
            {
                return;
            }
            if (!settings.UseSystemTray)
            {
                return;
            }
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.ShowInTaskbar = false;
                this.notifyIcon1.ShowBalloonTip(2000, localization.GetString("4032"), localization.GetString("4042"), ToolTipIcon.Info);
            }
            else
            {
                this.ShowInTaskbar = true;
            }
        }

        /// <summary>
        /// resets the interaction mode, the cell mappings and the system tray option to their defaults
        /// </summary>
        private void radioButtonsReset(object sender, EventArgs e)
        {
            // The bib mappings switch to FindRowByBib, so the mode is reset after them.
            this.OnResetCellMappinsgToDefault(null, null);
            settings.Interaction = Settings.enumInteraction.AdvanceRows;
            settings.UseSystemTray = false;
            this.CreateDataTable();

            MessageBox.Show(localization.GetString("4076"), localization.GetString("4029"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void OnSystrayChecked(object sender, EventArgs e)
        {
            settings.UseSystemTray = this.checkBoxUseSystemTray.Checked;
        }

        private void OnNumberRowsPassedEmptyLeave(object sender, EventArgs e)
        {
            int numberRows = 0;
            int.TryParse(this.textBoxNumberRowsPassedEmptyBeforeAbortBibSearch.Text, out numberRows);
            if (numberRows < 1)
            {
                numberRows = 1;
            }
            settings.NumberRowsPassedEmptyBeforeAbortBibSearch = numberRows;
            this.textBoxNumberRowsPassedEmptyBeforeAbortBibSearch.Text = numberRows.ToString();
        }

        #endregion

        #region tray and buffer

        private void OnTrayExitClick(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void OnNotifyIconDoubleClick(object sender, MouseEventArgs e)
        {
            this.WindowState = FormWindowState.Normal;
            this.BringToFront();
        }

        private void OnTrayRestoreClick(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Normal;
            this.BringToFront();
        }

        private void OnSendCommandClick(object sender, EventArgs e)
        {
            string command = Interaction.InputBox(App.String("70"), App.String("71"), "", -1, -1);
            if (command == "")
            {
                return;
            }
            this.timing.SendEncapsulated(command);
            this.timyusb.SendCommand(command);
        }

        private void OnBufferDoubleClick(object sender, EventArgs e)
        {
            if (this.lvBuffer.SelectedItems.Count == 0)
            {
                return;
            }
            Clipboard.SetText(this.lvBuffer.SelectedItems[0].SubItems[2].Text);
        }

        private void OnWorksheetSelected(object sender, EventArgs e)
        {
            this.worksheet = this.worksheets.GetType().InvokeMember(App.String("47"), System.Reflection.BindingFlags.GetProperty, null, this.worksheets, new object[] { this.SheetSelector.SelectedIndex + 1 });
        }

        #endregion

        #region move values from datatable to excel (filling)

        private void FindCellByBib(string channel, int Bib, object value, ListViewItem item = null)
        {
            commandQueue.Enqueue(new ListEntry() { Index = Bib, Text = channel, Value = value, Item = item });
        }

        /// <summary>
        /// The column step of a mapping's ColumnOffset cell; 0 (write into the mapped column) when empty.
        /// </summary>
        private static int GetXColumnIndexFromOffset(object columnOffset)
        {
            return columnOffset is int ? (int)columnOffset : 0;
        }

        private void ProcessCurrentCell(string channel, int Bib, object value)
        {
            foreach (DataRow currentRow in settings.Mappings.Rows)
            {
                if (currentRow.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                if (currentRow[0] == DBNull.Value)
                {
                    continue;
                }
                if ((string)currentRow[0] != channel)
                {
                    continue;
                }
                if (currentRow[4] == null || currentRow[4] == DBNull.Value)
                {
                    return;
                }

                int RowOffset = (int)currentRow[4];
                if (currentRow[2] != null && currentRow[2] != DBNull.Value && ((string)currentRow[2]).Trim() != "")
                    this.SetCellValueString(channel, (string)currentRow[2], RowOffset);
                if (currentRow[1] != null && currentRow[1] != DBNull.Value && ((string)currentRow[1]).Trim() != "")
                    this.SetCellValueString(Bib.ToString(), (string)currentRow[1], RowOffset);
                if (currentRow[3] != null && currentRow[3] != DBNull.Value && ((string)currentRow[3]).Trim() != "")
                {
                    if (value is Time)
                        this.SetCellValueDT(((Time)value).GetExcelDaytime(), (string)currentRow[3], RowOffset);
                    else if (value is decimal)
                        this.SetCellValueDouble((decimal)value, (string)currentRow[3], RowOffset);
                }
                if (!this.checkBoxIncrementAllRows.Checked)
                {
                    currentRow[4] = RowOffset + 1;
                }
            }
            if (this.checkBoxIncrementAllRows.Checked)
            {
                foreach (DataRow row in settings.Mappings.Rows)
                {
                    if (row.RowState != DataRowState.Deleted && row[4] != DBNull.Value)
                    {
                        row[4] = (int)row[4] + 1;
                    }
                }
            }
        }
        
        //http://stackoverflow.com/questions/181596/how-to-convert-a-column-row-s-indexer-to-its-equivalent-excel-address-e-g-r1c/182924#182924
        public static int GetColumnIndexFromName(string name)
        {
            int number = 0;
            int pow = 1;
            for (int i = name.Length - 1; i >= 0; i--)
            {
                number += (name[i] - 'A' + 1) * pow;
                pow *= 26;
            }
            return number - 1;
        }

        //http://stackoverflow.com/questions/181596/how-to-convert-a-column-row-s-indexer-to-its-equivalent-excel-address-e-g-r1c/182924#182924
        private static string GetColumnNameFromIndex(int column)
        {
            column = column + 1;
            string columnString = string.Empty;
            int columnNumber = column;
            while (columnNumber > 0)
            {
                int currentLetterNumber = (columnNumber - 1) % 26;
                char currentLetter = (char)(currentLetterNumber + 65);
                columnString = currentLetter + columnString;
                columnNumber = (columnNumber - (currentLetterNumber + 1)) / 26;
            }
            return columnString;
        }

        private object GetCellRange(string column = null, int rowOffset = 0)
        {
            if (column == null)
            {
                //use current activ cell
                return this.excelApplication.GetType().InvokeMember(App.String("53"), System.Reflection.BindingFlags.GetProperty, null, this.excelApplication, null);
            }
            else
            {
                object range = this.worksheet.GetType().InvokeMember(App.String("54"), System.Reflection.BindingFlags.GetProperty, null, this.worksheet, new object[] { column + rowOffset });
                return range;
            }
        }

        private void MoveActiveCell(int columnIndex, int rowOffset)
        {
            string column = GetColumnNameFromIndex(columnIndex - 1);
            object range = this.worksheet.GetType().InvokeMember(App.String("54"), System.Reflection.BindingFlags.GetProperty, null, this.worksheet, new object[] { column + rowOffset.ToString(), column + rowOffset.ToString() });
            range.GetType().InvokeMember(App.String("56"), System.Reflection.BindingFlags.InvokeMethod, null, range, null);
        }

        private string GetCellValueString(string column = null, int rowOffset = 0)
        {
            object range = GetCellRange(column, rowOffset);
            object value2 = range.GetType().InvokeMember(App.String("48"), System.Reflection.BindingFlags.GetProperty, null, range, null);
            if (value2 == null)
            {
                return "";
            }
            return value2.ToString();
        }

        private double GetCellValueDouble(string column = null, int rowOffset = 0)
        {
            object range = GetCellRange(column, rowOffset);
            object value2 = range.GetType().InvokeMember(App.String("48"), System.Reflection.BindingFlags.GetProperty, null, range, null);
            if (value2 == null)
            {
                return 0;
            }
            else if (value2 is double)
            {
                return (double)value2;
            }
            else
            {
                return 0;
            }
        }

        private void SetCellValueDouble(decimal value, string column = null, int rowOffset = 0)
        {
            commandQueue.Enqueue(new ExcelCell() { Value = value, Formula = column, Row = rowOffset, NumberFormat = App.String("57") });
        }

        private void SetCellValueString(string value, string column = null, int rowOffset = 0)
        {
            commandQueue.Enqueue(new ExcelCell() { Value = value, Formula = column, Row = rowOffset });
        }

        private void SetCellValueDT(string value, string column = null, int rowOffset = 0)
        {
            commandQueue.Enqueue(new ExcelCell() { Value = value, Formula = column, Row = rowOffset, NumberFormat = App.String("59") });
        }

        private void excelQueueListener()
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(App.String("40"));
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            }
            catch (CultureNotFoundException)
            {
                // The number App.String gives back names no culture; the thread keeps the program's.
            }
            while (true)
            {
                if(commandQueue.TryPeek(out object gettedObject))
                {
                    try
                    {
                        if (gettedObject is ExcelCell)
                        {
                            ExcelCell cell = gettedObject as ExcelCell;
                            this.SetCellValueDirectly(cell);
                        }
                        else if (gettedObject is ListEntry)
                        {
                            ListEntry listEntry = gettedObject as ListEntry;
                            SetFindCellByBibDirectly(listEntry);
                        }
                        commandQueue.TryDequeue(out gettedObject);
                    }
                    catch(Exception)
                    {
                        Thread.Sleep(500);
                    }
                }
                Thread.Sleep(10);
            }
        }

        private void SetCellValueDirectly(ExcelCell cell)
        {
            string column = cell.Formula;
            int RowOffset = cell.Row;
            object range = this.GetCellRange(column, RowOffset);
            range.GetType().InvokeMember(App.String("48"), System.Reflection.BindingFlags.SetProperty, null, range, new Object[] { cell.Value });
            if(!string.IsNullOrEmpty(cell.NumberFormat))
            {
                range.GetType().InvokeMember(App.String("60"), System.Reflection.BindingFlags.SetProperty, null, range, new Object[] { cell.NumberFormat });
            }
            if (cell.Formula == null)
            {
                int destinationColumnIndex = (int)range.GetType().InvokeMember("Column", System.Reflection.BindingFlags.GetProperty, null, range, null);
                if (settings.IncrementColumnCount > 0)
                {
                    destinationColumnIndex += settings.IncrementColumnCount;
                }
                int destinationRowIndex = (int)range.GetType().InvokeMember("Row", System.Reflection.BindingFlags.GetProperty, null, range, null);
                if (settings.IncrementRowCount > 0)
                {
                    destinationRowIndex += settings.IncrementRowCount;
                }
                if (settings.IncrementRowCount > 0 || settings.IncrementColumnCount > 0)
                {
                    MoveActiveCell(destinationColumnIndex, destinationRowIndex);
                }
            }
        }

        private void SetFindCellByBibDirectly(ListEntry listEntry)
        {
            foreach (DataRow currentRow in settings.Mappings.Rows)
            {
                if (currentRow.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                if (currentRow[0] == DBNull.Value)
                {
                    continue;
                }
                if ((string)currentRow[0] != listEntry.Text)
                {
                    continue;
                }

                int RowOffset = 1;
                int possibleRowOffset = 1;
                if (currentRow[4] != null && currentRow[4] != DBNull.Value)
                    RowOffset =  (int)( currentRow[4] );
                possibleRowOffset = RowOffset;

                //set time in RowOffset row, equal to bibnumber
                if (currentRow[1] != null && currentRow[1] != DBNull.Value && ((string)currentRow[1]).Trim() != "")
                {
                    string column = (string)currentRow[1];
                    object buffer = null;
                    int countEmptyRowsPassed = 0;
                    do
                    {
                        buffer = this.GetCellValueString(column, RowOffset);
                        if (buffer != null && buffer.ToString() != "")
                        {
                            countEmptyRowsPassed = 0;
                            if (buffer.ToString() == listEntry.Index.ToString())
                            {
                                //found bib in current row
                                break;
                            }
                        }
                        else
                        {
                            if (++countEmptyRowsPassed >= settings.NumberRowsPassedEmptyBeforeAbortBibSearch)
                            {
                                if (listEntry.Item != null)
                                {
                                    // The queue runs on its own thread; the list and the tray icon are the window's.
                                    this.BeginInvoke((MethodInvoker)delegate
                                    {
                                        listEntry.Item.BackColor = Color.Salmon;
                                        listEntry.Item.ToolTipText = localization["4074", new string[] { listEntry.Index.ToString(), possibleRowOffset.ToString(), RowOffset.ToString() }];
                                        this.notifyIcon1.ShowBalloonTip(1000, localization["4075"], localization["4074", new string[] { listEntry.Index.ToString(), possibleRowOffset.ToString(), RowOffset.ToString() }], ToolTipIcon.Warning);
                                    });
                                }
                                return;
                            }
                        }

                        ++RowOffset;
                    }
                    while (true); //do while(buffer.ToString() <> Bib) no effect, since we return in this case
                }
                else
                    return;

                //Determine bib value to fill in excel.
                if (currentRow[2] != null && currentRow[2] != DBNull.Value && ((string)currentRow[2]).Trim() != "")
                    this.SetCellValueString(listEntry.Text, (string)currentRow[2], RowOffset);

                // copy time into finding cell
                if (currentRow[3] != null && currentRow[3] != DBNull.Value && ((string)currentRow[3]).Trim() != "")
                {
                    string column = (string)currentRow[3];
                    //Look up the next empty column, starting at the mapped column
                    int columnStep = GetXColumnIndexFromOffset(currentRow[5]);
                    if (columnStep != 0)
                    {
                        int columnIndex = GetColumnIndexFromName(column);
                        do
                        {
                            column = GetColumnNameFromIndex(columnIndex);
                            string cellValue = this.GetCellValueString(column, RowOffset);
                            if (cellValue == null || cellValue.ToString() == "")
                            {
                                break;
                            }
                            columnIndex += columnStep;
                        } while (true);
                    }
                    else
                    {
                        //Do not overwrite an existing time unless this is enabled in the settings
                        double value2 = GetCellValueDouble((string)currentRow[3], RowOffset);
                        if (value2 > 0 && !Program.CurrentSettings.OverwriteExistingTimesInFindCellByBibMode)
                        {
                            string valueString = "";
                            if (listEntry.Value is Time)
                                valueString = ((Time)listEntry.Value).ToString();
                            else if (listEntry.Value is decimal)
                                valueString = ((decimal)listEntry.Value).ToString();
                            if (listEntry.Item != null)
                            {
                                this.BeginInvoke((MethodInvoker)delegate
                                {
                                    listEntry.Item.BackColor = Color.Salmon;
                                    listEntry.Item.ToolTipText = localization["4077", new string[] { listEntry.Index.ToString(), Time.FromExcel(value2).ToString(), valueString, listEntry.Text }];
                                    this.notifyIcon1.ShowBalloonTip(1000, localization["4078"], listEntry.Item.ToolTipText, ToolTipIcon.Warning);
                                });
                            }
                            return;
                        }
                    }
                    if (listEntry.Value is Time)
                        this.SetCellValueDT(((Time)listEntry.Value).GetExcelDaytime(), column, RowOffset);
                    else if (listEntry.Value is decimal)
                        this.SetCellValueDouble((decimal)listEntry.Value, column, RowOffset);
                }
                return;
            }
        }

        private void DataGridViewLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (EditSettings settingsDialog = new EditSettings(settings))
            {
                settingsDialog.ShowDialog();
            }
        }

        void OnCheckBoxIncrementAllRowsCheckedChanged(object sender, EventArgs e)
        {
            this.settings.IncrementAllRows = checkBoxIncrementAllRows.Checked;
        }

        private void OnBtnTestTimingContinuousClick(object sender, EventArgs e)
        {
            this.timing.RequestChannelTimes();
            this.timyusb.RequestChannelTimes();
        }

        private void OnBtnTestUsbTimerClick(object sender, EventArgs e)
        {
            using (TestUi testDialog = new TestUi(this.timyusb))
            {
                testDialog.ShowDialog();
            }
        }

        private void OnBtnTestTimingOutputClick(object sender, EventArgs e)
        {
            using (TimingTest testDialog = new TimingTest(this.idcam))
            {
                testDialog.ShowDialog();
            }
        }

        private void OnBtnAlgeClassementClick(object sender, EventArgs e)
        {
            this.timing.RequestClassementMemory();
            this.timyusb.RequestClassementMemory();
        }

        private void OnBtnTestTimerTotalClick(object sender, EventArgs e)
        {
            using (TimingTest testDialog = new TimingTest(this.timing))
            {
                testDialog.ShowDialog();
            }
        }

        private void OnBtnTestTimingSingleClick(object sender, EventArgs e)
        {
            this.timing.RequestClassementTotal();
            this.timyusb.RequestClassementTotal();
        }

        private void OnBtnTestTotalTimeClick(object sender, EventArgs e)
        {
            this.timing.RequestClassementRun();
            this.timyusb.RequestClassementRun();
        }

        private void OnBtnRecordingTestClick(object sender, EventArgs e)
        {
            string[] testLines = File.ReadAllLines(@"C:\MeOS.log");
            for (int i = 0; i < testLines.Length; i++)
            {
                string line = testLines[i];
                this.timing.OnDebugLineReceived(line);
            }
        }

        private void ButtonInstall_Click(object sender, EventArgs e)
        {
            var updateService = new SoftwareUpdate.SoftwareUpdateService(new SoftwareUpdate.SoftwareUpdateServiceSettings("https://softwareupdate.example/excelwriter/update.xml"));
            bool? result = updateService.CheckForUpdatesAndShowDialog();
            if(result == true)
            {
                Close();
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new AboutScreen("Contoso ExcelWriter", typeof(FormMain).Assembly, App.String("62"), "", true).ShowDialog();
        }

        private void MainForm_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (EditSettings settingsDialog = new EditSettings(settings))
            {
                settingsDialog.ShowDialog();
            }
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.contextMenuStripCommand = new ContextMenuStrip(this.components);
            this.sendCommandToolStripMenuItem = new ToolStripMenuItem();
            this.groupBoxExcel = new GroupBox();
            this.SheetSelector = new ComboBox();
            this.pictureBoxExcel = new PictureBox();
            this.SheetLabel = new Label();
            this.FileLabel = new Label();
            this.BrowseButton = new Button();
            this.FilePathTextBox = new TextBox();
            this.groupBoxBuffer = new GroupBox();
            this.lvBuffer = new ListView();
            this.columnHeaderBib = new ColumnHeader();
            this.columnHeaderChannel = new ColumnHeader();
            this.columnHeaderTime = new ColumnHeader();
            this.columnHeaderType = new ColumnHeader();
            this.openFileDialog1 = new OpenFileDialog();
            this.dataGridView1 = new DataGridView();
            this.groupBoxMappings = new GroupBox();
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.checkForUpdatesToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.tabControl1 = new TabControl();
            this.tabPageExcel = new TabPage();
            this.tabPageTiming = new TabPage();
            this.buttonTestDeviceOutput = new Button();
            this.buttonClassementTotal = new Button();
            this.buttonClassementRun = new Button();
            this.groupBoxIDCam = new GroupBox();
            this.textBoxTimingserverUri = new TextBox();
            this.labelTimingserverUri = new Label();
            this.labelIDCamState = new Label();
            this.buttonTestIDCam = new Button();
            this.labelIDCam = new Label();
            this.pictureBoxIDCam = new PictureBox();
            this.comboBoxIDCam = new ComboBox();
            this.buttonClassementMemory = new Button();
            this.buttonChannelTimes = new Button();
            this.groupBoxUsbTimer = new GroupBox();
            this.checkBoxUseCustomStartTime = new CheckBox();
            this.labelUsbTimerState = new Label();
            this.buttonTestUsbTimer = new Button();
            this.labelUsbTimer = new Label();
            this.pictureBoxUsbTimer = new PictureBox();
            this.comboBoxUsbTimer = new ComboBox();
            this.groupBoxTimer = new GroupBox();
            this.comboBoxTimer = new ComboBox();
            this.labelTimerState = new Label();
            this.buttonTestTimer = new Button();
            this.labelComPort = new Label();
            this.labelBaudrate = new Label();
            this.labelTimer = new Label();
            this.pictureBoxTimer = new PictureBox();
            this.comboBoxBaudrate = new ComboBox();
            this.comboBoxCom = new ComboBox();
            this.tabPageSettings = new TabPage();
            this.linkLabelSettings = new LinkLabel();
            this.linkLabelEditSettings = new LinkLabel();
            this.buttonResetSettings = new Button();
            this.checkBoxUseSystemTray = new CheckBox();
            this.groupBoxInteraction = new GroupBox();
            this.radioButtonSpeedInCurrrentCellSelection = new RadioButton();
            this.textBoxNumberRowsPassedEmptyBeforeAbortBibSearch = new TextBox();
            this.labelNumberRowsPassedEmptyBeforeAbortBibSearch = new Label();
            this.radioButtonRuntimeInCurrrentCellSelection = new RadioButton();
            this.checkBoxIncrementAllRows = new CheckBox();
            this.radioButtonChannelTimeToCurrentCellSelection = new RadioButton();
            this.radioButtonFindRowByBib = new RadioButton();
            this.radioButtonAdvanceRows = new RadioButton();
            this.groupBoxDefaultMappings = new GroupBox();
            this.buttonResetBibMappings = new Button();
            this.buttonApplyDefaultMappings = new Button();
            this.imageListTabs = new ImageList(this.components);
            this.toolTip1 = new ToolTip(this.components);
            this.contextMenuStripTray = new ContextMenuStrip(this.components);
            this.restoreToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.exitTrayToolStripMenuItem = new ToolStripMenuItem();
            this.statusStrip1 = new StatusStrip();
            this.statusLabelVersion = new ToolStripStatusLabel();
            this.notifyIcon1 = new NotifyIcon(this.components);
            this.contextMenuStripCommand.SuspendLayout();
            this.groupBoxExcel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxExcel)).BeginInit();
            this.groupBoxBuffer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.groupBoxMappings.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageExcel.SuspendLayout();
            this.tabPageTiming.SuspendLayout();
            this.groupBoxIDCam.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIDCam)).BeginInit();
            this.groupBoxUsbTimer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxUsbTimer)).BeginInit();
            this.groupBoxTimer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTimer)).BeginInit();
            this.tabPageSettings.SuspendLayout();
            this.groupBoxInteraction.SuspendLayout();
            this.groupBoxDefaultMappings.SuspendLayout();
            this.contextMenuStripTray.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();

            this.contextMenuStripCommand.ImageScalingSize = new Size(32, 32);
            this.contextMenuStripCommand.Items.AddRange(new ToolStripItem[] { this.sendCommandToolStripMenuItem });
            this.contextMenuStripCommand.Name = App.String("100");
            resources.ApplyResources(this.contextMenuStripCommand, App.String("100"));

            this.sendCommandToolStripMenuItem.Name = App.String("101");
            resources.ApplyResources(this.sendCommandToolStripMenuItem, App.String("101"));
            this.sendCommandToolStripMenuItem.Click += new EventHandler(this.OnSendCommandClick);

            this.groupBoxExcel.Controls.Add(this.SheetSelector);
            this.groupBoxExcel.Controls.Add(this.pictureBoxExcel);
            this.groupBoxExcel.Controls.Add(this.SheetLabel);
            this.groupBoxExcel.Controls.Add(this.FileLabel);
            this.groupBoxExcel.Controls.Add(this.BrowseButton);
            this.groupBoxExcel.Controls.Add(this.FilePathTextBox);
            resources.ApplyResources(this.groupBoxExcel, App.String("102"));
            this.groupBoxExcel.Name = App.String("102");
            this.groupBoxExcel.TabStop = false;

            this.SheetSelector.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.SheetSelector, App.String("103"));
            this.SheetSelector.Items.AddRange(new object[] { resources.GetString(App.String("104")) });
            this.SheetSelector.Name = App.String("103");
            this.SheetSelector.SelectedIndexChanged += new EventHandler(this.OnWorksheetSelected);

            resources.ApplyResources(this.pictureBoxExcel, App.String("105"));
            this.pictureBoxExcel.Name = App.String("105");
            this.pictureBoxExcel.TabStop = false;

            resources.ApplyResources(this.SheetLabel, App.String("106"));
            this.SheetLabel.Name = App.String("106");

            resources.ApplyResources(this.FileLabel, App.String("107"));
            this.FileLabel.Name = App.String("107");

            resources.ApplyResources(this.BrowseButton, App.String("108"));
            this.BrowseButton.Name = App.String("108");
            this.toolTip1.SetToolTip(this.BrowseButton, resources.GetString(App.String("109")));
            this.BrowseButton.Click += new EventHandler(this.OnButtonOpenExcelClick);

            resources.ApplyResources(this.FilePathTextBox, App.String("110"));
            this.FilePathTextBox.Name = App.String("110");
            this.toolTip1.SetToolTip(this.FilePathTextBox, resources.GetString(App.String("111")));

            resources.ApplyResources(this.groupBoxBuffer, App.String("112"));
            this.groupBoxBuffer.Controls.Add(this.lvBuffer);
            this.groupBoxBuffer.Name = App.String("112");
            this.groupBoxBuffer.TabStop = false;

            resources.ApplyResources(this.lvBuffer, App.String("113"));
            this.lvBuffer.Columns.AddRange(new ColumnHeader[] { this.columnHeaderBib, this.columnHeaderChannel, this.columnHeaderTime, this.columnHeaderType });
            this.lvBuffer.FullRowSelect = true;
            this.lvBuffer.GridLines = true;
            this.lvBuffer.Name = App.String("113");
            this.lvBuffer.ShowGroups = false;
            this.lvBuffer.ShowItemToolTips = true;
            this.lvBuffer.UseCompatibleStateImageBehavior = false;
            this.lvBuffer.View = View.Details;
            this.lvBuffer.DoubleClick += new EventHandler(this.OnBufferDoubleClick);

            resources.ApplyResources(this.columnHeaderBib, App.String("114"));
            resources.ApplyResources(this.columnHeaderChannel, App.String("115"));
            resources.ApplyResources(this.columnHeaderTime, App.String("116"));
            resources.ApplyResources(this.columnHeaderType, App.String("117"));

            this.openFileDialog1.CheckFileExists = false;
            this.openFileDialog1.FileName = App.String("118");
            resources.ApplyResources(this.openFileDialog1, App.String("119"));

            resources.ApplyResources(this.dataGridView1, App.String("120"));
            this.dataGridView1.BorderStyle = BorderStyle.Fixed3D;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Name = App.String("120");
            this.toolTip1.SetToolTip(this.dataGridView1, resources.GetString(App.String("121")));

            resources.ApplyResources(this.groupBoxMappings, App.String("122"));
            this.groupBoxMappings.Controls.Add(this.dataGridView1);
            this.groupBoxMappings.Name = App.String("122");
            this.groupBoxMappings.TabStop = false;

            this.menuStrip1.ImageScalingSize = new Size(32, 32);
            this.menuStrip1.Items.AddRange(new ToolStripItem[] { this.fileToolStripMenuItem, this.helpToolStripMenuItem });
            resources.ApplyResources(this.menuStrip1, App.String("123"));
            this.menuStrip1.Name = App.String("123");

            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.exitToolStripMenuItem });
            this.fileToolStripMenuItem.Name = App.String("124");
            resources.ApplyResources(this.fileToolStripMenuItem, App.String("124"));

            this.exitToolStripMenuItem.Name = App.String("125");
            resources.ApplyResources(this.exitToolStripMenuItem, App.String("125"));
            this.exitToolStripMenuItem.Click += new EventHandler(this.OnExitClick);

            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.checkForUpdatesToolStripMenuItem, this.aboutToolStripMenuItem });
            this.helpToolStripMenuItem.Name = App.String("126");
            resources.ApplyResources(this.helpToolStripMenuItem, App.String("126"));
            this.helpToolStripMenuItem.Click += new EventHandler(this.OnHelpClick);

            this.checkForUpdatesToolStripMenuItem.Name = App.String("127");
            resources.ApplyResources(this.checkForUpdatesToolStripMenuItem, App.String("127"));
            this.checkForUpdatesToolStripMenuItem.Click += new EventHandler(this.ButtonInstall_Click);

            this.aboutToolStripMenuItem.Name = App.String("128");
            resources.ApplyResources(this.aboutToolStripMenuItem, App.String("128"));
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);

            resources.ApplyResources(this.tabControl1, App.String("129"));
            this.tabControl1.Controls.Add(this.tabPageExcel);
            this.tabControl1.Controls.Add(this.tabPageTiming);
            this.tabControl1.Controls.Add(this.tabPageSettings);
            this.tabControl1.ImageList = this.imageListTabs;
            this.tabControl1.Name = App.String("129");
            this.tabControl1.SelectedIndex = 0;

            this.tabPageExcel.Controls.Add(this.groupBoxMappings);
            this.tabPageExcel.Controls.Add(this.groupBoxExcel);
            this.tabPageExcel.Controls.Add(this.groupBoxBuffer);
            resources.ApplyResources(this.tabPageExcel, App.String("130"));
            this.tabPageExcel.Name = App.String("130");
            this.tabPageExcel.UseVisualStyleBackColor = true;

            this.tabPageTiming.Controls.Add(this.buttonTestDeviceOutput);
            this.tabPageTiming.Controls.Add(this.buttonClassementTotal);
            this.tabPageTiming.Controls.Add(this.buttonClassementRun);
            this.tabPageTiming.Controls.Add(this.groupBoxIDCam);
            this.tabPageTiming.Controls.Add(this.buttonClassementMemory);
            this.tabPageTiming.Controls.Add(this.buttonChannelTimes);
            this.tabPageTiming.Controls.Add(this.groupBoxUsbTimer);
            this.tabPageTiming.Controls.Add(this.groupBoxTimer);
            resources.ApplyResources(this.tabPageTiming, App.String("131"));
            this.tabPageTiming.Name = App.String("131");
            this.tabPageTiming.UseVisualStyleBackColor = true;

            resources.ApplyResources(this.buttonTestDeviceOutput, App.String("132"));
            this.buttonTestDeviceOutput.Name = App.String("132");
            this.buttonTestDeviceOutput.UseVisualStyleBackColor = true;
            this.buttonTestDeviceOutput.Click += new EventHandler(this.OnBtnRecordingTestClick);

            resources.ApplyResources(this.buttonClassementTotal, App.String("133"));
            this.buttonClassementTotal.Name = App.String("133");
            this.buttonClassementTotal.UseVisualStyleBackColor = true;
            this.buttonClassementTotal.Click += new EventHandler(this.OnBtnTestTimingSingleClick);

            resources.ApplyResources(this.buttonClassementRun, App.String("134"));
            this.buttonClassementRun.Name = App.String("134");
            this.buttonClassementRun.UseVisualStyleBackColor = true;
            this.buttonClassementRun.Click += new EventHandler(this.OnBtnTestTotalTimeClick);

            this.groupBoxIDCam.Controls.Add(this.textBoxTimingserverUri);
            this.groupBoxIDCam.Controls.Add(this.labelTimingserverUri);
            this.groupBoxIDCam.Controls.Add(this.labelIDCamState);
            this.groupBoxIDCam.Controls.Add(this.buttonTestIDCam);
            this.groupBoxIDCam.Controls.Add(this.labelIDCam);
            this.groupBoxIDCam.Controls.Add(this.pictureBoxIDCam);
            this.groupBoxIDCam.Controls.Add(this.comboBoxIDCam);
            resources.ApplyResources(this.groupBoxIDCam, App.String("135"));
            this.groupBoxIDCam.Name = App.String("135");
            this.groupBoxIDCam.TabStop = false;

            resources.ApplyResources(this.textBoxTimingserverUri, App.String("136"));
            this.textBoxTimingserverUri.Name = App.String("136");

            resources.ApplyResources(this.labelTimingserverUri, App.String("137"));
            this.labelTimingserverUri.Name = App.String("137");

            resources.ApplyResources(this.labelIDCamState, App.String("138"));
            this.labelIDCamState.Name = App.String("138");

            resources.ApplyResources(this.buttonTestIDCam, App.String("139"));
            this.buttonTestIDCam.Name = App.String("139");
            this.buttonTestIDCam.UseVisualStyleBackColor = true;
            this.buttonTestIDCam.Click += new EventHandler(this.OnBtnTestTimingOutputClick);

            resources.ApplyResources(this.labelIDCam, App.String("140"));
            this.labelIDCam.Name = App.String("140");

            resources.ApplyResources(this.pictureBoxIDCam, App.String("141"));
            this.pictureBoxIDCam.Name = App.String("141");
            this.pictureBoxIDCam.TabStop = false;

            this.comboBoxIDCam.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxIDCam.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxIDCam, App.String("142"));
            this.comboBoxIDCam.Name = App.String("142");
            this.toolTip1.SetToolTip(this.comboBoxIDCam, resources.GetString(App.String("143")));

            resources.ApplyResources(this.buttonClassementMemory, App.String("144"));
            this.buttonClassementMemory.Name = App.String("144");
            this.buttonClassementMemory.UseVisualStyleBackColor = true;
            this.buttonClassementMemory.Click += new EventHandler(this.OnBtnAlgeClassementClick);

            resources.ApplyResources(this.buttonChannelTimes, App.String("145"));
            this.buttonChannelTimes.Name = App.String("145");
            this.buttonChannelTimes.UseVisualStyleBackColor = true;
            this.buttonChannelTimes.Click += new EventHandler(this.OnBtnTestTimingContinuousClick);

            this.groupBoxUsbTimer.Controls.Add(this.checkBoxUseCustomStartTime);
            this.groupBoxUsbTimer.Controls.Add(this.labelUsbTimerState);
            this.groupBoxUsbTimer.Controls.Add(this.buttonTestUsbTimer);
            this.groupBoxUsbTimer.Controls.Add(this.labelUsbTimer);
            this.groupBoxUsbTimer.Controls.Add(this.pictureBoxUsbTimer);
            this.groupBoxUsbTimer.Controls.Add(this.comboBoxUsbTimer);
            resources.ApplyResources(this.groupBoxUsbTimer, App.String("146"));
            this.groupBoxUsbTimer.Name = App.String("146");
            this.groupBoxUsbTimer.TabStop = false;

            resources.ApplyResources(this.checkBoxUseCustomStartTime, App.String("147"));
            this.checkBoxUseCustomStartTime.Name = App.String("147");
            this.checkBoxUseCustomStartTime.UseVisualStyleBackColor = true;
            this.checkBoxUseCustomStartTime.CheckedChanged += new EventHandler(this.OnSettingsChanged);

            resources.ApplyResources(this.labelUsbTimerState, App.String("148"));
            this.labelUsbTimerState.Name = App.String("148");

            resources.ApplyResources(this.buttonTestUsbTimer, App.String("149"));
            this.buttonTestUsbTimer.Name = App.String("149");
            this.buttonTestUsbTimer.UseVisualStyleBackColor = true;
            this.buttonTestUsbTimer.Click += new EventHandler(this.OnBtnTestUsbTimerClick);

            resources.ApplyResources(this.labelUsbTimer, App.String("150"));
            this.labelUsbTimer.Name = App.String("150");

            resources.ApplyResources(this.pictureBoxUsbTimer, App.String("151"));
            this.pictureBoxUsbTimer.Name = App.String("151");
            this.pictureBoxUsbTimer.TabStop = false;

            this.comboBoxUsbTimer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxUsbTimer.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxUsbTimer, App.String("152"));
            this.comboBoxUsbTimer.Name = App.String("152");
            this.toolTip1.SetToolTip(this.comboBoxUsbTimer, resources.GetString(App.String("153")));
            this.comboBoxUsbTimer.SelectedIndexChanged += new EventHandler(this.OnUsbTimerDeviceChanged);

            this.groupBoxTimer.Controls.Add(this.comboBoxTimer);
            this.groupBoxTimer.Controls.Add(this.labelTimerState);
            this.groupBoxTimer.Controls.Add(this.buttonTestTimer);
            this.groupBoxTimer.Controls.Add(this.labelComPort);
            this.groupBoxTimer.Controls.Add(this.labelBaudrate);
            this.groupBoxTimer.Controls.Add(this.labelTimer);
            this.groupBoxTimer.Controls.Add(this.pictureBoxTimer);
            this.groupBoxTimer.Controls.Add(this.comboBoxBaudrate);
            this.groupBoxTimer.Controls.Add(this.comboBoxCom);
            resources.ApplyResources(this.groupBoxTimer, App.String("154"));
            this.groupBoxTimer.Name = App.String("154");
            this.groupBoxTimer.TabStop = false;

            this.comboBoxTimer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxTimer.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxTimer, App.String("155"));
            this.comboBoxTimer.Name = App.String("155");
            this.toolTip1.SetToolTip(this.comboBoxTimer, resources.GetString(App.String("156")));
            this.comboBoxTimer.SelectedIndexChanged += new EventHandler(this.OnTimerDeviceChanged);

            resources.ApplyResources(this.labelTimerState, App.String("157"));
            this.labelTimerState.Name = App.String("157");

            resources.ApplyResources(this.buttonTestTimer, App.String("158"));
            this.buttonTestTimer.Name = App.String("158");
            this.buttonTestTimer.UseVisualStyleBackColor = true;
            this.buttonTestTimer.Click += new EventHandler(this.OnBtnTestTimerTotalClick);

            resources.ApplyResources(this.labelComPort, App.String("159"));
            this.labelComPort.Name = App.String("159");

            resources.ApplyResources(this.labelBaudrate, App.String("160"));
            this.labelBaudrate.Name = App.String("160");

            resources.ApplyResources(this.labelTimer, App.String("161"));
            this.labelTimer.Name = App.String("161");

            resources.ApplyResources(this.pictureBoxTimer, App.String("162"));
            this.pictureBoxTimer.Name = App.String("162");
            this.pictureBoxTimer.TabStop = false;

            this.comboBoxBaudrate.FormattingEnabled = true;
            this.comboBoxBaudrate.Items.AddRange(new object[] {
                resources.GetString(App.String("163")),
                resources.GetString(App.String("164")),
                resources.GetString(App.String("165")),
                resources.GetString(App.String("166")),
                resources.GetString(App.String("167")),
                resources.GetString(App.String("168"))});
            resources.ApplyResources(this.comboBoxBaudrate, App.String("169"));
            this.comboBoxBaudrate.Name = App.String("169");
            this.toolTip1.SetToolTip(this.comboBoxBaudrate, resources.GetString(App.String("170")));
            this.comboBoxBaudrate.SelectedIndexChanged += new EventHandler(this.OnBaudrateChanged);

            this.comboBoxCom.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxCom, App.String("171"));
            this.comboBoxCom.Name = App.String("171");
            this.toolTip1.SetToolTip(this.comboBoxCom, resources.GetString(App.String("172")));
            this.comboBoxCom.SelectedIndexChanged += new EventHandler(this.OnComPortChanged);

            this.tabPageSettings.Controls.Add(this.linkLabelSettings);
            this.tabPageSettings.Controls.Add(this.linkLabelEditSettings);
            this.tabPageSettings.Controls.Add(this.buttonResetSettings);
            this.tabPageSettings.Controls.Add(this.checkBoxUseSystemTray);
            this.tabPageSettings.Controls.Add(this.groupBoxInteraction);
            this.tabPageSettings.Controls.Add(this.groupBoxDefaultMappings);
            resources.ApplyResources(this.tabPageSettings, App.String("173"));
            this.tabPageSettings.Name = App.String("173");
            this.tabPageSettings.UseVisualStyleBackColor = true;

            resources.ApplyResources(this.linkLabelSettings, App.String("174"));
            this.linkLabelSettings.Name = App.String("174");
            this.linkLabelSettings.TabStop = true;
            this.linkLabelSettings.LinkClicked += new LinkLabelLinkClickedEventHandler(this.MainForm_LinkClicked);

            resources.ApplyResources(this.linkLabelEditSettings, App.String("175"));
            this.linkLabelEditSettings.Name = App.String("175");
            this.linkLabelEditSettings.TabStop = true;
            this.linkLabelEditSettings.LinkClicked += new LinkLabelLinkClickedEventHandler(this.DataGridViewLinkClicked);

            resources.ApplyResources(this.buttonResetSettings, App.String("176"));
            this.buttonResetSettings.Name = App.String("176");
            this.buttonResetSettings.UseVisualStyleBackColor = true;
            this.buttonResetSettings.Click += new EventHandler(this.radioButtonsReset);

            resources.ApplyResources(this.checkBoxUseSystemTray, App.String("177"));
            this.checkBoxUseSystemTray.Name = App.String("177");
            this.checkBoxUseSystemTray.UseVisualStyleBackColor = true;
            this.checkBoxUseSystemTray.CheckedChanged += new EventHandler(this.OnSystrayChecked);

            this.groupBoxInteraction.Controls.Add(this.radioButtonSpeedInCurrrentCellSelection);
            this.groupBoxInteraction.Controls.Add(this.textBoxNumberRowsPassedEmptyBeforeAbortBibSearch);
            this.groupBoxInteraction.Controls.Add(this.labelNumberRowsPassedEmptyBeforeAbortBibSearch);
            this.groupBoxInteraction.Controls.Add(this.radioButtonRuntimeInCurrrentCellSelection);
            this.groupBoxInteraction.Controls.Add(this.checkBoxIncrementAllRows);
            this.groupBoxInteraction.Controls.Add(this.radioButtonChannelTimeToCurrentCellSelection);
            this.groupBoxInteraction.Controls.Add(this.radioButtonFindRowByBib);
            this.groupBoxInteraction.Controls.Add(this.radioButtonAdvanceRows);
            resources.ApplyResources(this.groupBoxInteraction, App.String("178"));
            this.groupBoxInteraction.Name = App.String("178");
            this.groupBoxInteraction.TabStop = false;

            resources.ApplyResources(this.radioButtonSpeedInCurrrentCellSelection, App.String("179"));
            this.radioButtonSpeedInCurrrentCellSelection.Name = App.String("179");
            this.radioButtonSpeedInCurrrentCellSelection.UseVisualStyleBackColor = true;
            this.radioButtonSpeedInCurrrentCellSelection.CheckedChanged += new EventHandler(this.OnSpeedInCurrentSelection);

            resources.ApplyResources(this.textBoxNumberRowsPassedEmptyBeforeAbortBibSearch, App.String("180"));
            this.textBoxNumberRowsPassedEmptyBeforeAbortBibSearch.Name = App.String("180");
            this.textBoxNumberRowsPassedEmptyBeforeAbortBibSearch.Leave += new EventHandler(this.OnNumberRowsPassedEmptyLeave);

            resources.ApplyResources(this.labelNumberRowsPassedEmptyBeforeAbortBibSearch, App.String("181"));
            this.labelNumberRowsPassedEmptyBeforeAbortBibSearch.Name = App.String("181");

            resources.ApplyResources(this.radioButtonRuntimeInCurrrentCellSelection, App.String("182"));
            this.radioButtonRuntimeInCurrrentCellSelection.Name = App.String("182");
            this.radioButtonRuntimeInCurrrentCellSelection.UseVisualStyleBackColor = true;
            this.radioButtonRuntimeInCurrrentCellSelection.CheckedChanged += new EventHandler(this.onRuntimeInCurrentSelection);

            resources.ApplyResources(this.checkBoxIncrementAllRows, App.String("183"));
            this.checkBoxIncrementAllRows.Name = App.String("183");
            this.checkBoxIncrementAllRows.UseVisualStyleBackColor = true;
            this.checkBoxIncrementAllRows.CheckedChanged += new EventHandler(this.OnCheckBoxIncrementAllRowsCheckedChanged);

            resources.ApplyResources(this.radioButtonChannelTimeToCurrentCellSelection, App.String("184"));
            this.radioButtonChannelTimeToCurrentCellSelection.Name = App.String("184");
            this.radioButtonChannelTimeToCurrentCellSelection.UseVisualStyleBackColor = true;
            this.radioButtonChannelTimeToCurrentCellSelection.CheckedChanged += new EventHandler(this.OnChannelToCurrentCellSelection);

            resources.ApplyResources(this.radioButtonFindRowByBib, App.String("185"));
            this.radioButtonFindRowByBib.Name = App.String("185");
            this.radioButtonFindRowByBib.UseVisualStyleBackColor = true;
            this.radioButtonFindRowByBib.CheckedChanged += new EventHandler(this.OnBibMappingModeChanged);

            resources.ApplyResources(this.radioButtonAdvanceRows, App.String("186"));
            this.radioButtonAdvanceRows.Checked = true;
            this.radioButtonAdvanceRows.Name = App.String("186");
            this.radioButtonAdvanceRows.TabStop = true;
            this.radioButtonAdvanceRows.UseVisualStyleBackColor = true;
            this.radioButtonAdvanceRows.CheckedChanged += new EventHandler(this.OnInteractionChanged);

            this.groupBoxDefaultMappings.Controls.Add(this.buttonResetBibMappings);
            this.groupBoxDefaultMappings.Controls.Add(this.buttonApplyDefaultMappings);
            resources.ApplyResources(this.groupBoxDefaultMappings, App.String("187"));
            this.groupBoxDefaultMappings.Name = App.String("187");
            this.groupBoxDefaultMappings.TabStop = false;

            resources.ApplyResources(this.buttonResetBibMappings, App.String("188"));
            this.buttonResetBibMappings.Name = App.String("188");
            this.buttonResetBibMappings.UseVisualStyleBackColor = true;
            this.buttonResetBibMappings.Click += new EventHandler(this.OnResetCellMappinsgToDefault);

            resources.ApplyResources(this.buttonApplyDefaultMappings, App.String("189"));
            this.buttonApplyDefaultMappings.Name = App.String("189");
            this.buttonApplyDefaultMappings.UseVisualStyleBackColor = true;
            this.buttonApplyDefaultMappings.Click += new EventHandler(this.ApplyDefaultCellMappings);

            this.imageListTabs.ImageStream = ((ImageListStreamer)(resources.GetObject(App.String("190"))));
            this.imageListTabs.TransparentColor = Color.Transparent;
            this.imageListTabs.Images.SetKeyName(0, App.String("191"));
            this.imageListTabs.Images.SetKeyName(1, App.String("192"));
            this.imageListTabs.Images.SetKeyName(2, App.String("193"));

            this.toolTip1.IsBalloon = true;

            this.contextMenuStripTray.ImageScalingSize = new Size(32, 32);
            this.contextMenuStripTray.Items.AddRange(new ToolStripItem[] { this.restoreToolStripMenuItem, this.toolStripSeparator1, this.exitTrayToolStripMenuItem });
            this.contextMenuStripTray.Name = App.String("194");
            resources.ApplyResources(this.contextMenuStripTray, App.String("194"));

            this.restoreToolStripMenuItem.Name = App.String("195");
            resources.ApplyResources(this.restoreToolStripMenuItem, App.String("195"));
            this.restoreToolStripMenuItem.Click += new EventHandler(this.OnTrayRestoreClick);

            this.toolStripSeparator1.Name = App.String("196");
            resources.ApplyResources(this.toolStripSeparator1, App.String("196"));

            this.exitTrayToolStripMenuItem.Name = App.String("197");
            resources.ApplyResources(this.exitTrayToolStripMenuItem, App.String("197"));
            this.exitTrayToolStripMenuItem.Click += new EventHandler(this.OnTrayExitClick);

            this.statusStrip1.ImageScalingSize = new Size(32, 32);
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.statusLabelVersion });
            resources.ApplyResources(this.statusStrip1, App.String("198"));
            this.statusStrip1.Name = App.String("198");
            this.statusStrip1.RenderMode = ToolStripRenderMode.Professional;

            this.statusLabelVersion.Name = App.String("199");
            resources.ApplyResources(this.statusLabelVersion, App.String("199"));

            this.notifyIcon1.ContextMenuStrip = this.contextMenuStripTray;
            resources.ApplyResources(this.notifyIcon1, App.String("200"));
            this.notifyIcon1.MouseDoubleClick += new MouseEventHandler(this.OnNotifyIconDoubleClick);

            resources.ApplyResources(this, App.String("201"));
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = App.String("202");
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.Load += new EventHandler(this.OnFormLoad);
            this.Resize += new EventHandler(this.OnUseSystemTray);
            this.contextMenuStripCommand.ResumeLayout(false);
            this.groupBoxExcel.ResumeLayout(false);
            this.groupBoxExcel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxExcel)).EndInit();
            this.groupBoxBuffer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.groupBoxMappings.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPageExcel.ResumeLayout(false);
            this.tabPageTiming.ResumeLayout(false);
            this.groupBoxIDCam.ResumeLayout(false);
            this.groupBoxIDCam.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIDCam)).EndInit();
            this.groupBoxUsbTimer.ResumeLayout(false);
            this.groupBoxUsbTimer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxUsbTimer)).EndInit();
            this.groupBoxTimer.ResumeLayout(false);
            this.groupBoxTimer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTimer)).EndInit();
            this.tabPageSettings.ResumeLayout(false);
            this.tabPageSettings.PerformLayout();
            this.groupBoxInteraction.ResumeLayout(false);
            this.groupBoxInteraction.PerformLayout();
            this.groupBoxDefaultMappings.ResumeLayout(false);
            this.contextMenuStripTray.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}

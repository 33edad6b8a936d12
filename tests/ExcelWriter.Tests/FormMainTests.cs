using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaroCommunication.Tests;
using ExcelWriter;
using Xunit;

namespace ExcelWriter.Tests
{
    /// <summary>
    /// Drives ExcelWriter's main window as a user would. The timer is a pseudo-terminal or a TCP
    /// peer on 127.0.0.1, the IDCam timing server a listener on 127.0.0.1; Excel itself is not here.
    /// </summary>
    public class FormMainTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ExcelWriter.Tests." + Guid.NewGuid().ToString("N"));
        private readonly TcpListener idcamServer = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> dialogs = new List<string>();
        private FormMain form;

        public FormMainTests()
        {
            Directory.CreateDirectory(folder);
            idcamServer.Start();
        }

        public void Dispose()
        {
            if (form != null)
            {
                Close();
            }
            idcamServer.Stop();
            Directory.Delete(folder, true);
        }

        /// <summary>Settings as a fresh settings file gives them, the IDCam pointed at this machine.</summary>
        private Settings NewSettings()
        {
            var settings = new Settings();
            settings.TimyUsbSettings.Enabled = false;
            settings.IDCamSettings.TcpClientSettings.RemotePort = ((IPEndPoint)idcamServer.LocalEndpoint).Port;
            settings.IDCamSettings.Device = Devices.Alge_Timy_PCTimer;
            return settings;
        }

        private void Open(Settings settings)
        {
            Program.CurrentSettings = settings;
            form = new FormMain();
            form.Show();
            Application.DoEvents();
        }

        private void Close()
        {
            foreach (string port in new[] { "timing", "timing2", "idcam" })
                Field<Communication>(port).Disconnect();
            Field<evdaro.Communication.Timing.Usb.AlgeTimy>("timyusb").Stop();
            form.Close();
            form = null;
        }

        private T Field<T>(string name) => (T)typeof(FormMain).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private void Call(string method, params object[] args) => typeof(FormMain).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);

        private static void Pump(Func<bool> done, int milliseconds = 10000)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(done(), "timed out");
        }

        /// <summary>
        /// Runs an action that opens modal windows; each one is noted (type and title) and closed.
        /// </summary>
        private void WithDialogs(Action action)
        {
            var timer = new Timer { Interval = 300 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Modal).ToList())
                {
                    dialogs.Add(open.GetType().Name + ": " + open.Text);
                    open.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
        }

        private string[] Buffer => Field<ListView>("lvBuffer").Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();

        [Fact]
        public void TheTimerTabConnectsThePortAndItsLinesReachTheBufferList()
        {
            using (var pty = new PseudoTerminal())
            {
                var settings = NewSettings();
                settings.TimingSettings.Device = Devices.Alge_Tdc_8000;
                Open(settings);
                Field<TabControl>("tabControl1").SelectedIndex = 1;
                // Device, port and baud rate chosen in the Timing tab are applied; the timer reconnects.
                var device = Field<ComboBox>("comboBoxTimer");
                device.SelectedItem = device.Items.Cast<TimingDevice>().Single(d => d.Device == Devices.Alge_Timy_PCTimer);
                Field<ComboBox>("comboBoxBaudrate").SelectedItem = "19200";
                var com = Field<ComboBox>("comboBoxCom");
                com.SelectedIndex = com.Items.Add(pty.SlaveName);
                var timer = Program.CurrentSettings.TimingSettings;
                Assert.Equal(new object[] { Devices.Alge_Timy_PCTimer, pty.SlaveName, 19200 }, new object[] { timer.Device, timer.SerialSettings.Port, timer.SerialSettings.Baudrate });
                Pump(() => Field<Label>("labelTimerState").BackColor == System.Drawing.Color.LightGreen);
                Assert.StartsWith("Alge_Timy_PCTimer @ Serial " + pty.SlaveName + ",19200", Field<Label>("labelTimerState").Text);

                pty.Write(" 0007 C3  10:00:00.1234\r");
                Pump(() => Buffer.Length == 1);
                Assert.Equal("7|C3|10:00:00.1234|Regular", Buffer[0]);
            }
        }

        [Fact]
        public void ATimerImpulseIsQueuedForItsMappingsRowAndTheRowAdvances()
        {
            using (var pty = new PseudoTerminal())
            {
                var settings = NewSettings();
                settings.TimingSettings.Device = Devices.Alge_Timy_PCTimer;
                settings.TimingSettings.SerialSettings.Port = pty.SlaveName;
                Open(settings);
                Pump(() => Field<Label>("labelTimerState").BackColor == System.Drawing.Color.LightGreen);
                // A workbook is open; Excel is not here, so the queued cells stay in the queue.
                typeof(FormMain).GetField("excelApplication", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, new object());
                var queue = Field<System.Collections.Concurrent.ConcurrentQueue<object>>("commandQueue");

                pty.Write(" 0007 C3  10:00:00.1234\r");
                DataRow c3 = Program.CurrentSettings.Mappings.Rows[3];
                Pump(() => (int)c3[4] == 2);
                Assert.Equal(new[] { "K1 C3", "J1 7", "L1 10:00:00.123" }, queue.Cast<ExcelCell>().Select(c => c.Formula + c.Row + " " + c.Value));
                while (queue.TryDequeue(out _)) { }

                // A row whose next row is cleared in the grid writes nothing, and advancing all rows passes it by.
                c3[4] = DBNull.Value;
                Field<CheckBox>("checkBoxIncrementAllRows").Checked = true;
                Call("ProcessCurrentCell", "C3", 7, 1.5m);
                Assert.Empty(queue);
                Call("ProcessCurrentCell", "C1", 7, 1.5m);
                Assert.Equal(new object[] { 2, DBNull.Value }, new[] { Program.CurrentSettings.Mappings.Rows[1][4], c3[4] });
                while (queue.TryDequeue(out _)) { }
            }
        }

        [Fact]
        public void ARunTimeFromTheIDCamServerReachesTheBufferList()
        {
            var settings = NewSettings();
            settings.IDCamSettings.Device = Devices.Alge_Timy_Stopwatch;
            Open(settings);
            var accept = idcamServer.AcceptTcpClientAsync();
            Pump(() => accept.IsCompleted);
            using (var idcam = accept.Result)
            {
                Pump(() => Field<Label>("labelIDCamState").BackColor == System.Drawing.Color.LightGreen);
                byte[] line = Encoding.ASCII.GetBytes(" 0012 t       1:23.4500\r");
                idcam.GetStream().Write(line, 0, line.Length);
                Pump(() => Buffer.Length == 1);
                Assert.Equal("12|C1|1:23.4500|66", Buffer[0]);

                // A double click on a buffered time copies it.
                var buffer = Field<ListView>("lvBuffer");
                buffer.Items[0].Selected = true;
                Call("OnBufferDoubleClick", buffer, EventArgs.Empty);
                Assert.Equal("1:23.4500", Clipboard.GetText());
            }
        }

        [Fact]
        public void RequestButtonsSendTheirCommandsToTheTimerAndTheTimy()
        {
            using (var pty = new PseudoTerminal())
            {
                var settings = NewSettings();
                settings.TimingSettings.Device = Devices.Alge_Timy_Stopwatch;
                settings.TimingSettings.SerialSettings.Port = pty.SlaveName;
                settings.TimyUsbSettings.Enabled = true;
                var timy = Alge.TimyUsbDevice.Attach(1);
                try
                {
                    Open(settings);
                    Pump(() => Field<Label>("labelTimerState").BackColor == System.Drawing.Color.LightGreen);
                    Field<TabControl>("tabControl1").SelectedIndex = 1;
                    foreach (string button in new[] { "buttonChannelTimes", "buttonClassementMemory", "buttonClassementTotal", "buttonClassementRun" })
                        Field<Button>(button).PerformClick();
                    Assert.Equal("xf\r#P\r#P\r#P\r", pty.ReadUntil("\r#P\r#P\r#P\r"));
                    Assert.Equal(new[] { "NWOCT", "NT", "NTOT", "NLAP" }, timy.Received);
                }
                finally
                {
                    timy.Detach();
                }
            }
        }
        [Fact]
        public void TheTimyUsbGroupStartsAndStopsTheTimy()
        {
            var settings = NewSettings();
            settings.TimyUsbSettings.Enabled = true;
            settings.ShowNotificationOnEveryImpulse = true;
            var timy = Alge.TimyUsbDevice.Attach(2);
            try
            {
                Open(settings);
                var state = Field<Label>("labelUsbTimerState");
                Assert.Equal("1 Timy connected", state.Text);
                timy.SendLine(" 0012 t       1:23.4500");
                Pump(() => Buffer.Length == 1);
                Assert.Equal("12|C1|1:23.4500|66", Buffer[0]);

                Field<TabControl>("tabControl1").SelectedIndex = 1;
                var enabled = Field<CheckBox>("checkBoxUseCustomStartTime");
                enabled.Checked = false;
                Assert.Equal(new object[] { false, "Timy USB off", System.Drawing.Color.Salmon }, new object[] { Program.CurrentSettings.TimyUsbSettings.Enabled, state.Text, state.BackColor });
                timy.SendLine(" 0013 t       1:24.4500");
                enabled.Checked = true;
                Assert.Equal("1 Timy connected", state.Text);
                Assert.Single(Buffer);

                var program = Field<ComboBox>("comboBoxUsbTimer");
                program.SelectedItem = program.Items.Cast<TimingDevice>().Single(d => d.Device == Devices.Alge_Timy_Backup);
                Assert.Equal(TimyDevices.Alge_Timy_Backup, Program.CurrentSettings.TimyUsbSettings.Program);
            }
            finally
            {
                timy.Detach();
            }
        }

        [Fact]
        public void DefaultMappingsBibMappingsAndTheSettingsReset()
        {
            Open(NewSettings());
            var mappings = Program.CurrentSettings.Mappings;
            // A new settings file gets the default mappings: C0 to C8 across the columns A to AA.
            Assert.Equal(9, mappings.Rows.Count);
            Assert.Equal(new object[] { "C8", "Y", "Z", "AA", 1, DBNull.Value }, mappings.Rows[8].ItemArray);

            Field<TabControl>("tabControl1").SelectedIndex = 2;
            Field<Button>("buttonResetBibMappings").PerformClick();
            Assert.Equal(new[] { "Time|C||C", "C0|C||C0Runtime", "C1|C||C1Runtime" }, mappings.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Take(4))));
            Assert.Equal(Settings.enumInteraction.FindRowByBib, Program.CurrentSettings.Interaction);
            var grid = Field<DataGridView>("dataGridView1");
            Assert.Equal(new[] { "First row", "Column step" }, new[] { grid.Columns[4].HeaderText, grid.Columns[5].HeaderText });

            Field<Button>("buttonApplyDefaultMappings").PerformClick();
            Assert.Equal(9, mappings.Rows.Count);

            // The reset puts back the bib mappings, advancing rows and no tray.
            Field<CheckBox>("checkBoxUseSystemTray").Checked = true;
            WithDialogs(() => Field<Button>("buttonResetSettings").PerformClick());
            Assert.Single(dialogs);
            Assert.Equal(3, mappings.Rows.Count);
            Assert.Equal(Settings.enumInteraction.AdvanceRows, Program.CurrentSettings.Interaction);
            Assert.True(Field<RadioButton>("radioButtonAdvanceRows").Checked);
            Assert.False(Field<CheckBox>("checkBoxUseSystemTray").Checked || Program.CurrentSettings.UseSystemTray);
            Assert.Equal("Next row", grid.Columns[4].HeaderText);
        }

        [Fact]
        public void TheInteractionModeAndItsOptions()
        {
            Open(NewSettings());
            Field<TabControl>("tabControl1").SelectedIndex = 2;
            Field<RadioButton>("radioButtonChannelTimeToCurrentCellSelection").Checked = true;
            Assert.Equal(Settings.enumInteraction.ChannelToCurrentSelection, Program.CurrentSettings.Interaction);
            // The current-cell modes need no mappings, and only advancing rows may advance them all.
            Assert.False(Field<GroupBox>("groupBoxMappings").Enabled || Field<CheckBox>("checkBoxIncrementAllRows").Enabled);
            Field<RadioButton>("radioButtonRuntimeInCurrrentCellSelection").Checked = true;
            Assert.Equal(Settings.enumInteraction.RuntimeToCurrentSelection, Program.CurrentSettings.Interaction);
            Field<RadioButton>("radioButtonSpeedInCurrrentCellSelection").Checked = true;
            Assert.Equal(Settings.enumInteraction.SpeedToCurrentSelection, Program.CurrentSettings.Interaction);
            Field<RadioButton>("radioButtonFindRowByBib").Checked = true;
            Assert.Equal(Settings.enumInteraction.FindRowByBib, Program.CurrentSettings.Interaction);
            Assert.True(Field<GroupBox>("groupBoxMappings").Enabled);
            Field<RadioButton>("radioButtonAdvanceRows").Checked = true;
            Assert.Equal(Settings.enumInteraction.AdvanceRows, Program.CurrentSettings.Interaction);
            Field<CheckBox>("checkBoxIncrementAllRows").Checked = true;
            Assert.True(Program.CurrentSettings.IncrementAllRows);

            // At least one empty row ends the bib search.
            var rows = Field<TextBox>("textBoxNumberRowsPassedEmptyBeforeAbortBibSearch");
            foreach (var entry in new[] { "12|12", "0|1", "x|1" })
            {
                rows.Text = entry.Split('|')[0];
                Call("OnNumberRowsPassedEmptyLeave", rows, EventArgs.Empty);
                Assert.Equal(entry.Split('|')[1], rows.Text);
                Assert.Equal(int.Parse(entry.Split('|')[1]), Program.CurrentSettings.NumberRowsPassedEmptyBeforeAbortBibSearch);
            }
        }

        [Fact]
        public void TheTestWindowsTheSettingsEditorAndTheHelpMenu()
        {
            Open(NewSettings());
            Field<TabControl>("tabControl1").SelectedIndex = 1;
            foreach (string button in new[] { "buttonTestTimer", "buttonTestUsbTimer", "buttonTestIDCam" })
                WithDialogs(() => Field<Button>(button).PerformClick());
            Field<TabControl>("tabControl1").SelectedIndex = 2;
            WithDialogs(() => Call("MainForm_LinkClicked", null, null));
            WithDialogs(() => Field<ToolStripMenuItem>("checkForUpdatesToolStripMenuItem").PerformClick());
            WithDialogs(() => Field<ToolStripMenuItem>("aboutToolStripMenuItem").PerformClick());
            Assert.Equal(new[] { "TimingTest", "TestUi", "TimingTest", "EditSettings", "MessageBoxForm", "AboutScreen" }, dialogs.Select(d => d.Split(':')[0]));
            Assert.Contains("Contoso ExcelWriter", dialogs.Last());
            Assert.True(form.Visible);
        }

        [Fact]
        public void StartsWithTheSettingsFileRestoresTheWindowAndSavesOnExit()
        {
            string file = Path.Combine(folder, "settings.xml");
            var settings = NewSettings();
            settings.FormsPosition.Rectangle = new System.Drawing.Rectangle(40, 30, 700, 580);
            Settings.SaveSettings(file, settings);

            System.Drawing.Point location = System.Drawing.Point.Empty;
            var timer = new Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                form = Application.OpenForms.OfType<FormMain>().Single();
                location = form.Location;
                Field<RadioButton>("radioButtonFindRowByBib").Checked = true;
                Field<CheckBox>("checkBoxUseSystemTray").Checked = true;
                Field<TextBox>("textBoxTimingserverUri").Text = "localhost";
                foreach (string port in new[] { "timing", "timing2", "idcam" })
                    Field<Communication>(port).Disconnect();
                // Exit from the tray icon's menu.
                Field<ToolStripMenuItem>("exitTrayToolStripMenuItem").PerformClick();
                form = null;
            };
            timer.Start();
            typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new[] { file } });
            timer.Dispose();

            Assert.Equal(new System.Drawing.Point(40, 30), location);
            var saved = Settings.LoadSettings(file);
            Assert.Equal(Settings.enumInteraction.FindRowByBib, saved.Interaction);
            Assert.True(saved.UseSystemTray);
            Assert.Equal(9, saved.Mappings.Rows.Count);
            Assert.Equal("localhost:" + settings.IDCamSettings.TcpClientSettings.RemotePort, saved.IDCamSettings.TcpClientSettings.RemoteHost + ":" + saved.IDCamSettings.TcpClientSettings.RemotePort);
            Assert.Equal(Devices.Alge_Timy_PCTimer, saved.TimingSettings.Device);
        }

        [Fact]
        public void AnUnreadableSettingsFileGivesTheDefaults()
        {
            string file = Path.Combine(folder, "settings.xml");
            File.WriteAllText(file, "<Settings><Interaction>");
            Settings settings = null;
            WithDialogs(() => settings = Settings.LoadSettings(file));
            Assert.Single(dialogs);
            Assert.Equal(6, settings.NumberRowsPassedEmptyBeforeAbortBibSearch);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using evdaro.Communication;
using TimingSimulator;
using Xunit;

namespace TimingSimulator.Tests
{
    /// <summary>
    /// Drives the simulator's window as a user would, with its output port on a TCP client that a
    /// listener on 127.0.0.1 (the timing software) accepts; the tests read what arrives there.
    /// </summary>
    public class SimulatorTests : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Form1 form;
        private TcpClient peer;
        private readonly List<byte> received = new List<byte>();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TimingSimulator.Tests." + Guid.NewGuid().ToString("N"));

        public SimulatorTests()
        {
            Directory.CreateDirectory(folder);
            listener.Start();
            var settings = new Settings { SettingsFilename = Path.Combine(folder, "settings.xml") };
            settings.OutputPort = CommunicationSettings.CreateTcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, false);
            form = new Form1();
            SetProgram("Settings", settings);
            SetProgram("Output", new Communication(form, settings.OutputPort));
            form.Show();
            Output.Connect();
            Accept();
        }

        public void Dispose()
        {
            Output.Disconnect();
            form.Close();
            peer?.Close();
            listener.Stop();
            Directory.Delete(folder, true);
        }

        private static Communication Output => (Communication)ProgramProperty("Output").GetValue(null);

        private static PropertyInfo ProgramProperty(string name) => typeof(Form1).Assembly.GetType("TimingSimulator.Program").GetProperty(name, BindingFlags.Static | BindingFlags.Public);

        private static void SetProgram(string name, object value) => ProgramProperty(name).SetValue(null, value);

        private void Accept()
        {
            var accept = listener.AcceptTcpClientAsync();
            Pump(() => accept.IsCompleted);
            peer = accept.Result;
            // The listener accepts before the simulator's side of the connection is ready to send.
            Pump(() => Output.ConnectionState == enumConnectionState.Connected);
        }

        private static void Pump(Func<bool> done, int milliseconds = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(done(), "timed out");
        }

        /// <summary>The next line the timing software receives (the simulator ends lines with CR).</summary>
        private string ReadLine()
        {
            Pump(() =>
            {
                while (peer.Available > 0)
                    received.Add((byte)peer.GetStream().ReadByte());
                return received.Contains(13);
            });
            int end = received.IndexOf(13);
            string line = Encoding.GetEncoding("ISO-8859-1").GetString(received.Take(end).ToArray());
            received.RemoveRange(0, end + 1);
            return line;
        }

        private T Field<T>(string name) => (T)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private void Call(string method, params object[] args) => typeof(Form1).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);

        private void Enter(string bib, string time)
        {
            Field<CheckBox>("chkClock").Checked = false;
            Field<TextBox>("txtBib").Text = bib;
            Field<TextBox>("txtTime").Text = time;
        }

        private Button ChannelButton(string channel) => Field<FlowLayoutPanel>("panelChannels").Controls.OfType<Button>().Single(b => b.Text == channel);

        [Fact]
        public void ChannelButtonsAndTheFreeChannelSendRawImpulses()
        {
            Enter("7", "10:00:00.1234");
            ChannelButton("C3").PerformClick();
            Assert.Equal(" 0007 C3  10:00:00.1234", ReadLine());
            var free = Field<FlowLayoutPanel>("panelChannels").Controls.OfType<TextBox>().Single();
            Call("Txt_KeyUp", free, new KeyEventArgs(Keys.Enter));
            Assert.Equal(" 0007 F   10:00:00.1234", ReadLine());
        }

        [Fact]
        public void StartAndFinishSendTheRunTime()
        {
            Field<CheckBox>("chkChannelsOnly").Checked = false;
            Enter("12", "10:00:00.0000");
            ChannelButton("C0").PerformClick();
            Assert.Equal(" 0012 C0  10:00:00.0000", ReadLine());
            Enter("12", "10:00:05.0000");
            ChannelButton("C2").PerformClick();
            Assert.Equal(" 0012 C2  10:00:05.0000", ReadLine());
            Assert.Equal(" 0012 c2  00:00:05.0000", ReadLine());
            Enter("12", "10:01:02.3456");
            ChannelButton("C1").PerformClick();
            Assert.Equal(" 0012 C1  10:01:02.3456", ReadLine());
            Assert.Equal(" 0012 RT  00:01:02.3400", ReadLine());

            // TT & RT adds the run time kept from the first run.
            Field<RadioButton>("rbTTRT").Checked = true;
            Enter("12", "11:00:00.0000");
            ChannelButton("C0").PerformClick();
            ReadLine();
            Enter("12", "11:01:00.0000");
            ChannelButton("C1").PerformClick();
            ReadLine();
            Assert.Equal(" 0012 TT  00:02:02.3400", ReadLine());
            Assert.Equal(" 0012 RT  00:01:00.0000", ReadLine());

            // Clear forgets the start times: a split is then only questioned.
            Field<ToolStripMenuItem>("mnuClearMemoryTimes").PerformClick();
            ChannelButton("C2").PerformClick();
            Assert.Equal("?0012 C2  11:01:00.0000", ReadLine());
        }

        [Fact]
        public void InformationFlagAndEdgeChangeTheLine()
        {
            Enter("3", "9:00:00.5");
            Field<RadioButton>("rbCleared").Checked = true;
            Field<CheckBox>("chkFlanke").Checked = true;
            ChannelButton("C5").PerformClick();
            Assert.Equal("c0003 C5/ 09:00:00.5000", ReadLine());
        }

        [Fact]
        public void S4FormatSendsStartAndChannelLines()
        {
            ((Settings)ProgramProperty("Settings").GetValue(null)).SendAsS4 = true;
            Enter("3", "9:00:00.123");
            ChannelButton("C0").PerformClick();
            Assert.Equal("0000 SZ  09:00:00.1230", ReadLine());
            ChannelButton("C3").PerformClick();
            Assert.Equal("0000 K03 09:00:00.1230", ReadLine());
        }

        [Fact]
        public void StageLines()
        {
            Field<TextBox>("txtBib").Text = "7";
            Field<Button>("btnStage").PerformClick();
            Assert.Equal("n0007", ReadLine());
            Field<Button>("button2").PerformClick();
            Assert.Equal("s0007", ReadLine());
            Field<TextBox>("txtBibRed").Text = "8";
            Field<Button>("btnRedStage").PerformClick();
            Assert.Equal("S0008I", ReadLine());
            Field<TextBox>("txtBibBlue").Text = "9";
            Field<Button>("btnStageBlue").PerformClick();
            Assert.Equal("S0009b", ReadLine());
        }

        [Fact]
        public void ParallelRedAndBlueStartAndFinish()
        {
            Enter("0", "");
            Field<CheckBox>("chkClockRed").Checked = false;
            Field<CheckBox>("chkClockBlue").Checked = false;
            Field<TextBox>("txtBibRed").Text = "8";
            Field<TextBox>("txtTimeRed").Text = "10:00:00";
            Field<TextBox>("txtBibBlue").Text = "9";
            Field<TextBox>("txtTimeBlue").Text = "10:00:01";
            Field<Button>("btnRedC0").PerformClick();
            Field<Button>("btnBlueC1").PerformClick();
            Assert.Equal(" 0008 C0  10:00:00.0000", ReadLine());
            Assert.Equal(" 0009 C4  10:00:01.0000", ReadLine());
        }

        [Fact]
        public void LiveClockFillsTheTimeAndSendsThePcTimerString()
        {
            Field<CheckBox>("chkClock").Checked = true;
            Field<NumericUpDown>("TimeDiffUpDown").Value = 60;
            Field<CheckBox>("chkSendPcTimerString").Checked = true;
            Call("tmrClock_Tick", null, EventArgs.Empty);
            string line = ReadLine();
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d$", line);
            Assert.InRange((DateTime.Now.AddMinutes(1).TimeOfDay - TimeSpan.Parse(line)).TotalSeconds, -1, 2);
            Assert.False(Field<TextBox>("txtTime").Enabled);
        }

        [Fact]
        public void ChannelStatesAreSentAsBitMasks()
        {
            var boxes = Field<FlowLayoutPanel>("panelChannelStateChannels").Controls.OfType<CheckBox>().ToList();
            boxes.Single(b => b.Text == "C0").Checked = true;
            boxes.Single(b => b.Text == "C2").Checked = true;
            boxes.Single(b => b.Text == "C7").Checked = true;
            Field<CheckBox>("chkChannelStatesEnabled").Checked = true;
            string line = ReadLine();
            Field<CheckBox>("chkChannelStatesEnabled").Checked = false;
            Assert.Equal(25, line.Length);
            Assert.Equal("  ;          EB", line.Substring(10));
        }

        [Fact]
        public void AutomaticSimulationStepsThroughACompetitor()
        {
            Field<CheckBox>("chkChannelsOnly").Checked = false;
            Enter("", "10:00:00");
            Call("tmrSimulation_Tick", null, EventArgs.Empty);
            Assert.Equal("n0001", ReadLine());
            Call("tmrSimulation_Tick", null, EventArgs.Empty);
            Assert.Equal(" 0001 C0  10:00:00.0000", ReadLine());
            Assert.InRange(Field<Timer>("tmrSimulation").Interval, 9000, 11000);
            Field<ToolStripMenuItem>("mnuSimulationStop").PerformClick();
        }

        [Fact]
        public void DelayHoldsTheLineBack()
        {
            Field<NumericUpDown>("numDelay").Value = 0.3m;
            var start = DateTime.Now;
            ChannelButton("C1").PerformClick();
            Assert.StartsWith(" 0000 C1", ReadLine());
            Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(250));
        }

        /// <summary>Answers the next modal window (a dialog the menu opens) once it shows.</summary>
        private void WhenShown(Func<Form, bool> isIt, Action<Form> answer)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && isIt(f));
                if (dialog != null)
                {
                    timer.Stop();
                    answer(dialog);
                }
            };
            timer.Start();
        }

        private static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>Types a file name into the open-file dialog and presses Open.</summary>
        private void OpenFile(string file)
        {
            WhenShown(f => All(f).OfType<ComboBox>().Any(), dialog =>
            {
                All(dialog).OfType<ComboBox>().First(c => c.Visible && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            });
        }

        [Fact]
        public void SendFileAndSendLinesFromFile()
        {
            string file = Path.Combine(folder, "lines.txt");
            File.WriteAllText(file, " 0001 C0  10:00:00.0000\r\n 0001 C1  10:00:10.0000\r\n");
            OpenFile(file);
            Field<ToolStripMenuItem>("sendFileToolStripMenuItem").PerformClick();
            Assert.Equal(" 0001 C0  10:00:00.0000", ReadLine());
            Assert.Equal("\n 0001 C1  10:00:10.0000", ReadLine());
            OpenFile(file);
            Field<ToolStripMenuItem>("sendLinesFromFileToolStripMenuItem").PerformClick();
            Assert.Equal("\n 0001 C0  10:00:00.0000", ReadLine());
            Assert.Equal(" 0001 C1  10:00:10.0000", ReadLine());
        }

        [Fact]
        public void SettingsDialogSavesTheSettings()
        {
            WhenShown(f => f is evdaro.UserInterface.EditSettings, dialog => dialog.DialogResult = DialogResult.OK);
            Field<ToolStripMenuItem>("mnuSettings").PerformClick();
            Assert.Contains("<OutputPort>", File.ReadAllText(Path.Combine(folder, "settings.xml")));
        }

        [Fact]
        public void ApplicationsUpdatesAndAboutOpenTheirWindows()
        {
            WhenShown(f => f is Snowboard, dialog => dialog.Close());
            Field<ToolStripMenuItem>("snowboardNETToolStripMenuItem").PerformClick();
            Field<ToolStripMenuItem>("crossCountryNETToolStripMenuItem").PerformClick();
            Field<ToolStripMenuItem>("aboutToolStripMenuItem").PerformClick();
            WhenShown(f => f.Text == "Check for updates", dialog => dialog.Close());
            Field<ToolStripMenuItem>("checkForUpdatesToolStripMenuItem").PerformClick();
            var open = Application.OpenForms.Cast<Form>().ToList();
            Assert.Contains(open, f => f is CrossCountryDebug);
            Assert.Contains(open, f => f is evdaro.UserInterface.AboutScreen);
            open.Where(f => f != form).ToList().ForEach(f => f.Close());
        }

        [Fact]
        public void TimingReadsTheSimulatedLineBack()
        {
            var timingSettings = new evdaro.Communication.Timing.TimingSettings { Device = evdaro.Communication.Timing.Devices.Alge_Timy_PCTimer };
            timingSettings.AppyDefaultSettings();
            timingSettings.Layer = CommunicationSettings.enumLayer.TcpServer;
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            timingSettings.TcpServerSettings.LocalPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var timing = new evdaro.Communication.Timing.Timing(timingSettings);
            evdaro.Communication.Timing.ChannelEventArgs impulse = null;
            timing.TimingEvents.Channel += (s, e) => impulse = e;
            timing.Connect();
            try
            {
                Output.Disconnect();
                SetProgram("Output", new Communication(form, CommunicationSettings.CreateTcpClient("127.0.0.1", timingSettings.TcpServerSettings.LocalPort, false)));
                Output.Connect();
                Pump(() => Output.ConnectionState == enumConnectionState.Connected);
                Enter("42", "10:11:12.1234");
                ChannelButton("C3").PerformClick();
                Pump(() => impulse != null);
                Assert.Equal((42, "C3", "10:11:12.1234"), (impulse.BibInteger, impulse.Channel, impulse.Time.ToString(evdaro.Competition.Precision.p1_10000, true)));
            }
            finally
            {
                timing.Disconnect();
            }
        }

        [Fact]
        public void DisconnectAndConnect()
        {
            var label = Field<ToolStripStatusLabel>("lblOutputPort");
            Pump(() => label.Text.StartsWith("Connected to"));
            Call("lblDisconnect_Click", null, EventArgs.Empty);
            Pump(() => label.Text.StartsWith("Disconnected from"));
            Call("lblConnect_Click", null, EventArgs.Empty);
            Accept();
            Pump(() => label.Text.StartsWith("Connected to"));
            ChannelButton("C9").PerformClick();
            Assert.StartsWith(" 0000 C9", ReadLine());
        }
    }
}

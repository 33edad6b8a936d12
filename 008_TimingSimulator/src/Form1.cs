/*
 * Drives a simulated timing device from a Windows form. Channel buttons, typed channels, a
 * parallel red/blue section, a scripted simulation timer and a channel-state timer all build text
 * lines that are sent through Program.Output and listed newest-first in lbLog. ProcessChannel is
 * the central path: it reads time, bib and information flag from the single section. It then
 * either sends a raw impulse or, when Channels only is cleared, routes C0 to StartBib, C1 to
 * FinishBib and any other name to SplitBib. Those three share two per-bib dictionaries, start
 * times and remembered run times, which only the Clear menu empties. Every impulse leaves through
 * SendChannelImpulse, which picks the line format from Program.Settings and can hold the send back
 * by numDelay seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using evdaro.Competition;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Drawing;

namespace TimingSimulator
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Run time per bib, written only by FinishBib in RT mode and added to later lap and total
        /// times in TT &amp; RT mode; a later RT-mode finish of the same bib overwrites it.
        /// </summary>
        Dictionary<int, Time> runtimesMemory = new Dictionary<int, Time>();
        /// <summary>
        /// Time of day of each bib's last start, set by StartBib for bibs above zero; a bib missing
        /// here gets no run or lap time computed.
        /// </summary>
        Dictionary<int, Time> starttimes = new Dictionary<int, Time>();

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Channel tag of the last channel button clicked, replayed when Enter is pressed in the
        /// bib box; it stays empty until a button has been clicked.
        /// </summary>
        private string lastChannel = "";
        private SoftwareUpdate.SoftwareUpdateService _updateService;
        /// <summary>
        /// Created anew each time the channel-state box is checked and set back to null when it is
        /// cleared, so it is null while that feature is off.
        /// </summary>
        private System.Windows.Forms.Timer tmrChannelStates;
        /// <summary>
        /// Step of the simulation cycle, 0 to 5, that the next tmrSimulation tick performs.
        /// </summary>
        private int simulationSplit;
        /// <summary>
        /// Bib the simulation is running; it rises by one each time the cycle passes step 5.
        /// </summary>
        private int simulationBib = 1;

        private void Form1_Load(object sender, EventArgs e)
        {
            // Builds channel buttons C0 to C9 and matching state check boxes; the Tag carries the
            // channel name that btnChannel_Click reads back, and the state tick parses the digit
            // after the C from it.
            for (int i = 0; i < 10; i++)
	        {
                Button btn = new Button();
                btn.Text = "C" + i.ToString();
                btn.Click += new EventHandler(btnChannel_Click);
                btn.Tag = "C" + i.ToString();
                btn.Width = 32;
                panelChannels.Controls.Add(btn);

                CheckBox chk = new CheckBox();
                chk.Text = "C" + i.ToString();
                chk.Tag = "C" + i.ToString();
                chk.Width = 48;
                chk.TextAlign = ContentAlignment.MiddleLeft;
                panelChannelStateChannels.Controls.Add(chk);
	        }

            // Enter in this box sends whatever text is typed as the channel name, so names outside
            // C0 to C9 can be tried.
            TextBox txtChannelStates = new TextBox() { Width = 64, TextAlign = HorizontalAlignment.Center };
            txtChannelStates.KeyDown += new KeyEventHandler(TxtChannel_KeyDown);
            panelChannelStateChannels.Controls.Add(txtChannelStates);

            // Free channel box, preset to F, whose text goes to ProcessChannel on Enter.
            TextBox txt = new TextBox() { Text = "F", Width = 32 };
            txt.KeyUp += Txt_KeyUp;
            panelChannels.Controls.Add(txt);

            Program.Output.PortConnectionStateChanged += new EventHandler<evdaro.Communication.PortConnectionStateChangedEventArgs>(Output_ConnectionStateChanged);
            // Calls the handler once by hand so the status label shows the port's state at load,
            // not only after its first change.
            Output_ConnectionStateChanged(Program.Output, new evdaro.Communication.PortConnectionStateChangedEventArgs() { ConnectionState = Program.Output.ConnectionState });

            // An empty description keeps the title set by the designer.
            if (!string.IsNullOrEmpty(Program.Settings.OutputPort.Description))
            {
                this.Text = Program.Settings.OutputPort.Description;
            }

            // The update check runs off the UI thread; if it fails _updateService stays null, and
            // the update menu item then asks a new service.
            Task.Run(() =>
            {
                try
                {
                    // Once starting support
                    _updateService = new SoftwareUpdate.SoftwareUpdateService(SoftwareUpdate.SoftwareUpdateServiceSettings.ForEvdaroAppService("evdaro.Tools"));
                    _updateService.AutomaticallyCheckForUpdates();
                }
                catch (Exception)
                {
                    // Support Service not available. Continue to run
                }
            });
        }

        private void TxtChannel_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                var channels = (sender as TextBox).Text;
                ProcessChannel(channels);
            }
        }

        private void Txt_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                ProcessChannel((sender as TextBox).Text);
            }
        }

        /// <summary>
        /// Maps the output port state to status text and colour; any other state leaves the label
        /// as it was.
        /// </summary>
        void Output_ConnectionStateChanged(object sender, evdaro.Communication.PortConnectionStateChangedEventArgs e)
        {
            switch (e.ConnectionState)
            {
                case evdaro.Communication.enumConnectionState.Connected:
                    lblOutputPort.Text = "Connected to " + Program.Output.Settings.ToString();
                    lblOutputPort.BackColor = Color.LightGreen;
                    break;
                case evdaro.Communication.enumConnectionState.Connecting:
                    lblOutputPort.Text = "Connecting to " + Program.Output.Settings.ToString();
                    lblOutputPort.BackColor = Color.Orange;
                    break;
                case evdaro.Communication.enumConnectionState.Disconnected:
                    lblOutputPort.Text = "Disconnected from " + Program.Output.Settings.ToString();
                    lblOutputPort.BackColor = Color.Salmon;
                    break;
                default:
                    break;
            }
        }

        private void btnChannel_Click(object sender, EventArgs e)
        {
            var channel = ((Button)sender).Tag.ToString();
            lastChannel = channel;
            ProcessChannel(channel);
        }

        /// <summary>
        /// Bib text that does not parse gives bib 0, and selecting the bib text afterwards lets the
        /// next typed number replace it.
        /// </summary>
        private void ProcessChannel(string channel)
        {
            Time tod = GetTime(txtTime.Text);
            int bib = GetBib(txtBib.Text);
            Alge.EnumInformation info = GetInformation();
            txtBib.SelectAll();

            // With Channels only checked the channel is sent as is, with no start, finish or split
            // bookkeeping.
            if (chkChannelsOnly.Checked)
            {
                SendChannelImpulse(channel, bib, tod, info);
            }
            else
            {
                if(channel == "C0")
                {
                    StartBib(bib, tod, info);
                }
                else if (channel == "C1")
                {
                    FinishBib(bib, tod, info);
                }
                else
                {
                    SplitBib(channel, bib, tod, info);
                }
            }
        }

        private void SplitBib(string channel, int bib, Time tod, Alge.EnumInformation info)
        {
            // Without a recorded start the impulse still goes out, but flagged Questioned whatever
            // flag the user chose, and no lap time follows.
            if (!starttimes.ContainsKey(bib))
            {
                SendChannelImpulse(channel, bib, tod, Alge.EnumInformation.Questioned);
            }
            else
            {
                SendChannelImpulse(channel, bib, tod, info);

                // Lap time from the bib's start, e.g. start 10:00:00.00 and impulse 10:01:05.50
                // give 1:05.50; in TT & RT mode a remembered run of 52.30 raises it to 1:57.80.
                Time lt = tod.Subtract(starttimes[bib], Precision.Centisecond);
                if (rbTTRT.Checked)
                {
                    Time MT;
                    runtimesMemory.TryGetValue(bib, out MT);
                    if (MT != null)
                    {
                        lt = lt.Add(MT, Precision.Centisecond);
                    }
                }
                // The lap time goes out on the lower-case form of the channel, so a C2 split is
                // followed by c2 carrying the elapsed time.
                SendChannelImpulse(channel.ToLower(), bib, lt, info);
            }
        }

        private void StartBib(int bib, Time tod, Alge.EnumInformation info)
        {
            // Bib 0, which is also what an unreadable bib becomes, is sent but not remembered as a
            // start.
            if (bib > 0)
            {
                starttimes[bib] = tod;
            }
            SendChannelImpulse("C0", bib, tod, info);
        }

        private void FinishBib(int bib, Time tod, Alge.EnumInformation info)
        {
            // The finish impulse is sent even for a bib with no start; run times only follow when
            // a start exists.
            SendChannelImpulse("C1", bib, tod, info);

            if (starttimes.ContainsKey(bib))
            {
                if (rbRTOnly.Checked)
                {
                    // In RT mode the run time is stored, replacing any earlier one, so a following
                    // run in TT & RT mode can add it.
                    Time RT = tod.Subtract(starttimes[bib], Precision.Centisecond);
                    runtimesMemory[bib] = RT;
                    SendChannelImpulse("RT", bib, RT, info);
                }
                else
                {
                    // TT & RT mode sends the total first and the run second and stores neither, so
                    // repeated finishes keep adding the same remembered run.
                    Time RT = tod.Subtract(starttimes[bib], Precision.Centisecond);
                    Time MT;
                    runtimesMemory.TryGetValue(bib, out MT);
                    Time TT = RT;
                    if (MT != null)
                    {
                        TT = TT.Add(MT, Precision.Centisecond);
                    }
                    SendChannelImpulse("TT", bib, TT, info);
                    SendChannelImpulse("RT", bib, RT, info);
                }
            }
        }

        private evdaro.Competition.Time GetTime(string timeString)
        {
            // Only chkClock is consulted here, so the red and blue buttons also take the live
            // clock, shifted by TimeDiffUpDown seconds, whenever the single-section box is
            // checked, and their own time boxes are then ignored.
            if(chkClock.Checked)
            {
                return Clock.CurrentTime.AddSeconds((float)TimeDiffUpDown.Value);
            }
            else
            {
                // Otherwise the given text is parsed as a time of day.
                return new Time(timeString, true);
            }
        }

        /// <summary>
        /// Maps the single section's flag radio buttons to the information flag in their on-screen
        /// order; with none of the eight checked it throws.
        /// </summary>
        private Alge.EnumInformation GetInformation()
        {
            if (rbNone.Checked)
            {
                return Alge.EnumInformation.None;
            }
            else if (rbQuestioned.Checked)
            {
                return Alge.EnumInformation.Questioned;
            }
            else if (rbEdited.Checked)
            {
                return Alge.EnumInformation.ManuallyEdited;
            }
            else if (rbCleared.Checked)
            {
                return Alge.EnumInformation.Cleared;
            }
            else if (rbStar.Checked)
            {
                return Alge.EnumInformation.Stared;
            }
            else if (rbMemory.Checked)
            {
                return Alge.EnumInformation.Memory;
            }
            else if (rbBlocked.Checked)
            {
                return Alge.EnumInformation.Blocked;
            }
            else if (rbDelayedTime.Checked)
            {
                return Alge.EnumInformation.DelayedTime;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns 0 for empty or non-numeric text, since TryParse leaves the out value at 0 on
        /// failure.
        /// </summary>
        private int GetBib(string bibString)
        {
            int i = 0;
            int.TryParse(bibString, out i);
            return i;
        }

        private void SendChannelImpulse(string channel, int bib, Time timeOfDay, Alge.EnumInformation information)
        {
            string line;

            // The S4 format ignores bib and information flag and uses only the characters after
            // the first, e.g. C5 becomes K05; C0 gets the SZ form instead.
            if (Program.Settings.SendAsS4)
            {
                if (channel != "C0")
                {
                    line = "0000" + " K" + channel.Substring(1).PadLeft(2, '0') + " " + timeOfDay.ToAlgeTime(Precision.Millisecond);
                }
                else
                {
                    line = "0000" + " SZ  " + timeOfDay.ToAlgeTime(Precision.Millisecond);
                }
            }
            else
            {
                // The other format carries flag, bib and channel at the device precision; a
                // checked edge box appends a slash to the channel name.
                line = Alge.GetChannelLine(information, bib, Alge.EnumCourse.None, channel + (chkFlanke.Checked ? "/" : ""), timeOfDay, Precision.TimyPrecision);
            }

            // A positive delay moves the send to a worker task that sleeps numDelay seconds, e.g.
            // 1.5 gives 1500 ms, and returns to the UI thread through Invoke only to log, because
            // lbLog belongs to that thread.
            if (numDelay.Value > 0)
            {
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep((int)(numDelay.Value * 1000));
                    Program.Output.SendEncapsulated(line);
                    this.Invoke((Action)(() => lbLog.Items.Insert(0, line)));
                });
            }
            else
            {
                Program.Output.SendEncapsulated(line);
                lbLog.Items.Insert(0, line);
            }
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void chkClock_CheckedChanged(object sender, EventArgs e)
        {
            txtTime.Enabled = !chkClock.Checked;
        }

        /// <summary>
        /// Runs at the Timer default interval of 100 ms because the designer sets none; each
        /// checked clock box refreshes its text with the PC time plus the offset, and the PC timer
        /// string, with tenths only, is sent on every tick.
        /// </summary>
        private void tmrClock_Tick(object sender, EventArgs e)
        {
            if (chkClock.Checked)
            {
                txtTime.Text = DateTime.Now.AddSeconds((float)TimeDiffUpDown.Value).ToString("HH:mm:ss.ffff");
            }

            if (chkClockRed.Checked)
            {
                txtTimeRed.Text = DateTime.Now.AddSeconds((float)TimeDiffUpDown.Value).ToString("HH:mm:ss.ffff");
            }

            if (chkClockBlue.Checked)
            {
                txtTimeBlue.Text = DateTime.Now.AddSeconds((float)TimeDiffUpDown.Value).ToString("HH:mm:ss.ffff");
            }

            if (chkSendPcTimerString.Checked)
            {
                Program.Output.SendEncapsulated(DateTime.Now.AddSeconds((float)TimeDiffUpDown.Value).ToString("HH:mm:ss.f"));
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void txtBib_TextChanged(object sender, EventArgs e)
        {

        }

        private void lblConnect_Click(object sender, EventArgs e)
        {
            Program.Output.Connect();
        }

        private void lblDisconnect_Click(object sender, EventArgs e)
        {
            Program.Output.Disconnect();
        }

        private void chkClockRed_CheckedChanged(object sender, EventArgs e)
        {
            txtTimeRed.Enabled = !chkClockRed.Checked;
        }

        private void chkClockBlue_CheckedChanged(object sender, EventArgs e)
        {
            txtTimeBlue.Enabled = !chkClockBlue.Checked;
        }

        private void btnStage_Click(object sender, EventArgs e)
        {
            SendStage(GetBib(txtBib.Text));
        }

        /// <summary>
        /// Stage lines for the single section carry no course; the red and blue variants below
        /// differ only in course and bib box.
        /// </summary>
        private void SendStage(int bib)
        {
            string line = Alge.GetStageLine(Alge.EnumCourse.None, bib);

            Program.Output.SendEncapsulated(line);
            lbLog.Items.Insert(0, line);
        }

        private void btnRedStage_Click(object sender, EventArgs e)
        {
            SendStageRed(GetBib(txtBibRed.Text));
        }

        private void SendStageRed(int bib)
        {
            string line = Alge.GetStageLine(Alge.EnumCourse.Red, bib);

            Program.Output.SendEncapsulated(line);
            lbLog.Items.Insert(0, line);
        }

        private void btnStageBlue_Click(object sender, EventArgs e)
        {
            SendStageBlue(GetBib(txtBibBlue.Text));
        }

        private void SendStageBlue(int bib)
        {
            string line = Alge.GetStageLine(Alge.EnumCourse.Blue, bib);

            Program.Output.SendEncapsulated(line);
            lbLog.Items.Insert(0, line);
        }

        private void btnRedStart_Click(object sender, EventArgs e)
        {
            // The parallel buttons always send with no information flag and bypass the start and
            // finish bookkeeping; red uses C0 and C1, blue C3 and C4.
            SendChannelImpulse("C0", GetBib(txtBibRed.Text), GetTime( txtTimeRed.Text), Alge.EnumInformation.None);
        }

        private void btnRedFinish_Click(object sender, EventArgs e)
        {
            SendChannelImpulse("C1", GetBib(txtBibRed.Text), GetTime(txtTimeRed.Text), Alge.EnumInformation.None);
        }

        private void btnBlueStart_Click(object sender, EventArgs e)
        {
            SendChannelImpulse("C3", GetBib(txtBibBlue.Text), GetTime(txtTimeBlue.Text), Alge.EnumInformation.None);
        }

        private void btnBlueFinish_Click(object sender, EventArgs e)
        {
            SendChannelImpulse("C4", GetBib(txtBibBlue.Text), GetTime(txtTimeBlue.Text), Alge.EnumInformation.None);
        }

        /// <summary>
        /// Settings are saved after the dialog closes, whichever way it was left.
        /// </summary>
        private void mnuSettings_Click(object sender, EventArgs e)
        {
            new evdaro.UserInterface.EditSettings(Program.Settings).ShowDialog();
            Program.Settings.Save();
        }

        private void mnuClearMemoryTimes_Click(object sender, EventArgs e)
        {
            // Forgets all starts and run times, so later splits are Questioned and finishes send
            // no run time until new starts arrive.
            starttimes.Clear();
            runtimesMemory.Clear();
        }

        /// <summary>
        /// The first tick comes after the designer interval of 5000 ms; each tick then chooses the
        /// next interval itself.
        /// </summary>
        private void mnuSimulationStart_Click(object sender, EventArgs e)
        {
            Console.Beep();
            tmrSimulation.Start();
        }

        private void mnuSimulationStop_Click(object sender, EventArgs e)
        {
            Console.Beep();
            tmrSimulation.Stop();
        }

        /// <summary>
        /// Each tick performs one step of a competitor's run through the single section and
        /// advances simulationSplit, so one bib takes six ticks: stage, C0, C2, C4, C1 and a step
        /// that moves to the next bib.
        /// </summary>
        private void tmrSimulation_Tick(object sender, EventArgs e)
        {
            switch (simulationSplit)
            {
                    // Stage
                case 0:
                    txtBib.Text = simulationBib.ToString();
                    SendStage(simulationBib);
                    break;
                case 1:
                    // Shooting Start
                    ProcessChannel("C0");

                    break;
                case 2:
                    // Shooting Ende
                    ProcessChannel("C2");

                    break;
                case 3:
                    // Clear / Questioned
                    if (new Random().Next(0, 30) == 5)
                    {
                        Console.Beep();
                        lbLog.Items.Insert(0, "Bib " + txtBib.Text + " is out.");
                        simulationSplit = 4;
                    }
                    else
                    {
                        ProcessChannel("C4");
                    }
                    break;
                case 4:
                    // About one time in 10 the next bib starts before this finish; the bib box is
                    // switched for that one impulse because ProcessChannel reads the bib from it.
                    if (new Random().Next(0, 10) == 5)
                    {
                        Console.Beep();
                        lbLog.Items.Insert(0, "Bib " + (simulationBib + 1).ToString() + " started before finish of current competitor.");
                        txtBib.Text = (simulationBib + 1).ToString();
                        ProcessChannel("C0");
                        txtBib.Text = simulationBib.ToString();
                    }
                    ProcessChannel("C1");
                    break;
                case 5:
                    simulationBib++;
                    // Set to -1 so the increment at the end of the tick restarts the cycle at 0.
                    simulationSplit = -1;
                    break;
            }
            // Restarting the timer makes the new random interval of 9 to 11 seconds count from
            // this tick.
            tmrSimulation.Stop();
            tmrSimulation.Interval = new Random().Next(9000, 11000);
            tmrSimulation.Start();
            simulationSplit++;
        }

        private void sendFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog();
            ofd.Filter = "Text (*.txt, *.cap, *.log)|*.txt;*.cap;*.log";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // The whole file is read into one buffer and sent as raw bytes, unlike the
                // line-by-line menu below.
                System.IO.FileStream stream = new FileStream(ofd.FileName, FileMode.Open);
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                stream.Close();
                Program.Output.SendBytes(data, null);
            }
        }

        private void crossCountryNETToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var cc = new CrossCountryDebug();
            cc.Show();
        }

        private void txtBib_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Question for Bib 1 for example is a little inconvenient otherwise
                ProcessChannel(lastChannel);
            }
        }

        private void sendLinesFromFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog();
            ofd.Filter = "Text (*.txt, *.cap, *.log)|*.txt;*.cap;*.log";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                var lines = File.ReadAllLines(ofd.FileName);
                foreach (var line in lines)
                {
                    // Each line is sent on its own, with any stray carriage returns removed first.
                    Program.Output.SendEncapsulated(line.Replace("\r", ""));
                }
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Sends a fixed run time for bib 0 through the normal impulse path, so delay and
            // format settings apply to it.
            SendChannelImpulse("RT", 0, new Time(111258, Precision.TimyPrecision), Alge.EnumInformation.None);

        }

        private void button2_Click(object sender, EventArgs e)
        {
            // A lower-case s followed by the bib in four digits, e.g. bib 7 gives s0007.
            var line = "s" + GetBib(txtBib.Text).ToString("0000");
            Program.Output.SendEncapsulated(line);
            lbLog.Items.Insert(0, line);
        }

        private void snowboardNETToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var sb = new Snowboard();
            sb.ShowDialog();
        }

        private void chkChannelStatesEnabled_CheckedChanged(object sender, EventArgs e)
        {
            // A fresh 100 ms timer is created on each check; clearing the box stops it and
            // detaches the handler, so the old timer sends nothing more.
            if (chkChannelStatesEnabled.Checked)
            {
                tmrChannelStates = new System.Windows.Forms.Timer();
                tmrChannelStates.Interval = 100;
                tmrChannelStates.Tick += new EventHandler(TmrChannelStates_Tick);
                tmrChannelStates.Start();
            }
            else
            {
                if (tmrChannelStates != null)
                {
                    tmrChannelStates.Stop();
                    tmrChannelStates.Tick -= TmrChannelStates_Tick;
                    tmrChannelStates = null;
                }
            }
            panelChannelStateChannels.Enabled = chkChannelStatesEnabled.Checked;
        }

        private void TmrChannelStates_Tick(object sender, EventArgs e)
        {
            // Both characters start at '@' and get the channel masks added below.
            var c0 = '@';
            var c1 = '@';
            int cv0 = 0;
            int cv1 = 0;

            foreach (var c in panelChannelStateChannels.Controls)
            {
                CheckBox chk = c as CheckBox;
                if (chk != null)
                {
                    int i = int.Parse(chk.Tag.ToString().Substring(1, 1)); // StartIndex should be towards 1.
                    // Each checked channel sets a bit; channels 0..5 fill bits 0..5 of the first
                    // mask, 6..9 bits 0..3 of the second.
                    int v = (int)Math.Pow(2, i <= 5 ? i : i - 6);
                    if (chk.Checked)
                    {
                        if (i <= 5)
                        {
                            cv0 |= v;
                        }
                        else
                        {
                            cv1 |= v;
                        }
                    }
                }
            }

            // Example: C0 and C2 checked give cv0 = 1 + 4 = 5, so c0 becomes 'E'; C7 alone gives
            // cv1 = 2 and c1 'B'; nothing checked leaves '@@'.
            c0 += (char)cv0;
            c1 += (char)cv1;

            // The line holds the PC time to tenths, a fixed filler and the two state characters,
            // and is sent on every tick while the feature is enabled.
            var line = string.Format("{0:HH:mm:ss.f}  ;          {1}{2}", DateTime.Now, c0, c1);
            Program.Output.SendEncapsulated(line);
            lbLog.Items.Insert(0, line);
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The service made at load is missing when that check failed; a new one is asked then.
            (_updateService ?? new SoftwareUpdate.SoftwareUpdateService(SoftwareUpdate.SoftwareUpdateServiceSettings.ForEvdaroAppService("evdaro.Tools"))).CheckForUpdatesAndShowDialog();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new evdaro.UserInterface.AboutScreen("evdaro.TimingSimulator", typeof(Form1).Assembly, "info@vendor.example", "", false).Show();
        }
    }
}

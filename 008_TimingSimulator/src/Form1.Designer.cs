namespace TimingSimulator
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.FlowLayoutPanel panelChannels;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ListBox lbLog;
        private System.Windows.Forms.RadioButton rbNone;
        private System.Windows.Forms.RadioButton rbQuestioned;
        private System.Windows.Forms.RadioButton rbCleared;
        private System.Windows.Forms.RadioButton rbEdited;
        private System.Windows.Forms.TextBox txtBib;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblOutputPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtTime;
        private System.Windows.Forms.CheckBox chkClock;
        private System.Windows.Forms.Timer tmrClock;
        private System.Windows.Forms.ToolStripStatusLabel lblConnect;
        private System.Windows.Forms.ToolStripStatusLabel lblDisconnect;
        private System.Windows.Forms.Button btnStage;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button btnRedStage;
        private System.Windows.Forms.CheckBox chkClockRed;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtTimeRed;
        private System.Windows.Forms.TextBox txtBibRed;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnRedC1;
        private System.Windows.Forms.Button btnRedC0;
        private System.Windows.Forms.Button btnBlueC1;
        private System.Windows.Forms.Button btnBlueC0;
        private System.Windows.Forms.Button btnStageBlue;
        private System.Windows.Forms.CheckBox chkClockBlue;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtTimeBlue;
        private System.Windows.Forms.TextBox txtBibBlue;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ToolStripMenuItem mnuSettings;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton rbTTRT;
        private System.Windows.Forms.RadioButton rbRTOnly;
        private System.Windows.Forms.ToolStripMenuItem mnuClearMemoryTimes;
        private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuSimulationStart;
        private System.Windows.Forms.ToolStripMenuItem mnuSimulationStop;
        private System.Windows.Forms.Timer tmrSimulation;
        private System.Windows.Forms.RadioButton rbStar;
        private System.Windows.Forms.ToolStripMenuItem sendFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem applicationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem crossCountryNETToolStripMenuItem;
        private System.Windows.Forms.CheckBox chkSendPcTimerString;
        private System.Windows.Forms.ToolStripMenuItem sendLinesFromFileToolStripMenuItem;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.RadioButton rbMemory;
        private System.Windows.Forms.RadioButton rbBlocked;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.CheckBox chkFlanke;
        private System.Windows.Forms.RadioButton rbDelayedTime;
        private System.Windows.Forms.CheckBox chkChannelsOnly;
        private System.Windows.Forms.ToolStripMenuItem snowboardNETToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.FlowLayoutPanel panelChannelStateChannels;
        private System.Windows.Forms.CheckBox chkChannelStatesEnabled;
        private System.Windows.Forms.NumericUpDown TimeDiffUpDown;
        private System.Windows.Forms.NumericUpDown numDelay;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panelChannels = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.numDelay = new System.Windows.Forms.NumericUpDown();
            this.TimeDiffUpDown = new System.Windows.Forms.NumericUpDown();
            this.chkChannelsOnly = new System.Windows.Forms.CheckBox();
            this.rbDelayedTime = new System.Windows.Forms.RadioButton();
            this.chkFlanke = new System.Windows.Forms.CheckBox();
            this.button2 = new System.Windows.Forms.Button();
            this.rbBlocked = new System.Windows.Forms.RadioButton();
            this.rbMemory = new System.Windows.Forms.RadioButton();
            this.chkSendPcTimerString = new System.Windows.Forms.CheckBox();
            this.rbStar = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbTTRT = new System.Windows.Forms.RadioButton();
            this.rbRTOnly = new System.Windows.Forms.RadioButton();
            this.btnStage = new System.Windows.Forms.Button();
            this.chkClock = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtTime = new System.Windows.Forms.TextBox();
            this.txtBib = new System.Windows.Forms.TextBox();
            this.rbEdited = new System.Windows.Forms.RadioButton();
            this.rbCleared = new System.Windows.Forms.RadioButton();
            this.rbQuestioned = new System.Windows.Forms.RadioButton();
            this.rbNone = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lbLog = new System.Windows.Forms.ListBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClearMemoryTimes = new System.Windows.Forms.ToolStripMenuItem();
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSimulationStart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSimulationStop = new System.Windows.Forms.ToolStripMenuItem();
            this.sendFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendLinesFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.applicationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.crossCountryNETToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.snowboardNETToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblConnect = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblDisconnect = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblOutputPort = new System.Windows.Forms.ToolStripStatusLabel();
            this.tmrClock = new System.Windows.Forms.Timer(this.components);
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.button1 = new System.Windows.Forms.Button();
            this.btnBlueC1 = new System.Windows.Forms.Button();
            this.btnBlueC0 = new System.Windows.Forms.Button();
            this.btnStageBlue = new System.Windows.Forms.Button();
            this.chkClockBlue = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtTimeBlue = new System.Windows.Forms.TextBox();
            this.txtBibBlue = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.btnRedC1 = new System.Windows.Forms.Button();
            this.btnRedC0 = new System.Windows.Forms.Button();
            this.btnRedStage = new System.Windows.Forms.Button();
            this.chkClockRed = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtTimeRed = new System.Windows.Forms.TextBox();
            this.txtBibRed = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tmrSimulation = new System.Windows.Forms.Timer(this.components);
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.chkChannelStatesEnabled = new System.Windows.Forms.CheckBox();
            this.panelChannelStateChannels = new System.Windows.Forms.FlowLayoutPanel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDelay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TimeDiffUpDown)).BeginInit();
            this.panel1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.panelChannels);
            this.groupBox1.Location = new System.Drawing.Point(8, 32);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(633, 48);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Channels";
            // 
            // panelChannels
            // 
            this.panelChannels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelChannels.Location = new System.Drawing.Point(3, 16);
            this.panelChannels.Name = "panelChannels";
            this.panelChannels.Size = new System.Drawing.Size(627, 29);
            this.panelChannels.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.numDelay);
            this.groupBox2.Controls.Add(this.TimeDiffUpDown);
            this.groupBox2.Controls.Add(this.chkChannelsOnly);
            this.groupBox2.Controls.Add(this.rbDelayedTime);
            this.groupBox2.Controls.Add(this.chkFlanke);
            this.groupBox2.Controls.Add(this.button2);
            this.groupBox2.Controls.Add(this.rbBlocked);
            this.groupBox2.Controls.Add(this.rbMemory);
            this.groupBox2.Controls.Add(this.chkSendPcTimerString);
            this.groupBox2.Controls.Add(this.rbStar);
            this.groupBox2.Controls.Add(this.panel1);
            this.groupBox2.Controls.Add(this.btnStage);
            this.groupBox2.Controls.Add(this.chkClock);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.txtTime);
            this.groupBox2.Controls.Add(this.txtBib);
            this.groupBox2.Controls.Add(this.rbEdited);
            this.groupBox2.Controls.Add(this.rbCleared);
            this.groupBox2.Controls.Add(this.rbQuestioned);
            this.groupBox2.Controls.Add(this.rbNone);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(8, 88);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(633, 72);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Single";
            // 
            // numDelay
            // 
            this.numDelay.DecimalPlaces = 1;
            this.numDelay.Location = new System.Drawing.Point(588, 46);
            this.numDelay.Name = "numDelay";
            this.numDelay.Size = new System.Drawing.Size(39, 20);
            this.numDelay.TabIndex = 21;
            this.numDelay.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.numDelay, "Send timestamp only this amount of seconds later out");
            // 
            // TimeDiffUpDown
            // 
            this.TimeDiffUpDown.DecimalPlaces = 1;
            this.TimeDiffUpDown.Location = new System.Drawing.Point(147, 16);
            this.TimeDiffUpDown.Name = "TimeDiffUpDown";
            this.TimeDiffUpDown.Size = new System.Drawing.Size(39, 20);
            this.TimeDiffUpDown.TabIndex = 20;
            this.TimeDiffUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.TimeDiffUpDown, "Adjust clock by seconds");
            // 
            // chkChannelsOnly
            // 
            this.chkChannelsOnly.AutoSize = true;
            this.chkChannelsOnly.Checked = true;
            this.chkChannelsOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkChannelsOnly.Location = new System.Drawing.Point(11, 42);
            this.chkChannelsOnly.Name = "chkChannelsOnly";
            this.chkChannelsOnly.Size = new System.Drawing.Size(92, 17);
            this.chkChannelsOnly.TabIndex = 19;
            this.chkChannelsOnly.Text = "Channels only";
            this.chkChannelsOnly.UseVisualStyleBackColor = true;
            // 
            // rbDelayedTime
            // 
            this.rbDelayedTime.Location = new System.Drawing.Point(576, 16);
            this.rbDelayedTime.Name = "rbDelayedTime";
            this.rbDelayedTime.Size = new System.Drawing.Size(34, 24);
            this.rbDelayedTime.TabIndex = 18;
            this.rbDelayedTime.Text = "t";
            this.rbDelayedTime.UseVisualStyleBackColor = true;
            // 
            // chkFlanke
            // 
            this.chkFlanke.AutoSize = true;
            this.chkFlanke.Location = new System.Drawing.Point(504, 48);
            this.chkFlanke.Name = "chkFlanke";
            this.chkFlanke.Size = new System.Drawing.Size(31, 17);
            this.chkFlanke.TabIndex = 17;
            this.chkFlanke.Text = "/";
            this.chkFlanke.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(272, 40);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(56, 23);
            this.button2.TabIndex = 16;
            this.button2.Text = "Stage S";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // rbBlocked
            // 
            this.rbBlocked.Location = new System.Drawing.Point(541, 15);
            this.rbBlocked.Name = "rbBlocked";
            this.rbBlocked.Size = new System.Drawing.Size(34, 24);
            this.rbBlocked.TabIndex = 15;
            this.rbBlocked.Text = "b";
            this.rbBlocked.UseVisualStyleBackColor = true;
            // 
            // rbMemory
            // 
            this.rbMemory.Location = new System.Drawing.Point(510, 15);
            this.rbMemory.Name = "rbMemory";
            this.rbMemory.Size = new System.Drawing.Size(34, 24);
            this.rbMemory.TabIndex = 14;
            this.rbMemory.Text = "m";
            this.rbMemory.UseVisualStyleBackColor = true;
            // 
            // chkSendPcTimerString
            // 
            this.chkSendPcTimerString.AutoSize = true;
            this.chkSendPcTimerString.Location = new System.Drawing.Point(137, 42);
            this.chkSendPcTimerString.Name = "chkSendPcTimerString";
            this.chkSendPcTimerString.Size = new System.Drawing.Size(127, 17);
            this.chkSendPcTimerString.TabIndex = 13;
            this.chkSendPcTimerString.Text = "Send PC Timer String";
            this.chkSendPcTimerString.UseVisualStyleBackColor = true;
            // 
            // rbStar
            // 
            this.rbStar.Location = new System.Drawing.Point(480, 16);
            this.rbStar.Name = "rbStar";
            this.rbStar.Size = new System.Drawing.Size(24, 24);
            this.rbStar.TabIndex = 11;
            this.rbStar.Text = "*";
            this.rbStar.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbTTRT);
            this.panel1.Controls.Add(this.rbRTOnly);
            this.panel1.Location = new System.Drawing.Point(336, 40);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(125, 24);
            this.panel1.TabIndex = 10;
            // 
            // rbTTRT
            // 
            this.rbTTRT.Location = new System.Drawing.Point(56, 0);
            this.rbTTRT.Name = "rbTTRT";
            this.rbTTRT.Size = new System.Drawing.Size(72, 24);
            this.rbTTRT.TabIndex = 12;
            this.rbTTRT.Text = "TT && RT";
            this.rbTTRT.UseVisualStyleBackColor = true;
            // 
            // rbRTOnly
            // 
            this.rbRTOnly.Checked = true;
            this.rbRTOnly.Location = new System.Drawing.Point(0, 0);
            this.rbRTOnly.Name = "rbRTOnly";
            this.rbRTOnly.Size = new System.Drawing.Size(48, 24);
            this.rbRTOnly.TabIndex = 11;
            this.rbRTOnly.TabStop = true;
            this.rbRTOnly.Text = "RT";
            this.rbRTOnly.UseVisualStyleBackColor = true;
            // 
            // btnStage
            // 
            this.btnStage.Location = new System.Drawing.Point(272, 16);
            this.btnStage.Name = "btnStage";
            this.btnStage.Size = new System.Drawing.Size(56, 23);
            this.btnStage.TabIndex = 9;
            this.btnStage.Text = "Stage";
            this.btnStage.UseVisualStyleBackColor = true;
            this.btnStage.Click += new System.EventHandler(this.btnStage_Click);
            // 
            // chkClock
            // 
            this.chkClock.Checked = true;
            this.chkClock.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkClock.Location = new System.Drawing.Point(127, 14);
            this.chkClock.Name = "chkClock";
            this.chkClock.Size = new System.Drawing.Size(24, 24);
            this.chkClock.TabIndex = 8;
            this.chkClock.UseVisualStyleBackColor = true;
            this.chkClock.CheckedChanged += new System.EventHandler(this.chkClock_CheckedChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 23);
            this.label2.TabIndex = 7;
            this.label2.Text = "Time";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtTime
            // 
            this.txtTime.Enabled = false;
            this.txtTime.Location = new System.Drawing.Point(46, 15);
            this.txtTime.Name = "txtTime";
            this.txtTime.Size = new System.Drawing.Size(80, 20);
            this.txtTime.TabIndex = 6;
            this.txtTime.Text = "12:01.00.0000";
            this.txtTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBib
            // 
            this.txtBib.Location = new System.Drawing.Point(224, 16);
            this.txtBib.Name = "txtBib";
            this.txtBib.Size = new System.Drawing.Size(40, 20);
            this.txtBib.TabIndex = 4;
            this.txtBib.Text = "0";
            this.txtBib.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtBib.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtBib_KeyUp);
            this.txtBib.TextChanged += new System.EventHandler(this.txtBib_TextChanged);
            // 
            // rbEdited
            // 
            this.rbEdited.Location = new System.Drawing.Point(450, 16);
            this.rbEdited.Name = "rbEdited";
            this.rbEdited.Size = new System.Drawing.Size(24, 24);
            this.rbEdited.TabIndex = 3;
            this.rbEdited.Text = "i";
            this.rbEdited.UseVisualStyleBackColor = true;
            // 
            // rbCleared
            // 
            this.rbCleared.Location = new System.Drawing.Point(412, 16);
            this.rbCleared.Name = "rbCleared";
            this.rbCleared.Size = new System.Drawing.Size(32, 24);
            this.rbCleared.TabIndex = 2;
            this.rbCleared.Text = "c";
            this.rbCleared.UseVisualStyleBackColor = true;
            // 
            // rbQuestioned
            // 
            this.rbQuestioned.Location = new System.Drawing.Point(374, 16);
            this.rbQuestioned.Name = "rbQuestioned";
            this.rbQuestioned.Size = new System.Drawing.Size(32, 24);
            this.rbQuestioned.TabIndex = 1;
            this.rbQuestioned.Text = "?";
            this.rbQuestioned.UseVisualStyleBackColor = true;
            // 
            // rbNone
            // 
            this.rbNone.Checked = true;
            this.rbNone.Location = new System.Drawing.Point(336, 16);
            this.rbNone.Name = "rbNone";
            this.rbNone.Size = new System.Drawing.Size(32, 24);
            this.rbNone.TabIndex = 0;
            this.rbNone.TabStop = true;
            this.rbNone.Text = " -";
            this.rbNone.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(192, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 23);
            this.label1.TabIndex = 5;
            this.label1.Text = "Bib";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.lbLog);
            this.groupBox3.Location = new System.Drawing.Point(8, 297);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(633, 128);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Information";
            // 
            // lbLog
            // 
            this.lbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbLog.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbLog.FormattingEnabled = true;
            this.lbLog.ItemHeight = 14;
            this.lbLog.Location = new System.Drawing.Point(3, 16);
            this.lbLog.Name = "lbLog";
            this.lbLog.Size = new System.Drawing.Size(627, 109);
            this.lbLog.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingsToolStripMenuItem,
            this.mnuClearMemoryTimes,
            this.startToolStripMenuItem,
            this.sendFileToolStripMenuItem,
            this.sendLinesFromFileToolStripMenuItem,
            this.applicationsToolStripMenuItem,
            this.toolStripMenuItem1});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(649, 24);
            this.menuStrip1.TabIndex = 3;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSettings});
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.settingsToolStripMenuItem.Text = "Settings";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // mnuSettings
            // 
            this.mnuSettings.Name = "mnuSettings";
            this.mnuSettings.Size = new System.Drawing.Size(116, 22);
            this.mnuSettings.Text = "Settings";
            this.mnuSettings.Click += new System.EventHandler(this.mnuSettings_Click);
            // 
            // mnuClearMemoryTimes
            // 
            this.mnuClearMemoryTimes.Name = "mnuClearMemoryTimes";
            this.mnuClearMemoryTimes.Size = new System.Drawing.Size(46, 20);
            this.mnuClearMemoryTimes.Text = "Clear";
            this.mnuClearMemoryTimes.Click += new System.EventHandler(this.mnuClearMemoryTimes_Click);
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSimulationStart,
            this.mnuSimulationStop});
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(76, 20);
            this.startToolStripMenuItem.Text = "Simulation";
            // 
            // mnuSimulationStart
            // 
            this.mnuSimulationStart.Name = "mnuSimulationStart";
            this.mnuSimulationStart.Size = new System.Drawing.Size(98, 22);
            this.mnuSimulationStart.Text = "Start";
            this.mnuSimulationStart.Click += new System.EventHandler(this.mnuSimulationStart_Click);
            // 
            // mnuSimulationStop
            // 
            this.mnuSimulationStop.Name = "mnuSimulationStop";
            this.mnuSimulationStop.Size = new System.Drawing.Size(98, 22);
            this.mnuSimulationStop.Text = "Stop";
            this.mnuSimulationStop.Click += new System.EventHandler(this.mnuSimulationStop_Click);
            // 
            // sendFileToolStripMenuItem
            // 
            this.sendFileToolStripMenuItem.Name = "sendFileToolStripMenuItem";
            this.sendFileToolStripMenuItem.Size = new System.Drawing.Size(66, 20);
            this.sendFileToolStripMenuItem.Text = "Send File";
            this.sendFileToolStripMenuItem.Click += new System.EventHandler(this.sendFileToolStripMenuItem_Click);
            // 
            // sendLinesFromFileToolStripMenuItem
            // 
            this.sendLinesFromFileToolStripMenuItem.Name = "sendLinesFromFileToolStripMenuItem";
            this.sendLinesFromFileToolStripMenuItem.Size = new System.Drawing.Size(120, 20);
            this.sendLinesFromFileToolStripMenuItem.Text = "Send lines from file";
            this.sendLinesFromFileToolStripMenuItem.Click += new System.EventHandler(this.sendLinesFromFileToolStripMenuItem_Click);
            // 
            // applicationsToolStripMenuItem
            // 
            this.applicationsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.crossCountryNETToolStripMenuItem,
            this.snowboardNETToolStripMenuItem});
            this.applicationsToolStripMenuItem.Name = "applicationsToolStripMenuItem";
            this.applicationsToolStripMenuItem.Size = new System.Drawing.Size(85, 20);
            this.applicationsToolStripMenuItem.Text = "Applications";
            // 
            // crossCountryNETToolStripMenuItem
            // 
            this.crossCountryNETToolStripMenuItem.Name = "crossCountryNETToolStripMenuItem";
            this.crossCountryNETToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.crossCountryNETToolStripMenuItem.Text = "CrossCountry.NET";
            this.crossCountryNETToolStripMenuItem.Click += new System.EventHandler(this.crossCountryNETToolStripMenuItem_Click);
            // 
            // snowboardNETToolStripMenuItem
            // 
            this.snowboardNETToolStripMenuItem.Name = "snowboardNETToolStripMenuItem";
            this.snowboardNETToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.snowboardNETToolStripMenuItem.Text = "Snowboard.NET";
            this.snowboardNETToolStripMenuItem.Click += new System.EventHandler(this.snowboardNETToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblConnect,
            this.lblDisconnect,
            this.lblOutputPort});
            this.statusStrip1.Location = new System.Drawing.Point(0, 428);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(649, 22);
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblConnect
            // 
            this.lblConnect.Name = "lblConnect";
            this.lblConnect.Size = new System.Drawing.Size(52, 17);
            this.lblConnect.Text = "Connect";
            this.lblConnect.Click += new System.EventHandler(this.lblConnect_Click);
            // 
            // lblDisconnect
            // 
            this.lblDisconnect.Name = "lblDisconnect";
            this.lblDisconnect.Size = new System.Drawing.Size(66, 17);
            this.lblDisconnect.Text = "Disconnect";
            this.lblDisconnect.Click += new System.EventHandler(this.lblDisconnect_Click);
            // 
            // lblOutputPort
            // 
            this.lblOutputPort.Name = "lblOutputPort";
            this.lblOutputPort.Size = new System.Drawing.Size(70, 17);
            this.lblOutputPort.Text = "Output Port";
            // 
            // tmrClock
            // 
            this.tmrClock.Enabled = true;
            this.tmrClock.Tick += new System.EventHandler(this.tmrClock_Tick);
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox4.Controls.Add(this.button1);
            this.groupBox4.Controls.Add(this.btnBlueC1);
            this.groupBox4.Controls.Add(this.btnBlueC0);
            this.groupBox4.Controls.Add(this.btnStageBlue);
            this.groupBox4.Controls.Add(this.chkClockBlue);
            this.groupBox4.Controls.Add(this.label5);
            this.groupBox4.Controls.Add(this.txtTimeBlue);
            this.groupBox4.Controls.Add(this.txtBibBlue);
            this.groupBox4.Controls.Add(this.label6);
            this.groupBox4.Controls.Add(this.btnRedC1);
            this.groupBox4.Controls.Add(this.btnRedC0);
            this.groupBox4.Controls.Add(this.btnRedStage);
            this.groupBox4.Controls.Add(this.chkClockRed);
            this.groupBox4.Controls.Add(this.label3);
            this.groupBox4.Controls.Add(this.txtTimeRed);
            this.groupBox4.Controls.Add(this.txtBibRed);
            this.groupBox4.Controls.Add(this.label4);
            this.groupBox4.Location = new System.Drawing.Point(8, 168);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(633, 72);
            this.groupBox4.TabIndex = 10;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Parallel";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(488, 40);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 20;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // btnBlueC1
            // 
            this.btnBlueC1.Location = new System.Drawing.Point(384, 40);
            this.btnBlueC1.Name = "btnBlueC1";
            this.btnBlueC1.Size = new System.Drawing.Size(56, 23);
            this.btnBlueC1.TabIndex = 19;
            this.btnBlueC1.Text = "Finish";
            this.btnBlueC1.UseVisualStyleBackColor = true;
            this.btnBlueC1.Click += new System.EventHandler(this.btnBlueFinish_Click);
            // 
            // btnBlueC0
            // 
            this.btnBlueC0.Location = new System.Drawing.Point(328, 40);
            this.btnBlueC0.Name = "btnBlueC0";
            this.btnBlueC0.Size = new System.Drawing.Size(56, 23);
            this.btnBlueC0.TabIndex = 18;
            this.btnBlueC0.Text = "Start";
            this.btnBlueC0.UseVisualStyleBackColor = true;
            this.btnBlueC0.Click += new System.EventHandler(this.btnBlueStart_Click);
            // 
            // btnStageBlue
            // 
            this.btnStageBlue.Location = new System.Drawing.Point(272, 40);
            this.btnStageBlue.Name = "btnStageBlue";
            this.btnStageBlue.Size = new System.Drawing.Size(56, 23);
            this.btnStageBlue.TabIndex = 17;
            this.btnStageBlue.Text = "Stage";
            this.btnStageBlue.UseVisualStyleBackColor = true;
            this.btnStageBlue.Click += new System.EventHandler(this.btnStageBlue_Click);
            // 
            // chkClockBlue
            // 
            this.chkClockBlue.Checked = true;
            this.chkClockBlue.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkClockBlue.Location = new System.Drawing.Point(152, 40);
            this.chkClockBlue.Name = "chkClockBlue";
            this.chkClockBlue.Size = new System.Drawing.Size(24, 24);
            this.chkClockBlue.TabIndex = 16;
            this.chkClockBlue.UseVisualStyleBackColor = true;
            this.chkClockBlue.CheckedChanged += new System.EventHandler(this.chkClockBlue_CheckedChanged);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(8, 40);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(56, 23);
            this.label5.TabIndex = 15;
            this.label5.Text = "Time Blue";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtTimeBlue
            // 
            this.txtTimeBlue.Enabled = false;
            this.txtTimeBlue.Location = new System.Drawing.Point(64, 40);
            this.txtTimeBlue.Name = "txtTimeBlue";
            this.txtTimeBlue.Size = new System.Drawing.Size(80, 20);
            this.txtTimeBlue.TabIndex = 14;
            this.txtTimeBlue.Text = "12:01.00.0000";
            this.txtTimeBlue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBibBlue
            // 
            this.txtBibBlue.Location = new System.Drawing.Point(224, 40);
            this.txtBibBlue.Name = "txtBibBlue";
            this.txtBibBlue.Size = new System.Drawing.Size(40, 20);
            this.txtBibBlue.TabIndex = 12;
            this.txtBibBlue.Text = "0";
            this.txtBibBlue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(176, 40);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(48, 23);
            this.label6.TabIndex = 13;
            this.label6.Text = "Bib Blue";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnRedC1
            // 
            this.btnRedC1.Location = new System.Drawing.Point(384, 16);
            this.btnRedC1.Name = "btnRedC1";
            this.btnRedC1.Size = new System.Drawing.Size(56, 23);
            this.btnRedC1.TabIndex = 11;
            this.btnRedC1.Text = "Finish";
            this.btnRedC1.UseVisualStyleBackColor = true;
            this.btnRedC1.Click += new System.EventHandler(this.btnRedFinish_Click);
            // 
            // btnRedC0
            // 
            this.btnRedC0.Location = new System.Drawing.Point(328, 16);
            this.btnRedC0.Name = "btnRedC0";
            this.btnRedC0.Size = new System.Drawing.Size(56, 23);
            this.btnRedC0.TabIndex = 10;
            this.btnRedC0.Text = "Start";
            this.btnRedC0.UseVisualStyleBackColor = true;
            this.btnRedC0.Click += new System.EventHandler(this.btnRedStart_Click);
            // 
            // btnRedStage
            // 
            this.btnRedStage.Location = new System.Drawing.Point(272, 16);
            this.btnRedStage.Name = "btnRedStage";
            this.btnRedStage.Size = new System.Drawing.Size(56, 23);
            this.btnRedStage.TabIndex = 9;
            this.btnRedStage.Text = "Stage";
            this.btnRedStage.UseVisualStyleBackColor = true;
            this.btnRedStage.Click += new System.EventHandler(this.btnRedStage_Click);
            // 
            // chkClockRed
            // 
            this.chkClockRed.Checked = true;
            this.chkClockRed.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkClockRed.Location = new System.Drawing.Point(152, 16);
            this.chkClockRed.Name = "chkClockRed";
            this.chkClockRed.Size = new System.Drawing.Size(24, 24);
            this.chkClockRed.TabIndex = 8;
            this.chkClockRed.UseVisualStyleBackColor = true;
            this.chkClockRed.CheckedChanged += new System.EventHandler(this.chkClockRed_CheckedChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 23);
            this.label3.TabIndex = 7;
            this.label3.Text = "Time Red";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtTimeRed
            // 
            this.txtTimeRed.Enabled = false;
            this.txtTimeRed.Location = new System.Drawing.Point(64, 16);
            this.txtTimeRed.Name = "txtTimeRed";
            this.txtTimeRed.Size = new System.Drawing.Size(80, 20);
            this.txtTimeRed.TabIndex = 6;
            this.txtTimeRed.Text = "12:01.00.0000";
            this.txtTimeRed.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtBibRed
            // 
            this.txtBibRed.Location = new System.Drawing.Point(224, 16);
            this.txtBibRed.Name = "txtBibRed";
            this.txtBibRed.Size = new System.Drawing.Size(40, 20);
            this.txtBibRed.TabIndex = 4;
            this.txtBibRed.Text = "0";
            this.txtBibRed.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(176, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 23);
            this.label4.TabIndex = 5;
            this.label4.Text = "Bib Red";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tmrSimulation
            // 
            this.tmrSimulation.Interval = 5000;
            this.tmrSimulation.Tick += new System.EventHandler(this.tmrSimulation_Tick);
            // 
            // groupBox5
            // 
            this.groupBox5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox5.Controls.Add(this.chkChannelStatesEnabled);
            this.groupBox5.Controls.Add(this.panelChannelStateChannels);
            this.groupBox5.Location = new System.Drawing.Point(8, 246);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(633, 48);
            this.groupBox5.TabIndex = 1;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Channel States (Timy PC Timer)";
            // 
            // chkChannelStatesEnabled
            // 
            this.chkChannelStatesEnabled.AutoSize = true;
            this.chkChannelStatesEnabled.Location = new System.Drawing.Point(177, 0);
            this.chkChannelStatesEnabled.Name = "chkChannelStatesEnabled";
            this.chkChannelStatesEnabled.Size = new System.Drawing.Size(15, 14);
            this.chkChannelStatesEnabled.TabIndex = 18;
            this.chkChannelStatesEnabled.UseVisualStyleBackColor = true;
            this.chkChannelStatesEnabled.CheckedChanged += new System.EventHandler(this.chkChannelStatesEnabled_CheckedChanged);
            // 
            // panelChannelStateChannels
            // 
            this.panelChannelStateChannels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelChannelStateChannels.Enabled = false;
            this.panelChannelStateChannels.Location = new System.Drawing.Point(3, 16);
            this.panelChannelStateChannels.Name = "panelChannelStateChannels";
            this.panelChannelStateChannels.Size = new System.Drawing.Size(627, 29);
            this.panelChannelStateChannels.TabIndex = 0;
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.checkForUpdatesToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(24, 20);
            this.toolStripMenuItem1.Text = "?";
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.checkForUpdatesToolStripMenuItem.Text = "Check for Updates...";
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(649, 450);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "TimingSimulator";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDelay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TimeDiffUpDown)).EndInit();
            this.panel1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

/*
 * A Windows Forms window that shows the live traffic of one Timing connection. Raw byte blocks,
 * received lines and parsed timing events each go into their own list, newest first, with a status
 * icon for each list. The Timing comes in through the constructor. Handlers are attached on Load
 * and detached on FormClosing, so the form stops receiving events once it closes. Connection state
 * is shown by an icon and the colour of the port label, and two buttons reconnect the link or copy
 * the received lines to the clipboard.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Timers;
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.Communication;
using evdaro.Communication.Timing;

namespace evdaro.Communication.Timing
{
    public class TimingTest : Form
    {
        public TimingTest(Timing timing)
        {
            // The controls must exist before anything uses _timing, and subscribing waits until
            // Load.
            InitializeComponent();
            _timing = timing;
        }

        #region Event handlers

        ///<summary> </summary>
        private void TestForm_Load(object sender, System.EventArgs e)
        {
            // Image index 2 is the idle icon, 0 is active and 1 waiting, as keyed in
            // InitializeComponent. Every list starts idle, and its handler switches the icon to
            // active on the first event.
            pbBytesReceived.Image = ilTimingTest.Images[2];
            pbLinesReceived.Image = ilTimingTest.Images[2];
            pbTimingEvents.Image = ilTimingTest.Images[2];
            
            //events
            _timing.PortConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(_timing_PortConnectionStateChanged);
            _timing.ClientConnectionStateChanged += new EventHandler<ClientConnectionStateChangedEventArgs>(_timing_ClientConnectionStateChanged);
            _timing.BytesReceived += new EventHandler<BytesReceivedEventArgs>(_timing_BytesReceived);
            _timing.LineReceived += new EventHandler<LineReceivedEventArgs>(_timing_LineReceived);
            _timing.TimingEvents.BibStaged += new BibStagedEventHandler(_timing_BibStaged);
            _timing.TimingEvents.BibTimeFinished += new BibTimeEventHandler(_timing_BibTimeFinished);
            _timing.TimingEvents.Channel+= new EventHandler<ChannelEventArgs>(_timing_Channel);
            _timing.TimingEvents.BibTotaltimeFinished += new BibTimeEventHandler(_timing_BibTotaltimeFinished);
            // Shows the current state at once rather than waiting for the first state change.
            UpdateConnectionState();
        }

        ///<summary> </summary>
        private void TestForm_FormClosing(object sender, FormClosingEventArgs e) 
        {
            // Removing a freshly created delegate works because delegates compare equal when their
            // target and method match.
            _timing.PortConnectionStateChanged -= new EventHandler<PortConnectionStateChangedEventArgs>(_timing_PortConnectionStateChanged);
            _timing.ClientConnectionStateChanged -= new EventHandler<ClientConnectionStateChangedEventArgs>(_timing_ClientConnectionStateChanged);
            _timing.BytesReceived -= new EventHandler<BytesReceivedEventArgs>(_timing_BytesReceived);
            _timing.LineReceived -= new EventHandler<LineReceivedEventArgs>(_timing_LineReceived);
            _timing.TimingEvents.BibStaged -= new BibStagedEventHandler(_timing_BibStaged);
            _timing.TimingEvents.BibTimeFinished -= new BibTimeEventHandler(_timing_BibTimeFinished);
            _timing.TimingEvents.Channel -= new EventHandler<ChannelEventArgs>(_timing_Channel);
            _timing.TimingEvents.BibTotaltimeFinished -= new BibTimeEventHandler(_timing_BibTotaltimeFinished);
        }

        ///<summary> </summary>
        void _timing_Channel(object sender, ChannelEventArgs e)
        {
            // Inserting at index 0 keeps the newest event at the top of the list.
            lbTimingEvents.Items.Insert(0, "Channel: Bib=" + e.Bib + " Channel=" + e.Channel + " Time=" + e.Time.ToString() + " Type=" + e.ChannelType.ToString());
            pbTimingEvents.Image = ilTimingTest.Images[0];
        }

        ///<summary> </summary>
        void _timing_BibTimeFinished(object sender, int bib, Time race_time)
        {
            lbTimingEvents.Items.Insert(0, "Race time: Bib=" + bib.ToString() + " Time=" + race_time.ToString());
            pbTimingEvents.Image = ilTimingTest.Images[0];
        }

        ///<summary>Event handler</summary>
        void _timing_BibTotaltimeFinished(object sender, int bib, Time total_time)
        {
            lbTimingEvents.Items.Insert(0, "Total time: Bib=" + bib.ToString() + " Time=" + total_time.ToString());
            pbTimingEvents.Image = ilTimingTest.Images[0];
        }

        ///<summary> </summary>
        void _timing_BibStaged(object sender, int bib, StageTypes stage_type)
        {

            // Only the bib is listed; stage_type is not shown.
            lbTimingEvents.Items.Insert(0, "Staged: Bib=" + bib.ToString());    
            pbTimingEvents.Image = ilTimingTest.Images[0];
        }
        
        ///<summary>Text event handler</summary>
        private void _timing_LineReceived(object sender, LineReceivedEventArgs e)
        {
            lbLinesReceived.Items.Insert(0 ,e.Line);
            pbLinesReceived.Image = ilTimingTest.Images[0];
        }
        
        ///<summary>Binary event handler</summary>
        private void _timing_BytesReceived(object sender, BytesReceivedEventArgs e)
        {
            // Each block is decoded as ASCII, so bytes above 127 appear as '?'.
            lbBytesReceived.Items.Insert(0, System.Text.Encoding.ASCII.GetString(e.Bytes));
            pbBytesReceived.Image = ilTimingTest.Images[0];
        }

        ///<summary>Event handler</summary>
        private void _timing_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            UpdateConnectionState();
        }
        
        ///<summary>Event handler</summary>
        private void _timing_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            // Client changes also refresh the display, which keeps the client count on the label
            // current for a TCP server.
            UpdateConnectionState();
        }

        ///<summary> </summary>
        void UpdateConnectionState()
        {
            // Connected shows the active icon on green, Connecting the waiting icon on yellow, and
            // Disconnected the idle icon on salmon; any other state leaves both unchanged.
            switch (_timing.ConnectionState)
            {
                case enumConnectionState.Connected:
                    pbConnectionState.Image = ilTimingTest.Images[0];
                    lblPortInfo.BackColor=System.Drawing.Color.LightGreen;
                    break;
                case enumConnectionState.Connecting:
                    pbConnectionState.Image = ilTimingTest.Images[1];
                    lblPortInfo.BackColor=System.Drawing.Color.Yellow;
                    break;    
                case enumConnectionState.Disconnected:
                    pbConnectionState.Image = ilTimingTest.Images[2];
                    lblPortInfo.BackColor=System.Drawing.Color.Salmon;
                    break;    
            }
            // On a TCP server layer the label also shows how many clients are connected.
            if (_timing.Settings.Layer==CommunicationSettings.enumLayer.TcpServer)
                lblPortInfo.Text = _timing.ToString()  + " " + _timing.ConnectedClientsCount.ToString() + " clients";
            else
                lblPortInfo.Text = _timing.ToString();
        }

        ///<summary> </summary>
        private void btnPorts_Click(object sender, System.EventArgs e)
        {
            _timing.Reconnect();
        }

        private void btnCopyToClipboard_Click(object sender, EventArgs e)
        {
            String str = "";
            // Items are joined in list order, newest line first, with one line each.
            foreach(object item in lbLinesReceived.Items)
                str += item.ToString() + System.Environment.NewLine;
            evdaro.Assorted.Environment.CopyToClipboard(str);
        }

        private void panel5_Click(object sender, EventArgs e)
        {

        }
                
        ///<summary>Event handler</summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose call.
            if (disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the controls and loads their layout and text from the form's resources. The
        /// image-list keys set here define indexes 0 to 2 used by the handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimingTest));
            this.lblPortInfo = new System.Windows.Forms.Label();
            this.gbConnection = new System.Windows.Forms.GroupBox();
            this.btnPorts = new System.Windows.Forms.Button();
            this.pbConnectionState = new System.Windows.Forms.PictureBox();
            this.ilTimingTest = new System.Windows.Forms.ImageList(this.components);
            this.gbBytesReceived = new System.Windows.Forms.GroupBox();
            this.pbBytesReceived = new System.Windows.Forms.PictureBox();
            this.lbBytesReceived = new System.Windows.Forms.ListBox();
            this.gbLinesReceived = new System.Windows.Forms.GroupBox();
            this.pbLinesReceived = new System.Windows.Forms.PictureBox();
            this.lbLinesReceived = new System.Windows.Forms.ListBox();
            this.gbTimingEvents = new System.Windows.Forms.GroupBox();
            this.pbTimingEvents = new System.Windows.Forms.PictureBox();
            this.lbTimingEvents = new System.Windows.Forms.ListBox();
            this.btnCopyToClipboard = new System.Windows.Forms.Button();
            this.gbConnection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbConnectionState)).BeginInit();
            this.gbBytesReceived.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbBytesReceived)).BeginInit();
            this.gbLinesReceived.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLinesReceived)).BeginInit();
            this.gbTimingEvents.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbTimingEvents)).BeginInit();
            this.SuspendLayout();
            // 
            // lblPortInfo
            // 
            resources.ApplyResources(this.lblPortInfo, "lblPortInfo");
            this.lblPortInfo.Name = "lblPortInfo";
            // 
            // gbConnection
            // 
            this.gbConnection.Controls.Add(this.btnPorts);
            this.gbConnection.Controls.Add(this.pbConnectionState);
            this.gbConnection.Controls.Add(this.lblPortInfo);
            resources.ApplyResources(this.gbConnection, "gbConnection");
            this.gbConnection.Name = "gbConnection";
            this.gbConnection.TabStop = false;
            // 
            // btnPorts
            // 
            this.btnPorts.Image = global::evdaro.Communication.Timing.Properties.Resources.ReconnectImage;
            resources.ApplyResources(this.btnPorts, "btnPorts");
            this.btnPorts.Name = "btnPorts";
            this.btnPorts.UseVisualStyleBackColor = true;
            this.btnPorts.Click += new System.EventHandler(this.btnPorts_Click);
            // 
            // pbConnectionState
            // 
            resources.ApplyResources(this.pbConnectionState, "pbConnectionState");
            this.pbConnectionState.Name = "pbConnectionState";
            this.pbConnectionState.TabStop = false;
            // 
            // ilTimingTest
            // 
            this.ilTimingTest.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTimingTest.ImageStream")));
            this.ilTimingTest.TransparentColor = System.Drawing.Color.Transparent;
            this.ilTimingTest.Images.SetKeyName(0, "active.png");
            this.ilTimingTest.Images.SetKeyName(1, "waiting.png");
            this.ilTimingTest.Images.SetKeyName(2, "idle.png");
            // 
            // gbBytesReceived
            // 
            this.gbBytesReceived.Controls.Add(this.pbBytesReceived);
            this.gbBytesReceived.Controls.Add(this.lbBytesReceived);
            resources.ApplyResources(this.gbBytesReceived, "gbBytesReceived");
            this.gbBytesReceived.Name = "gbBytesReceived";
            this.gbBytesReceived.TabStop = false;
            // 
            // pbBytesReceived
            // 
            resources.ApplyResources(this.pbBytesReceived, "pbBytesReceived");
            this.pbBytesReceived.BackColor = System.Drawing.Color.White;
            this.pbBytesReceived.Name = "pbBytesReceived";
            this.pbBytesReceived.TabStop = false;
            // 
            // lbBytesReceived
            // 
            resources.ApplyResources(this.lbBytesReceived, "lbBytesReceived");
            this.lbBytesReceived.FormattingEnabled = true;
            this.lbBytesReceived.Name = "lbBytesReceived";
            // 
            // gbLinesReceived
            // 
            this.gbLinesReceived.Controls.Add(this.pbLinesReceived);
            this.gbLinesReceived.Controls.Add(this.lbLinesReceived);
            resources.ApplyResources(this.gbLinesReceived, "gbLinesReceived");
            this.gbLinesReceived.Name = "gbLinesReceived";
            this.gbLinesReceived.TabStop = false;
            // 
            // pbLinesReceived
            // 
            this.pbLinesReceived.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.pbLinesReceived, "pbLinesReceived");
            this.pbLinesReceived.Name = "pbLinesReceived";
            this.pbLinesReceived.TabStop = false;
            this.pbLinesReceived.Click += new System.EventHandler(this.panel5_Click);
            // 
            // lbLinesReceived
            // 
            resources.ApplyResources(this.lbLinesReceived, "lbLinesReceived");
            this.lbLinesReceived.FormattingEnabled = true;
            this.lbLinesReceived.Name = "lbLinesReceived";
            // 
            // gbTimingEvents
            // 
            this.gbTimingEvents.Controls.Add(this.pbTimingEvents);
            this.gbTimingEvents.Controls.Add(this.lbTimingEvents);
            resources.ApplyResources(this.gbTimingEvents, "gbTimingEvents");
            this.gbTimingEvents.Name = "gbTimingEvents";
            this.gbTimingEvents.TabStop = false;
            // 
            // pbTimingEvents
            // 
            resources.ApplyResources(this.pbTimingEvents, "pbTimingEvents");
            this.pbTimingEvents.BackColor = System.Drawing.Color.White;
            this.pbTimingEvents.Name = "pbTimingEvents";
            this.pbTimingEvents.TabStop = false;
            // 
            // lbTimingEvents
            // 
            resources.ApplyResources(this.lbTimingEvents, "lbTimingEvents");
            this.lbTimingEvents.FormattingEnabled = true;
            this.lbTimingEvents.Name = "lbTimingEvents";
            // 
            // btnCopyToClipboard
            // 
            resources.ApplyResources(this.btnCopyToClipboard, "btnCopyToClipboard");
            this.btnCopyToClipboard.Name = "btnCopyToClipboard";
            this.btnCopyToClipboard.UseVisualStyleBackColor = true;
            this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
            // 
            // TimingTest
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.btnCopyToClipboard);
            this.Controls.Add(this.gbTimingEvents);
            this.Controls.Add(this.gbLinesReceived);
            this.Controls.Add(this.gbBytesReceived);
            this.Controls.Add(this.gbConnection);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TimingTest";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TestForm_FormClosing);
            this.Load += new System.EventHandler(this.TestForm_Load);
            this.gbConnection.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbConnectionState)).EndInit();
            this.gbBytesReceived.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbBytesReceived)).EndInit();
            this.gbLinesReceived.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbLinesReceived)).EndInit();
            this.gbTimingEvents.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbTimingEvents)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// The connection whose events this form shows, set once in the constructor.
        /// </summary>
        Timing _timing;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblPortInfo;
        private System.Windows.Forms.GroupBox gbConnection;
        private System.Windows.Forms.PictureBox pbConnectionState;
        private System.Windows.Forms.ImageList ilTimingTest;
        private System.Windows.Forms.Button btnPorts;
        private System.Windows.Forms.GroupBox gbBytesReceived;
        private System.Windows.Forms.ListBox lbBytesReceived;
        private System.Windows.Forms.GroupBox gbLinesReceived;
        private System.Windows.Forms.ListBox lbLinesReceived;
        private System.Windows.Forms.GroupBox gbTimingEvents;
        private System.Windows.Forms.ListBox lbTimingEvents;
        private System.Windows.Forms.PictureBox pbBytesReceived;
        private System.Windows.Forms.PictureBox pbLinesReceived;
        private System.Windows.Forms.PictureBox pbTimingEvents;
        private System.Windows.Forms.Button btnCopyToClipboard;
    }
}

/*
 * Shows a live monitor window for a Timing connection. It displays the connection state, the raw
 * bytes received, the received lines, and the decoded channel and bib events. Load subscribes
 * every handler to the Timing object and its TimingEvents, and FormClosing removes the same
 * handlers. Each handler puts its newest entry at the top of a list and sets that list's indicator
 * picture to image 0. Connection changes are handled by redrawing the state picture and label from
 * the current ConnectionState.
 */
using evdaro.Assorted;
using evdaro.Communication.Timing.Properties;
using System;
using System.Text;
using System.Windows.Forms;

namespace evdaro.Communication.Timing
{
	public class TimingTest : Form
	{
		/// <summary>
		/// Supplied by the caller and not disposed here, since Dispose releases only the components
		/// container, so the Timing connection outlives this form.
		/// </summary>
		private Timing _timing;
		private System.ComponentModel.IContainer components;
		private Label lbState;
		private GroupBox groupBox1;
		private PictureBox picConnection;
		private ImageList imageList1;
		private Button btnReconnect;
		private GroupBox groupBox2;
		private ListBox lstRX;
		private GroupBox groupBox3;
		private ListBox lstLinesReceived;
		private GroupBox groupBox4;
		private ListBox lstChannels;
		private PictureBox picChannel;
		private PictureBox picLineReceived;
		private PictureBox picBytesReceived;
		private Button btnLinesToClipboard;
		public TimingTest(Timing timing)
		{
			InitializeComponent();
			_timing = timing;
		}
		/// <summary>
		/// Indicators start at image 2 and switch to image 0 on the first matching event; no shown
		/// code resets them. The final call shows the current state without waiting for a change
		/// event.
		/// </summary>
		private void _TimingTest_Load(object sender, EventArgs e)
		{
			picBytesReceived.Image = imageList1.Images[2];
			picLineReceived.Image = imageList1.Images[2];
			picChannel.Image = imageList1.Images[2];

			_timing.PortConnectionStateChanged += timing_PortConnectionStateChanged;
			_timing.ClientConnectionStateChanged += _timing_ClientConnectionStateChanged;
			_timing.BytesReceived += _timing_BytesReceived;
			_timing.LineReceived += _timing_LineReceived;

			_timing.TimingEvents.BibStaged += TimingBoxAsciiChip_BibStaged;
			_timing.TimingEvents.BibTimeFinished += TimingBoxAsciiChip_BibTimeFinished;
			_timing.TimingEvents.Channel += TimingEvents_Channel;
			_timing.TimingEvents.BibTotaltimeFinished += TimingBoxAsciiChip_BibTotaltimeFinished;
			UpdateConnectionState();
		}



		/// <summary>
		/// Removes exactly the handlers added in Load, so the longer-lived Timing object stops
		/// calling into a closed form.
		/// </summary>
		private void _TimingTest_FormClosing(object sender, FormClosingEventArgs e)
		{
			_timing.PortConnectionStateChanged -= timing_PortConnectionStateChanged;
			_timing.ClientConnectionStateChanged -= _timing_ClientConnectionStateChanged;
			_timing.BytesReceived -= _timing_BytesReceived;
			_timing.LineReceived -= _timing_LineReceived;

			_timing.TimingEvents.BibStaged -= TimingBoxAsciiChip_BibStaged;
			_timing.TimingEvents.BibTimeFinished -= TimingBoxAsciiChip_BibTimeFinished;
			_timing.TimingEvents.Channel -= TimingEvents_Channel;
			_timing.TimingEvents.BibTotaltimeFinished -= TimingBoxAsciiChip_BibTotaltimeFinished;
		}

		/// <summary>
		/// Insert at index 0 keeps the newest event at the top of the list.
		/// </summary>
		private void TimingEvents_Channel(object sender, ChannelEventArgs e)
		{
			lstChannels.Items.Insert(0, 
				"Bib:" + e.Bib + " Channel:" + e.Channel + " Time:" + e.Time.ToString() + " Type:" + e.ChannelType.ToString());
			picChannel.Image = imageList1.Images[0];
		}

		/// <summary>
		/// Finish, total-time and staged events all share the channel list, indented by two spaces
		/// so they stand apart from channel entries.
		/// </summary>
		private void TimingBoxAsciiChip_BibTimeFinished(object sender, int bib, evdaro.Competition.Time time)
		{
			lstChannels.Items.Insert(0, "  finishtime: " + bib.ToString() + " " + time.ToString());
			picChannel.Image = imageList1.Images[0];
		}

		private void TimingBoxAsciiChip_BibTotaltimeFinished(object sender, int bib, evdaro.Competition.Time time)
		{
			lstChannels.Items.Insert(0, "  Clear Chip: " + bib.ToString() + " " + time.ToString());
			picChannel.Image = imageList1.Images[0];
		}
		private void TimingBoxAsciiChip_BibStaged(object sender, int bib, StageTypes type)
		{
			lstChannels.Items.Insert(0, "  staged: " + bib.ToString());
			picChannel.Image = imageList1.Images[0];
		}
		private void _timing_LineReceived(object sender, LineReceivedEventArgs e)
		{
			lstLinesReceived.Items.Insert(0, e.Line);
			picLineReceived.Image = imageList1.Images[0];
		}
		/// <summary>
		/// Encoding.ASCII turns any byte above 127 into '?', so this list is only a rough view of
		/// the raw data.
		/// </summary>
		private void _timing_BytesReceived(object sender, BytesReceivedEventArgs e)
		{
			lstRX.Items.Insert(0, Encoding.ASCII.GetString(e.Bytes));
			picBytesReceived.Image = imageList1.Images[0];
		}
		private void timing_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
		{
			UpdateConnectionState();
		}
		private void _timing_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
		{
			UpdateConnectionState();
		}
		/// <summary>
		/// The two switches map the same state to a picture (0, 1 or 2) and to a label colour. Any
		/// other enum value leaves both unchanged.
		/// </summary>
		private void UpdateConnectionState()
		{
			switch (_timing.ConnectionState)
			{
				case enumConnectionState.Connected:
					picConnection.Image = imageList1.Images[0];
					break;
				case enumConnectionState.Connecting:
					picConnection.Image = imageList1.Images[1];
					break;
				case enumConnectionState.Disconnected:
					picConnection.Image = imageList1.Images[2];
					break;
			}
			switch (_timing.ConnectionState)
			{
				case enumConnectionState.Connected:
					this.lbState.BackColor = System.Drawing.Color.LightGreen;
					break;
				case enumConnectionState.Connecting:
					this.lbState.BackColor = System.Drawing.Color.Yellow;
					break;
				case enumConnectionState.Disconnected:
					this.lbState.BackColor = System.Drawing.Color.Salmon;
					break;
				default:
					break;
			}
			// In TcpServer mode the client count is appended in brackets, e.g. with three clients
			// the label reads the Timing text followed by "  [3]".
			if (_timing.Settings.Layer == CommunicationSettings.enumLayer.TcpServer)
				this.lbState.Text = _timing.ToString() + "  [" + _timing.ConnectedClientsCount.ToString() + "]";
			else
				this.lbState.Text = _timing.ToString();
		}

		private void btnReconnect_Click(object sender, EventArgs e)
		{
			_timing.Reconnect();
		}
		/// <summary>
		/// Items are joined in list order, which is newest first, and each line ends with a
		/// newline. An empty list copies an empty string.
		/// </summary>
		private void CopyLinesToClipboard(object sender, EventArgs e)
		{
			string s = "";
			foreach (string item in lstLinesReceived.Items)
			{
				s += item + System.Environment.NewLine;
			}
			evdaro.Assorted.Environment.CopyToClipboard(s);
		}
		private void picConnection_Click(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Disposing components also releases imageList1, which was created with that container.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// The SetKeyName order fixes image indices 0, 1 and 2, which the handlers above refer to
		/// by number.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimingTest));
			this.lbState = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnReconnect = new System.Windows.Forms.Button();
			this.picConnection = new System.Windows.Forms.PictureBox();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.picBytesReceived = new System.Windows.Forms.PictureBox();
			this.lstRX = new System.Windows.Forms.ListBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.picLineReceived = new System.Windows.Forms.PictureBox();
			this.lstLinesReceived = new System.Windows.Forms.ListBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.picChannel = new System.Windows.Forms.PictureBox();
			this.lstChannels = new System.Windows.Forms.ListBox();
			this.btnLinesToClipboard = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picConnection)).BeginInit();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picBytesReceived)).BeginInit();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picLineReceived)).BeginInit();
			this.groupBox4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picChannel)).BeginInit();
			this.SuspendLayout();
			// 
			// lbState
			// 
			resources.ApplyResources(this.lbState, "lbState");
			this.lbState.Name = "lbState";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnReconnect);
			this.groupBox1.Controls.Add(this.picConnection);
			this.groupBox1.Controls.Add(this.lbState);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// btnReconnect
			// 
			this.btnReconnect.Image = global::evdaro.Communication.Timing.Properties.Resources.fam;
			resources.ApplyResources(this.btnReconnect, "btnReconnect");
			this.btnReconnect.Name = "btnReconnect";
			this.btnReconnect.UseVisualStyleBackColor = true;
			this.btnReconnect.Click += new System.EventHandler(this.btnReconnect_Click);
			// 
			// picConnection
			// 
			resources.ApplyResources(this.picConnection, "picConnection");
			this.picConnection.Name = "picConnection";
			this.picConnection.TabStop = false;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "lc_stop.png");
			this.imageList1.Images.SetKeyName(1, "lc_notify.png");
			this.imageList1.Images.SetKeyName(2, "lc_block.png");
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.picBytesReceived);
			this.groupBox2.Controls.Add(this.lstRX);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// picBytesReceived
			// 
			resources.ApplyResources(this.picBytesReceived, "picBytesReceived");
			this.picBytesReceived.BackColor = System.Drawing.Color.White;
			this.picBytesReceived.Name = "picBytesReceived";
			this.picBytesReceived.TabStop = false;
			// 
			// lstRX
			// 
			resources.ApplyResources(this.lstRX, "lstRX");
			this.lstRX.FormattingEnabled = true;
			this.lstRX.Name = "lstRX";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.picLineReceived);
			this.groupBox3.Controls.Add(this.lstLinesReceived);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// picLineReceived
			// 
			this.picLineReceived.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.picLineReceived, "picLineReceived");
			this.picLineReceived.Name = "picLineReceived";
			this.picLineReceived.TabStop = false;
			this.picLineReceived.Click += new System.EventHandler(this.picConnection_Click);
			// 
			// lstLinesReceived
			// 
			resources.ApplyResources(this.lstLinesReceived, "lstLinesReceived");
			this.lstLinesReceived.FormattingEnabled = true;
			this.lstLinesReceived.Name = "lstLinesReceived";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.picChannel);
			this.groupBox4.Controls.Add(this.lstChannels);
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// picChannel
			// 
			resources.ApplyResources(this.picChannel, "picChannel");
			this.picChannel.BackColor = System.Drawing.Color.White;
			this.picChannel.Name = "picChannel";
			this.picChannel.TabStop = false;
			// 
			// lstChannels
			// 
			resources.ApplyResources(this.lstChannels, "lstChannels");
			this.lstChannels.FormattingEnabled = true;
			this.lstChannels.Name = "lstChannels";
			// 
			// btnLinesToClipboard
			// 
			resources.ApplyResources(this.btnLinesToClipboard, "btnLinesToClipboard");
			this.btnLinesToClipboard.Name = "btnLinesToClipboard";
			this.btnLinesToClipboard.UseVisualStyleBackColor = true;
			this.btnLinesToClipboard.Click += new System.EventHandler(this.CopyLinesToClipboard);
			// 
			// TimingTest
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.btnLinesToClipboard);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TimingTest";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this._TimingTest_FormClosing);
			this.Load += new System.EventHandler(this._TimingTest_Load);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picConnection)).EndInit();
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picBytesReceived)).EndInit();
			this.groupBox3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picLineReceived)).EndInit();
			this.groupBox4.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picChannel)).EndInit();
			this.ResumeLayout(false);

		}
	}
}

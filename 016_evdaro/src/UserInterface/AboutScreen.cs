/*
 * An about window that shows the application name, its version, a web link and a mail link,
 * details of the running process and, when given, a text of third-party licenses. The constructor
 * fills the title, version and mail fields from its arguments and the given assembly. The Load
 * handler then adds the process details and hides the license area when no license text was
 * passed. The OK button and the Escape key close the window, and the static ShowDialog builds one
 * and shows it modally.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;

using evdaro.Assorted;
using evdaro.UserInterface;

namespace evdaro.UserInterface
{
	public class AboutScreen : Form
	{
		private System.Windows.Forms.Button btnClose;
		private string mail;
		private FormHeader header;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.LinkLabel lblWeb;
		private System.Windows.Forms.LinkLabel lblMail;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label lblProcessInfo;
        private TextBox txtLicenses;
        private Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        private string licenses = "";

        public AboutScreen(string appName, Assembly assembly, string mail, string licenses = "", bool hasAlgeFormat = false)
        {
            InitializeComponent();

            // Uses the first open form as owner, or none if no form is open, so that CenterParent
            // places the window over it.
            Owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;

            header.Title = appName;
            this.licenses = licenses;

            var an = assembly.GetName();
            var formattedVersion = an.Version.GetFormattedVersionString();
            // The compilation date is appended only when hasAlgeFormat is false and the version
            // carries such a date.
            if (!hasAlgeFormat && an.Version.HasCompilationDate()) formattedVersion += " (" + an.Version.GetCompilationDate().ToLongDateString() + ")";
            // The version is put in front of the existing label text, which stays on the second
            // line.
            lblVersion.Text = "Version " + formattedVersion + "\n" + lblVersion.Text;

            lblMail.Text = mail;
            this.mail = mail;
            Text = "About " + appName;

            header.Font = new Font("Airbus Special", 18, FontStyle.Bold);
            header.offsetY = 0;
        }

		public AboutScreen(string appName, string mail, string licenses="", bool hasAlgeFormat = false) : this(appName, Assembly.GetCallingAssembly(), mail, licenses, hasAlgeFormat)
		{
        }

		private void AboutScreen_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Escape)	Close();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void AboutScreen_Load(object sender, System.EventArgs e)
		{
			lblProcessInfo.Text = (evdaro.Assorted.Environment.IsX64 ? "x64" : "x86") + " process";

            // If the elevation check throws, the text keeps no elevation part and loading goes on.
            try { lblProcessInfo.Text += ", " + (Vista.IsElevated() ? "elevated" : "not elevated"); }
			catch (Exception) { }

			lblProcessInfo.Text += ", runtime v" + System.Environment.Version.ToString();

            txtLicenses.Text = licenses;
            // With null or empty license text, the height of 186 cuts the form off below the
            // process line, and the license label and box are hidden.
            if (string.IsNullOrEmpty(licenses))
            {
                Height = 186;
                label1.Visible = false;
                txtLicenses.Visible = false;
            }
		}

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("http://www.evdaro.example");
		}

		private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("mailto:" + mail);
		}

		private void pictureBox1_Click(object sender, System.EventArgs e)
		{
		}

		public static void ShowDialog(string appName, string email)
		{
			// Uses the shorter constructor, so the license text is empty and the version comes
			// from the calling assembly.
			AboutScreen abtDlg = new AboutScreen(appName, email);
			abtDlg.ShowDialog();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutScreen));
			this.btnClose = new System.Windows.Forms.Button();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblWeb = new System.Windows.Forms.LinkLabel();
			this.lblMail = new System.Windows.Forms.LinkLabel();
			this.lblProcessInfo = new System.Windows.Forms.Label();
			this.txtLicenses = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.header = new evdaro.UserInterface.FormHeader();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.header.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.btnClose.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.Image")));
			this.btnClose.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnClose.Location = new System.Drawing.Point(387, 89);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(136, 47);
			this.btnClose.TabIndex = 5;
			this.btnClose.Text = "OK";
			this.btnClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.button1_Click);
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(24, 64);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(272, 32);
			this.lblVersion.TabIndex = 8;
			this.lblVersion.Text = "(c) 2025 by Example Software, Jane Doe";
			// 
			// lblWeb
			// 
			this.lblWeb.AutoSize = true;
			this.lblWeb.Location = new System.Drawing.Point(24, 96);
			this.lblWeb.Name = "lblWeb";
			this.lblWeb.Size = new System.Drawing.Size(101, 13);
			this.lblWeb.TabIndex = 9;
			this.lblWeb.TabStop = true;
			this.lblWeb.Text = "www.evdaro.example";
			this.lblWeb.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// lblMail
			// 
			this.lblMail.AutoSize = true;
			this.lblMail.Location = new System.Drawing.Point(160, 96);
			this.lblMail.Name = "lblMail";
			this.lblMail.Size = new System.Drawing.Size(142, 13);
			this.lblMail.TabIndex = 10;
			this.lblMail.TabStop = true;
			this.lblMail.Text = "trackcycling@evdaro.example";
			this.lblMail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
			// 
			// lblProcessInfo
			// 
			this.lblProcessInfo.ForeColor = System.Drawing.Color.Gray;
			this.lblProcessInfo.Location = new System.Drawing.Point(24, 120);
			this.lblProcessInfo.Name = "lblProcessInfo";
			this.lblProcessInfo.Size = new System.Drawing.Size(272, 16);
			this.lblProcessInfo.TabIndex = 11;
			this.lblProcessInfo.Text = "-";
			// 
			// txtLicenses
			// 
			this.txtLicenses.BackColor = System.Drawing.SystemColors.Window;
			this.txtLicenses.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtLicenses.Location = new System.Drawing.Point(25, 167);
			this.txtLicenses.Multiline = true;
			this.txtLicenses.Name = "txtLicenses";
			this.txtLicenses.ReadOnly = true;
			this.txtLicenses.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtLicenses.Size = new System.Drawing.Size(498, 183);
			this.txtLicenses.TabIndex = 12;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 149);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(499, 15);
			this.label1.TabIndex = 13;
			this.label1.Text = "This software contains the following third-party components:";
			// 
			// header
			// 
			this.header.BackColor = System.Drawing.Color.White;
			this.header.Controls.Add(this.pictureBox1);
			this.header.Dock = System.Windows.Forms.DockStyle.Top;
			this.header.DockAtTop = true;
			this.header.FontTitle = new System.Drawing.Font("Arial Black", 14F, System.Drawing.FontStyle.Italic);
			this.header.ForeColorTitle = System.Drawing.Color.Black;
			this.header.Icon = null;
			this.header.Image = null;
			this.header.Location = new System.Drawing.Point(0, 0);
			this.header.Name = "header";
			this.header.Size = new System.Drawing.Size(545, 50);
			this.header.TabIndex = 7;
			this.header.Title = "TrackCycling|07";
			this.header.Title2 = "";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::evdaro.Properties.Resources.evdaro_TimingDataGraphics;
			this.pictureBox1.Location = new System.Drawing.Point(387, 11);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(138, 28);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
			// 
			// AboutScreen
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(545, 366);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtLicenses);
			this.Controls.Add(this.lblProcessInfo);
			this.Controls.Add(this.lblMail);
			this.Controls.Add(this.lblWeb);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.header);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutScreen";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About TrackCycling|07";
			this.Load += new System.EventHandler(this.AboutScreen_Load);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.AboutScreen_KeyUp);
			this.header.ResumeLayout(false);
			this.header.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}

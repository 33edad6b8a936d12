namespace evdaro.Communication.Timing.Usb
{
    partial class TestUi
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TestUi));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblUsbConnection = new System.Windows.Forms.Label();
            this.pbUsbConnection = new System.Windows.Forms.PictureBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblConnectedTimys = new System.Windows.Forms.Label();
            this.pbConnectedTimys = new System.Windows.Forms.PictureBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.pbLines = new System.Windows.Forms.PictureBox();
            this.lbLines = new System.Windows.Forms.ListBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbUsbConnection)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbConnectedTimys)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLines)).BeginInit();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "image0");
            this.imageList1.Images.SetKeyName(1, "image1");
            this.imageList1.Images.SetKeyName(2, "image2");
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblUsbConnection);
            this.groupBox1.Controls.Add(this.pbUsbConnection);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // lblUsbConnection
            // 
            resources.ApplyResources(this.lblUsbConnection, "lblUsbConnection");
            this.lblUsbConnection.Name = "lblUsbConnection";
            // 
            // pbUsbConnection
            // 
            resources.ApplyResources(this.pbUsbConnection, "pbUsbConnection");
            this.pbUsbConnection.Name = "pbUsbConnection";
            this.pbUsbConnection.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblConnectedTimys);
            this.groupBox2.Controls.Add(this.pbConnectedTimys);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // lblConnectedTimys
            // 
            resources.ApplyResources(this.lblConnectedTimys, "lblConnectedTimys");
            this.lblConnectedTimys.Name = "lblConnectedTimys";
            // 
            // pbConnectedTimys
            // 
            resources.ApplyResources(this.pbConnectedTimys, "pbConnectedTimys");
            this.pbConnectedTimys.Name = "pbConnectedTimys";
            this.pbConnectedTimys.TabStop = false;
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.pbLines);
            this.groupBox3.Controls.Add(this.lbLines);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // pbLines
            // 
            resources.ApplyResources(this.pbLines, "pbLines");
            this.pbLines.BackColor = System.Drawing.Color.White;
            this.pbLines.Name = "pbLines";
            this.pbLines.TabStop = false;
            // 
            // lbLines
            // 
            resources.ApplyResources(this.lbLines, "lbLines");
            this.lbLines.FormattingEnabled = true;
            this.lbLines.Name = "lbLines";
            // 
            // TestUi
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.Name = "TestUi";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TestUi_FormClosing);
            this.Load += new System.EventHandler(this.TestUi_Load);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbUsbConnection)).EndInit();
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbConnectedTimys)).EndInit();
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbLines)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.PictureBox pbUsbConnection;
        private System.Windows.Forms.Label lblUsbConnection;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.PictureBox pbConnectedTimys;
        private System.Windows.Forms.Label lblConnectedTimys;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.PictureBox pbLines;
        private System.Windows.Forms.ListBox lbLines;
    }
}

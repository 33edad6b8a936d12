namespace evdaro.UserInterfaces
{
    partial class CommunicationSettingsCollection
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.settingsCollection = new System.Windows.Forms.ListBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonDel = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.communicationSettingsControl1 = new CommunicationSettingsControl();
            this.SuspendLayout();
            // 
            // settingsCollection
            // 
            this.settingsCollection.FormattingEnabled = true;
            this.settingsCollection.Location = new System.Drawing.Point(8, 8);
            this.settingsCollection.Name = "settingsCollection";
            this.settingsCollection.Size = new System.Drawing.Size(256, 134);
            this.settingsCollection.TabIndex = 0;
            this.settingsCollection.SelectedIndexChanged += new System.EventHandler(this.CommunicationSettingsCollection_SelectedIndexChanged);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(440, 144);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // buttonDel
            // 
            this.buttonDel.Enabled = false;
            this.buttonDel.Image = global::evdaro.Communication.Properties.Resources.Delete;
            this.buttonDel.Location = new System.Drawing.Point(40, 144);
            this.buttonDel.Name = "buttonDel";
            this.buttonDel.Size = new System.Drawing.Size(24, 24);
            this.buttonDel.TabIndex = 5;
            this.buttonDel.UseVisualStyleBackColor = true;
            this.buttonDel.Click += new System.EventHandler(this.buttonDel_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Image = global::evdaro.Communication.Properties.Resources.Add;
            this.buttonAdd.Location = new System.Drawing.Point(8, 144);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(24, 24);
            this.buttonAdd.TabIndex = 4;
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // communicationSettingsControl1
            // 
            this.communicationSettingsControl1.Enabled = false;
            this.communicationSettingsControl1.Location = new System.Drawing.Point(272, 8);
            this.communicationSettingsControl1.Name = "communicationSettingsControl1";
            this.communicationSettingsControl1.Size = new System.Drawing.Size(246, 136);
            this.communicationSettingsControl1.TabIndex = 1;
            this.communicationSettingsControl1.PropertyChanged += new CommunicationSettingsControl.PropertyChangedEventHandler(this.communicationSettingsControl1_PropertyChanged);
            // 
            // CommunicationSettingsCollection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(527, 175);
            this.Controls.Add(this.buttonDel);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.communicationSettingsControl1);
            this.Controls.Add(this.settingsCollection);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CommunicationSettingsCollection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Communication settings";
            this.Load += new System.EventHandler(this.Form_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DialogResult_KeyUp);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.ListBox settingsCollection;
        private CommunicationSettingsControl communicationSettingsControl1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonDel;
    }
}

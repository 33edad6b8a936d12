using System;
using System.Drawing;
using System.Windows.Forms;

namespace evdaro.UserInterface
{
    /// <summary>
    /// Settings dialog: a PropertyGrid that edits the given object directly, with OK and Cancel.
    /// </summary>
    public class EditSettings : Form
    {
        private PropertyGrid propertyGrid;
        private Panel panelButtons;
        private Button btnOk;
        private Button btnCancel;

        public EditSettings(object settings)
        {
            InitializeComponent();
            propertyGrid.SelectedObject = settings;
        }

        public void ExpandAll()
        {
            propertyGrid.ExpandAllGridItems();
        }

        private void InitializeComponent()
        {
            this.propertyGrid = new PropertyGrid();
            this.panelButtons = new Panel();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = DockStyle.Fill;
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.TabIndex = 0;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(256, 8);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(80, 25);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(342, 8);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 25);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.btnOk);
            this.panelButtons.Controls.Add(this.btnCancel);
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new Size(430, 41);
            // 
            // EditSettings
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(430, 520);
            this.Controls.Add(this.propertyGrid);
            this.Controls.Add(this.panelButtons);
            this.MinimizeBox = false;
            this.Name = "EditSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

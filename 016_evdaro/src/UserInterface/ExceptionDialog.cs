using System;
using System.Drawing;
using System.Windows.Forms;

using evdaro.Assorted;

namespace evdaro.UserInterface
{
    /// <summary>
    /// Shows an exception with its inner exceptions and stack traces; the text can be copied to
    /// the clipboard.
    /// </summary>
    public class ExceptionDialog : Form
    {
        private Label lblMessage;
        private TextBox txtDetails;
        private Panel panelButtons;
        private Button btnCopy;
        private Button btnClose;

        public ExceptionDialog(Exception ex)
        {
            InitializeComponent();
            lblMessage.Text = ex.ToCombinedString();
            txtDetails.Text = ex.ToFullExceptionString().Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            evdaro.Assorted.Environment.CopyToClipboard(txtDetails.Text);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.txtDetails = new TextBox();
            this.panelButtons = new Panel();
            this.btnCopy = new Button();
            this.btnClose = new Button();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Dock = DockStyle.Top;
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Padding = new Padding(8);
            this.lblMessage.Size = new Size(560, 60);
            this.lblMessage.Text = "An unexpected exception occured.";
            // 
            // txtDetails
            // 
            this.txtDetails.Dock = DockStyle.Fill;
            this.txtDetails.Multiline = true;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.ReadOnly = true;
            this.txtDetails.ScrollBars = ScrollBars.Both;
            this.txtDetails.WordWrap = false;
            this.txtDetails.TabIndex = 2;
            // 
            // btnCopy
            // 
            this.btnCopy.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCopy.Location = new Point(326, 8);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new Size(140, 25);
            this.btnCopy.TabIndex = 1;
            this.btnCopy.Text = "Copy to clipboard";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(472, 8);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(80, 25);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.btnCopy);
            this.panelButtons.Controls.Add(this.btnClose);
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new Size(560, 41);
            // 
            // ExceptionDialog
            // 
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(560, 360);
            this.Controls.Add(this.txtDetails);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.panelButtons);
            this.MinimizeBox = false;
            this.Name = "ExceptionDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Exception";
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

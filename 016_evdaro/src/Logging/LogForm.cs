/*
 * Dockable WinForms window that shows log lines from a Logging instance and mirrors them into a
 * persisted text file. On Load it reads the file's existing lines into the list in file order,
 * then opens the same file for appending and subscribes to LogOccured. New lines are inserted
 * above the loaded ones. Clear empties both the list and the file, closing the form closes the
 * writer, and subclasses can drop categories by overriding IsExcludedCategory.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using WeifenLuo.WinFormsUI.Docking;

namespace evdaro.Logging
{
    public class LogForm : DockContent
    {
        private Logging log;
        private string persistedFilename;
        private StreamWriter logWriter;

        #region Designer
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripButton btnClear;
        protected System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ListBox lbLog;

        /// <summary>
        /// Creates no controls and leaves log null. The Load handler is also not attached, because
        /// InitializeComponent is what wires it.
        /// </summary>
        public LogForm()
        {

        }

        public LogForm(Logging log, string persistedFilename)
        {
            InitializeComponent();

            this.log = log;
            this.persistedFilename = persistedFilename;
        }

        private void DockableLog_Load(object sender, EventArgs e)
        {
            #region Read persisted log
            try
            {
                // If the file is missing or unreadable, the catch below just leaves the list
                // empty.
                StreamReader sr = new StreamReader(persistedFilename);
                while (sr.Peek() > -1)
                {
                    lbLog.Items.Add(sr.ReadLine());
                }
                sr.Close();
            }
            catch (Exception ex)
            {
            }
            #endregion

            #region Write log
            try
            {
                // Append mode keeps the lines just read. AutoFlush is not set here, unlike after
                // Clear, so lines reach the disk when the buffer fills or the writer closes.
                logWriter = new StreamWriter(persistedFilename, true);
            }
            catch (Exception ex)
            {
                logWriter = null;
            }
            #endregion      

            // Subscribes only after the writer is ready, so the very first event can already be
            // mirrored to the file.
            log.LogOccured += new EventHandler<LogEventArgs>(log_LogOccured);
        }

        private void log_LogOccured(object sender, LogEventArgs e)
        {
            if (IsExcludedCategory(e.Category))
            {
                return;
            }

            // Example: a Warning with text "Timeout" and an exception message "refused" gives
            // "14:03:07: Timeout (refused)" with the culture's time pattern. Type and category are
            // not shown.
            string l = e.Timestamp.ToLongTimeString() + ": " + e.Text;
            if (e.Exception != null)
            {
                l += " (" + e.Exception.Message + ")";
            }
            // Inserting at index 0 keeps the newest entry at the top.
            lbLog.Items.Insert(0, l);

            if (logWriter != null)
            {
                logWriter.WriteLine(l);
            }
        }

        protected virtual bool IsExcludedCategory(string category)
        {
            return false;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            lbLog.Items.Clear();

            if (logWriter != null)
            {
                logWriter.Close();
                // Reopening with append set to false truncates the file, so the file matches the
                // emptied list.
                logWriter = new StreamWriter(persistedFilename, false);
                logWriter.AutoFlush = true;
            }
        }

        private void lbLog_DoubleClick(object sender, EventArgs e)
        {
            if (lbLog.SelectedItem == null)
            {
                return;
            }

            // The selected line is both copied to the clipboard and shown in full, since long
            // lines may be cut off in the list.
            Clipboard.SetText(lbLog.SelectedItem.ToString());
            MessageBox.Show(lbLog.SelectedItem.ToString());
        }

        private void LogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (logWriter != null)
            {
                logWriter.Close();
            }
            // The subscription to LogOccured stays after closing. A null writer makes later events
            // skip the file write instead of writing to a closed stream.
            logWriter = null;
        }

        #region DEFAULT
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogForm));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.lbLog = new System.Windows.Forms.ListBox();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnClear});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // btnClear
            // 
            resources.ApplyResources(this.btnClear, "btnClear");
            this.btnClear.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClear.Name = "btnClear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // lbLog
            // 
            resources.ApplyResources(this.lbLog, "lbLog");
            this.lbLog.FormattingEnabled = true;
            this.lbLog.Name = "lbLog";
            this.lbLog.DoubleClick += new System.EventHandler(this.lbLog_DoubleClick);
            // 
            // LogForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lbLog);
            this.Controls.Add(this.toolStrip1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LogForm_FormClosing);
            this.Load += new System.EventHandler(this.DockableLog_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #endregion       

        
    }
}

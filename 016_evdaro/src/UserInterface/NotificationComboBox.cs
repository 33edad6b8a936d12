/*
 * Shows timestamped notification messages in a read-only drop-down list and can also append them
 * to a text log file. Each NotifyAdd call adds and selects a new entry, sets the background to the
 * color for its category and writes a log line if a file is open. A timer then fades the
 * background back to the normal window color, and a mouse click restores that color at once.
 * Setting NotificationFile opens the log, so entries added before it is set are not logged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace evdaro.UserInterface
{
    public class NotificationComboBox : System.Windows.Forms.ComboBox
    {
        Color _notifyColorWarning = Color.Orange;
        Color _notifyColorInformation = Color.Blue;
        Color _notifyColorError = Color.Red;
        /// <summary>
        /// Target color that the fade returns to.
        /// </summary>
        Color backgroundColor = SystemColors.Window;
        Timer tmr;
        /// <summary>
        /// Per-channel step applied on every timer tick.
        /// </summary>
        byte colorIncrement = 5;
        StreamWriter file;
        string filename = "";

        public NotificationComboBox()
        {
            // DropDownList keeps users from typing, so the list only holds entries added by
            // NotifyAdd.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            // The timer runs for the control's whole life and ticks every 100 ms, even when there
            // is nothing to fade.
            tmr = new Timer();
            tmr.Interval = 100;
            tmr.Enabled = true;
            tmr.Tick += new EventHandler(tmr_Tick);
        }
        ~NotificationComboBox()
        {
            if (file != null)
                file.Close();
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A click skips the fade and shows the normal color at once.
            this.BackColor = backgroundColor;
        }
        /// <summary>
        /// Location of the physical file to temporarily log to. If not set, no logging will be performed.
        /// </summary>
        public string NotificationFile
        {
            get
            {
                return filename;
            }
            set
            {
                // If opening the file fails, the property is left empty.
                try
                {
                    // In the designer only the name is stored, so no file is created on disk.
                    if (!this.DesignMode)
                        OpenLogfile(value);
                    filename = value;
                }
                catch (Exception)
                {
                    filename = "";
                }
            }
        }

        /// <summary>
        /// Opens a logfile and readies it for writing.
        /// </summary>		
        private void OpenLogfile(string filename)
        {

            // Closes any previous log before switching files, so only one writer is open at a
            // time.
            if (file != null)
            {
                file.Close();
                file = null;
            }
            // The file is opened for appending, so earlier runs are kept below their own date and
            // time banners.
            file = new StreamWriter(filename, true);
            file.WriteLine("*****************************************");
            file.WriteLine(System.DateTime.Now.ToLongDateString() + ", " + System.DateTime.Now.ToLongTimeString());
            file.WriteLine("*****************************************");
        }

        /// <summary>
        /// Moves each color channel 5 units toward backgroundColor and clamps it to 0–255. Example:
        /// fading from Orange (255,165,0) to white changes G from 165 to 255 in 18 ticks and B from
        /// 0 to 255 in 51 ticks, about 5.1 seconds.
        /// </summary>
        private void tmr_Tick(object sender, EventArgs e)
        {
            int r = BackColor.R;
            int g = BackColor.G;
            int b = backgroundColor.B;

            if (backgroundColor.R < BackColor.R)
                r = BackColor.R - colorIncrement;
            else if (backgroundColor.R > BackColor.R)
                r = BackColor.R + colorIncrement;

            if (backgroundColor.G < BackColor.G)
                g = BackColor.G - colorIncrement;
            else if (backgroundColor.G > BackColor.G)
                g = BackColor.G + colorIncrement;

            if (backgroundColor.B < BackColor.B)
                b = BackColor.B - colorIncrement;
            else if (backgroundColor.B > BackColor.B)
                b = BackColor.B + colorIncrement;

            if (r < 0) r = 0;
            if (r > 255) r = 255;
            if (g < 0) g = 0;
            if (g > 255) g = 255;
            if (b < 0) b = 0;
            if (b > 255) b = 255;

            BackColor = Color.FromArgb(r, g, b);
        }
        #region Notification subroutines

        /// <summary>
        /// Determines the BackColor to use when the NotifyAdd function is called with Category = enumCategory.Warning.
        /// </summary>
        public Color NotifyColorWarning
        {
            get { return _notifyColorWarning; }
            set { _notifyColorWarning = value; }
        }

        /// <summary>
        /// Determines the BackColor to use when the NotifyAdd function is called with Category = enumCategory.Information.
        /// </summary>
        public Color NotifyColorInformation
        {
            get { return _notifyColorInformation; }
            set { _notifyColorInformation = value; }
        }

        /// <summary>
        /// Determines the BackColor to use when the NotifyAdd function is called with Category = enumCategory.Error.
        /// </summary>
        public Color NotifyColorError
        {
            get { return _notifyColorError; }
            set { _notifyColorError = value; }
        }

        /// <summary>
        /// Adds an entry to the control using its property settings for a warning, information or potential error messages.
        /// </summary>				
        public void NotifyAdd(string text, enumCategory category)
        {
            this.Items.Add(System.DateTime.Now.ToLongTimeString() + " - " + text);
            // Selecting the last item makes the newest message the visible one.
            this.SelectedIndex = this.Items.Count - 1;
            switch (category)
            {
                case enumCategory.Error:
                    this.BackColor = _notifyColorError;
                    break;
                case enumCategory.Information:
                    this.BackColor = _notifyColorInformation;
                    break;
                case enumCategory.Warning:
                    this.BackColor = _notifyColorWarning;
                    break;
            }
            // Error and Warning are shorter than Information, so an extra tab lines the message
            // columns up in the log.
            string tabs = "\t";
            if (category == enumCategory.Error || category == enumCategory.Warning)
                tabs = "\t\t";
            if (file != null)
            {
                file.WriteLine(System.DateTime.Now.ToLongTimeString() + "\t" + category.ToString() + tabs + text);
                // Flushing after each line puts every entry on disk right away instead of waiting
                // for the writer to close.
                file.Flush();
            }
        }
        public enum enumCategory
        {
            Warning, Information, Error
        };
        #endregion

    }
}

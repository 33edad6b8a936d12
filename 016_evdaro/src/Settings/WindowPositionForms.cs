/*
 * Restores a Windows Forms form's saved bounds and state and records them on close. It clips the
 * saved rectangle to the virtual screen, converted to whole pixels, places the form, and applies
 * the saved window state straight away in the constructor. FormClosing and FormClosed both record
 * the state, and the bounds when the state is Normal, into the shared settings object; each of
 * these handlers detaches itself after its first run.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace evdaro.Settings
{
    public class WindowPositionForms
    {
        private WindowPositionFormSettings settings;
        private System.Windows.Forms.Form form;

        public WindowPositionForms(WindowPositionFormSettings settings, System.Windows.Forms.Form form)
        {
            this.settings = settings;
            this.form = form;

            // Manual start position makes the form honour the Left and Top set below instead of a
            // default placement.
            form.StartPosition = FormStartPosition.Manual;

            form.FormClosing += new FormClosingEventHandler(Form_FormClosing);
            form.FormClosed += new FormClosedEventHandler(Form_FormClosed);

            if (settings.Rectangle.Height > 0)
            {
                if (settings.Rectangle.Width > 0)
                {
                    Rectangle rectVirtual = new Rectangle((int)SystemParameters.VirtualScreenLeft,
                        (int) SystemParameters.VirtualScreenTop,
                        (int) SystemParameters.VirtualScreenWidth,
                        (int) SystemParameters.VirtualScreenHeight);

                    // Rectangle.Intersect turns non-overlapping rectangles into an empty one of
                    // size 0, so the 50-pixel test keeps the default placement; a partial overlap
                    // shrinks the form to the visible part.
                    rectVirtual.Intersect(settings.Rectangle);

                    if (rectVirtual.Width > 50 && rectVirtual.Height > 50)
                    {
                        form.Left = rectVirtual.Left;
                        form.Top = rectVirtual.Top;
                        form.Width = rectVirtual.Width;
                        form.Height = rectVirtual.Height;
                    }
                }
            }

            // The state is applied at once, before the form is shown, rather than on Load.
            RestorePosition();
        }

        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            form.FormClosing -= new FormClosingEventHandler(Form_FormClosing);

            settings.State = form.WindowState;
            if (settings.State == System.Windows.Forms.FormWindowState.Normal)
                settings.Rectangle = new Rectangle(form.Left, form.Top, form.Width, form.Height);
        }

        private void Form_Load(object sender, System.EventArgs e)
        {
            form.Load -= new EventHandler(Form_Load);
            RestorePosition();
        }

        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            form.FormClosed -= new FormClosedEventHandler(Form_FormClosed);

            // FormClosed runs after FormClosing, so when the close goes ahead these values are the
            // final ones; if a close is cancelled, only this later handler remains attached for
            // the next attempt.
            settings.State = form.WindowState;
            if (settings.State == System.Windows.Forms.FormWindowState.Normal)
                settings.Rectangle = new Rectangle(form.Left, form.Top, form.Width, form.Height);
        }

        private void RestorePosition()
        {
            if (settings.PositionPersistanceEnabled)
            {
                form.WindowState = settings.State;   
            }
        }

        void window_Closed(object sender, EventArgs e)
        {
          
        }
    }

    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(ExpandableConverter<WindowPositionSettings>))]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class WindowPositionFormSettings
    {
        public bool PositionPersistanceEnabled { get; set; }

        public Rectangle Rectangle { get; set; }
        /// <summary>
        /// Stored directly as the Forms enum, whereas the WPF settings keep the state as an int and
        /// a name.
        /// </summary>
        public FormWindowState State { get; set; }

        public WindowPositionFormSettings()
        {
            PositionPersistanceEnabled = true;
        }

        public override string ToString()
        {
            return (PositionPersistanceEnabled ? Wpf.Strings.Enabled : Wpf.Strings.Disabled) ?? "";
        }
    }
}

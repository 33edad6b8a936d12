/*
 * Restores a Windows Forms window's position, size and state from a FormPositionSettings when
 * constructed. When the form closes, it writes them back into the same settings object; this class
 * does not save that object anywhere.
 */
using System.Windows;
using System.Windows.Forms;
using FormWindowState = System.Windows.Forms.FormWindowState;

namespace evdaro.Settings
{
    public class FormPosition
    {
        private FormPositionSettings settings;
        private Form form;

        public FormPosition(FormPositionSettings settings, Form form)
        {
            this.settings = settings;
            this.form = form;
            form.FormClosed += form_FormClosed;
            if (settings.PositionPersistanceEnabled)
            {
                // The saved rectangle is applied only if it has a positive size, its top-left is
                // not left of or above the virtual screen, and it is no wider or taller than the
                // virtual screen. Otherwise the form keeps its own bounds. The window state is
                // applied either way.
                if (settings.Rectangle != null && settings.Rectangle.Height > 0 && settings.Rectangle.Width > 0 &&
                    settings.Rectangle.Left >= SystemInformation.VirtualScreen.Left &&
                    settings.Rectangle.Top >= SystemInformation.VirtualScreen.Top &&
                    settings.Rectangle.Width <= SystemInformation.VirtualScreen.Width &&
                    settings.Rectangle.Height <= SystemInformation.VirtualScreen.Height)
                {
                    form.Location = settings.Rectangle.Location;
                    form.Size = settings.Rectangle.Size;
                }
                form.WindowState = settings.State;
            }
        }

        void form_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Unsubscribes, so the form's event no longer holds this handler after closing.
            form.FormClosed -= form_FormClosed;

            settings.Rectangle = new System.Drawing.Rectangle(form.Location, form.Size);
            settings.State = form.WindowState;
        }
    }
}

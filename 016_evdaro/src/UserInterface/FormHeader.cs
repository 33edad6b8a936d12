using System;
using System.Drawing;
using System.Windows.Forms;

namespace evdaro.UserInterface
{
    /// <summary>
    /// Header strip of a form: an optional image or icon at the left, then Title drawn in
    /// FontTitle and Title2 below it in the control's Font.
    /// </summary>
    public class FormHeader : UserControl
    {
        string title = "";
        string title2 = "";
        Font fontTitle = new Font("Arial", 14F, FontStyle.Bold);
        Color foreColorTitle = Color.Black;
        Icon icon;
        Image image;

        /// <summary>
        /// Vertical offset in pixels of the title texts.
        /// </summary>
        public int offsetY = 6;

        public FormHeader()
        {
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;
            this.BackColor = Color.White;
        }

        public string Title
        {
            get { return title; }
            set { title = value ?? ""; Invalidate(); }
        }

        public string Title2
        {
            get { return title2; }
            set { title2 = value ?? ""; Invalidate(); }
        }

        public Font FontTitle
        {
            get { return fontTitle; }
            set { fontTitle = value; Invalidate(); }
        }

        public Color ForeColorTitle
        {
            get { return foreColorTitle; }
            set { foreColorTitle = value; Invalidate(); }
        }

        public Icon Icon
        {
            get { return icon; }
            set { icon = value; Invalidate(); }
        }

        public Image Image
        {
            get { return image; }
            set { image = value; Invalidate(); }
        }

        public bool DockAtTop
        {
            get { return Dock == DockStyle.Top; }
            set { Dock = value ? DockStyle.Top : DockStyle.None; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            int x = 8;
            if (image != null)
            {
                e.Graphics.DrawImage(image, x, (Height - image.Height) / 2, image.Width, image.Height);
                x += image.Width + 8;
            }
            else if (icon != null)
            {
                e.Graphics.DrawIcon(icon, x, (Height - icon.Height) / 2);
                x += icon.Width + 8;
            }

            int y = offsetY;
            using (Brush brush = new SolidBrush(foreColorTitle))
            {
                Font font = fontTitle ?? Font;
                e.Graphics.DrawString(title, font, brush, x, y);
                y += (int)Math.Ceiling(e.Graphics.MeasureString(title.Length > 0 ? title : " ", font).Height);
                if (title2.Length > 0)
                    e.Graphics.DrawString(title2, Font, brush, x, y);
            }
        }
    }
}

// Stand-in for ObjectListView's BrightIdeasSoftware.BaseRenderer: the base a cell renderer draws from.
using System.Drawing;

namespace BrightIdeasSoftware
{
    public class BaseRenderer
    {
        /// <summary>The value of the cell being drawn.</summary>
        public object Aspect { get; set; }

        /// <summary>Pixels left between images drawn side by side.</summary>
        public int Spacing { get; set; } = 1;

        public virtual void Render(Graphics g, Rectangle r) => DrawBackground(g, r);

        public virtual void DrawBackground(Graphics g, Rectangle r)
        {
            g.FillRectangle(SystemBrushes.Window, r);
        }

        /// <summary>The selector itself when it is an image, otherwise no image.</summary>
        public virtual Image GetImage(object imageSelector) => imageSelector as Image;

        /// <summary>Places inner at the left of outer, centred vertically.</summary>
        public virtual Rectangle AlignRectangle(Rectangle outer, Rectangle inner)
        {
            inner.X = outer.X;
            inner.Y = outer.Y + (outer.Height - inner.Height) / 2;
            return inner;
        }
    }
}

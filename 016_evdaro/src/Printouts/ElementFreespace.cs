/*
 * Declares a report element with no content of its own, which passes its position and offsets to
 * ElementBase and shows on all pages.
 */
using System.Drawing;
using System.Runtime.Serialization.Json;

namespace evdaro.Printouts
{
    public class ElementFreespace : ElementBase
    {
        public ElementFreespace(BaseStyle parent, int page, System.Drawing.PointF topleft, int offsetL, int offsetT, System.Drawing.PointF bottomRight, int offsetR, int offsetB) :
            base(parent, page, topleft, offsetL, offsetT, bottomRight, offsetR, offsetB, enumVisibleOnPages.AllPages)
        {
        }
    }
}

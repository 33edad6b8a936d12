using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Screens.Designer.Layout
{
    /// <summary>
    /// Adds an adorner of a type to an element once and removes the adorners of a type; both do
    /// nothing while the element has no adorner layer.
    /// </summary>
    public static class Adorners
    {
        public static void AddAdorner(this UIElement element, Type adornerType)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null || (layer.GetAdorners(element)?.Any(a => a.GetType() == adornerType) ?? false))
                return;
            layer.Add((Adorner)Activator.CreateInstance(adornerType, element));
        }

        public static void RemoveAdorner(this UIElement element, Type adornerType)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            foreach (Adorner adorner in layer?.GetAdorners(element)?.Where(a => a.GetType() == adornerType).ToList() ?? new System.Collections.Generic.List<Adorner>())
                layer.Remove(adorner);
        }
    }

    /// <summary>
    /// Frames the element under the mouse or selected in the designer.
    /// </summary>
    public class HoveredElementAdorner : Adorner
    {
        private static readonly Pen Frame = new Pen(Brushes.Orange, 1) { DashStyle = DashStyles.Dash };

        public HoveredElementAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(null, Frame, new Rect(AdornedElement.RenderSize));
        }
    }
}

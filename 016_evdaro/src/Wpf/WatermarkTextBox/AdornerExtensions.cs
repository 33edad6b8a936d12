using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace evdaro.Wpf.WatermarkTextBox;

/// <summary>
/// Adds an adorner to an element's adorner layer once, and removes the adorners of a type; both do
/// nothing while the element has no adorner layer yet.
/// </summary>
public static class AdornerExtensions
{
    public static void TryAddAdorner(UIElement element, Adorner adorner)
    {
        var layer = AdornerLayer.GetAdornerLayer(element);
        if (layer == null || (layer.GetAdorners(element)?.Contains(adorner) ?? false))
            return;
        layer.Add(adorner);
    }

    public static void TryRemoveAdorners<T>(UIElement element) where T : Adorner
    {
        var layer = AdornerLayer.GetAdornerLayer(element);
        foreach (var adorner in layer?.GetAdorners(element)?.OfType<T>().ToList() ?? new System.Collections.Generic.List<T>())
            layer.Remove(adorner);
    }
}

using System.Windows;
using System.Windows.Media;

namespace evdaro.ImpulseCollector
{
    internal static class VisualTreeExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T. A submenu's items stand in a popup of their own, outside
        /// the visual tree of their menu, so the logical parent is followed where there is one.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child;
            while ((parent = LogicalTreeHelper.GetParent(parent) ?? (parent is Visual ? VisualTreeHelper.GetParent(parent) : null)) != null)
            {
                if (parent is T found) return found;
            }
            return null;
        }
    }
}

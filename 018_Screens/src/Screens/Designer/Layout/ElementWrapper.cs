/*
 * Wraps one layout element for display and exposes its name and runtime type name. ToString
 * substitutes "(no name)" only for a null Name, and ToString, Name and TypeName throw if Element
 * is null.
 */
using System.Windows;

namespace Screens.Designer.Layout
{
    public class ElementWrapper
    {
        private FrameworkElement _element;
        public FrameworkElement Element
        {
            get { return _element; }
            set { _element = value; }
        }

        public ElementWrapper(FrameworkElement element)
        {
            Element = element;
        }

        public override string ToString()
        {
            return $"{Element.Name ?? "(no name)"} ({Element.GetType().Name})";
        }

        public string Name { get { return Element.Name; } }
        public string TypeName { get { return Element.GetType().Name; } }
    }
}

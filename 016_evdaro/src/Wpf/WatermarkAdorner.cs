/*
 * Draws a half-transparent hint over a control, offset to where the control's content begins. It
 * is hidden from hit testing so clicks pass through to the control, and it shows or hides along
 * with that control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Control = System.Windows.Controls.Control;

namespace evdaro.Wpf;

internal class WatermarkAdorner : Adorner
{
    private readonly ContentPresenter contentPresenter;

    public WatermarkAdorner(UIElement adornedElement,
        object watermark)
        : base(adornedElement)
    {
        IsHitTestVisible = false;

        contentPresenter = new ContentPresenter();
        contentPresenter.Content = watermark;
        contentPresenter.ToolTip = watermark;
        contentPresenter.Opacity = 0.5;
        // Only the left and top are offset: a left margin of 2 plus a left padding of 4 puts the
        // hint 6 units in.
        contentPresenter.Margin = new Thickness(Control.Margin.Left + Control.Padding.Left,
            Control.Margin.Top + Control.Padding.Top, 0, 0);

        // List-like controls get the hint centred. A ComboBox keeps the top-left offset like a
        // text field.
        if (Control is ItemsControl and not ComboBox)
        {
            contentPresenter.VerticalAlignment = VerticalAlignment.Center;
            contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
        }

        var binding = new System.Windows.Data.Binding("IsVisible");
        binding.Source = adornedElement;
        binding.Converter = new BooleanToVisibilityConverter();
        SetBinding(VisibilityProperty, binding);
    }

    protected override int VisualChildrenCount => 1;

    /// <summary>
    /// The cast throws if the adorned element is not a Control.
    /// </summary>
    private Control Control =>
        (Control)AdornedElement;

    protected override Visual GetVisualChild(int index)
    {
        return contentPresenter;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        // Sized to the control's rendered size rather than the given constraint, so the hint
        // covers exactly the control.
        contentPresenter.Measure(Control.RenderSize);
        return Control.RenderSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        contentPresenter.Arrange(new Rect(finalSize));
        return finalSize;
    }
}

/*
 * Shows a grey label inside an empty TextBox until the user focuses it or types. The behavior
 * builds one TextBlockAdorner on the box's Loaded event from its Label and LabelStyle values.
 * Then, on every load, text change and focus change, it adds or removes that adorner depending on
 * the box's current text and focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace evdaro.Wpf.WatermarkTextBox;

public class TextBlockAdorner : Adorner
{
    private readonly TextBlock adornerTextBlock;
    private readonly Size sourceSize;

    public TextBlockAdorner(UIElement adornedElement,
        string label,
        Style labelStyle)
        : base(adornedElement)
    {
        // With no style given, a default is built. It indents left-aligned boxes by 8 and centres
        // the label in boxes with any other alignment. It reads TextAlignment, so the element must
        // be a TextBox.
        if (labelStyle == null)
        {
            labelStyle = new Style();
            labelStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty,
                SystemColors.ControlDarkBrush));
            labelStyle.Setters.Add(new Setter(OpacityProperty, 0.8));
            labelStyle.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));

            if ((adornedElement as TextBox).TextAlignment == TextAlignment.Left)
                labelStyle.Setters.Add(new Setter(MarginProperty, new Thickness(8, 2, 2, 2)));
            else
                labelStyle.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Center));
        }

        adornerTextBlock = new TextBlock { Style = labelStyle, Text = label };
        // Kept fixed from construction, so measuring and arranging always use the size the box had
        // when the adorner was created.
        sourceSize = adornedElement.RenderSize;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        adornerTextBlock.Measure(sourceSize);
        // Returns the full constraint so the adorner layer gives it the whole area, while the
        // label itself is laid out within sourceSize.
        return constraint;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        adornerTextBlock.Arrange(new Rect(sourceSize));
        return finalSize;
    }

    protected override Visual GetVisualChild(int index)
    {
        return adornerTextBlock;
    }

    protected override int VisualChildrenCount => 1;
}

public class TextBoxWatermarkBehavior : Behavior<TextBox>
{
    /// <summary>
    /// Registered as attached, yet the Label and LabelStyle accessors below read them from the
    /// behavior instance itself.
    /// </summary>
    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.RegisterAttached("Label", typeof(string), typeof(TextBoxWatermarkBehavior));

    public static readonly DependencyProperty LabelStyleProperty =
        DependencyProperty.RegisterAttached("LabelStyle", typeof(Style), typeof(TextBoxWatermarkBehavior));

    /// <summary>
    /// Built once and then reused, so later changes to Label or LabelStyle do not reach a label
    /// that already exists.
    /// </summary>
    private TextBlockAdorner adorner;

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public Style LabelStyle
    {
        get => (Style)GetValue(LabelStyleProperty);
        set => SetValue(LabelStyleProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Loaded += AssociatedObject_Loaded;
        AssociatedObject.TextChanged += AssociatedObject_TextChanged;
        AssociatedObject.GotFocus += AssociatedObject_GotFocus;
        AssociatedObject.LostFocus += AssociatedObject_LostFocus;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.Loaded -= AssociatedObject_Loaded;
        AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
        AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
        AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
    }

    private void AssociatedObject_TextChanged(object sender,
        TextChangedEventArgs e)
    {
        // Before Loaded has run, the adorner is null, so text and focus events do nothing.
        UpdateAdorner();
    }

    private void AssociatedObject_Loaded(object sender,
        RoutedEventArgs e)
    {
        CreateAdornerIfNeeded();
        UpdateAdorner();
    }

    private void CreateAdornerIfNeeded()
    {
        if (adorner == null) adorner = new TextBlockAdorner(AssociatedObject, Label, LabelStyle);
    }

    private void AssociatedObject_LostFocus(object sender,
        RoutedEventArgs e)
    {
        UpdateAdorner();
    }

    private void AssociatedObject_GotFocus(object sender,
        RoutedEventArgs e)
    {
        UpdateAdorner();
    }

    private void UpdateAdorner()
    {
        if (adorner == null)
            return;

        // The label shows only when the box is both empty and unfocused. For example, an empty box
        // that gains focus has its label removed, and gets it back when focus leaves.
        if (!string.IsNullOrEmpty(AssociatedObject.Text) || AssociatedObject.IsFocused)
            AdornerExtensions.TryRemoveAdorners<TextBlockAdorner>(AssociatedObject);
        else
            AdornerExtensions.TryAddAdorner(AssociatedObject, adorner);
    }
}

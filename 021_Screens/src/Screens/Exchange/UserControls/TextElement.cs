/*
 * Draws one string itself in OnRender, placing it by left, right, centre or decimal-point
 * alignment, and can shorten it with an ending or shrink its font until it fits. GetFormattedText
 * reads a private working font size that is reset from FontSize at each measure and render.
 * ScaleText can lower that size, and every later formatting in the same pass then follows it. Text
 * containing line breaks under a non-left alignment is split and drawn line by line; otherwise one
 * FormattedText is drawn, centred vertically. MeasureOverride requests the unwrapped text size,
 * clamped to the space offered.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Screens.Exchange.UserControls
{
    /// <summary>
    /// Element content in XAML, such as text between the tags, is assigned to Text.
    /// </summary>
    [ContentProperty("Text")]
    public class TextElement : Control
    {
        /// <summary>
        /// Category name under which the public properties are grouped in a designer's property
        /// grid.
        /// </summary>
        public const string catTextBlock = "TextBlock";

        public enum TextAlignments
        {
            Left,
            Right,
            Center,
            /// <summary>
            /// Puts the last '.' of Text at DecimalPointPadding from the right edge; text without a
            /// point is right-aligned.
            /// </summary>
            DecimalPoint,
        }

        /// <summary>
        /// Trim and TrimLastWord cut the text to fit (see TrimText), Scale lowers the font size
        /// until it fits, and NoTrimming draws the text unchanged.
        /// </summary>
        public enum Trimmings
        {
            NoTrimming,
            TrimLastWord,
            Trim,
            Scale,
        }

        /// <summary>
        /// Appended to every candidate prefix while TrimText measures, so a kept prefix leaves room
        /// for it.
        /// </summary>
        private string trimEnding = ".";
        /// <summary>
        /// Working font size used by GetFormattedText. It is reset to FontSize at each render and
        /// measure and lowered by ScaleText.
        /// </summary>
        private double fontSize = 1;

        /// <summary>
        /// Properties registered with AffectsMeasure and AffectsRender make the layout system
        /// measure and redraw the control when they change.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof (string), typeof (TextElement), new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
            "TextAlignment", typeof (TextAlignments), typeof (TextElement), new FrameworkPropertyMetadata(TextAlignments.Left,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Default gap of 20 units between the right side of the decimal point and the right edge
        /// of the text area.
        /// </summary>
        public static readonly DependencyProperty DecimalPointPaddingProperty = DependencyProperty.Register(
            "DecimalPointPadding", typeof (double), typeof (TextElement), new FrameworkPropertyMetadata((double) 20,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register(
            "TextTrimming", typeof (Trimmings), typeof (TextElement), new FrameworkPropertyMetadata(Trimmings.NoTrimming,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Registered with AffectsRender only, so toggling it redraws without a new measure pass.
        /// </summary>
        public static readonly DependencyProperty StrikeThroughProperty = DependencyProperty.Register(
            "StrikeThrough", typeof (bool), typeof (TextElement), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// NaN by default; the value is passed on as LineHeight to every FormattedText this control
        /// creates.
        /// </summary>
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register(
        "LineHeight", typeof(double), typeof(TextElement), new FrameworkPropertyMetadata(double.NaN,
                FrameworkPropertyMetadataOptions.AffectsRender));

        [Localizability(LocalizationCategory.Text)]
        [System.ComponentModel.Category(catTextBlock)]
        public string Text
        {
            get { return (string) GetValue(TextProperty) ?? ""; }
            set
            {
                // Sets through this wrapper turn null into empty; XAML and bindings call SetValue
                // directly, so the getter also reads null as empty.
                if (value == null)
                    value = "";
                SetValue(TextProperty, value);
            }
        }

        [System.ComponentModel.Category(catTextBlock)]
        public TextAlignments TextAlignment
        {
            get { return (TextAlignments) GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        [System.ComponentModel.Category(catTextBlock)]
        public double DecimalPointPadding
        {
            get { return (double) GetValue(DecimalPointPaddingProperty); }
            set { SetValue(DecimalPointPaddingProperty, value); }
        }

        [System.ComponentModel.Category(catTextBlock)]
        public Trimmings TextTrimming
        {
            get { return (Trimmings)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        [System.ComponentModel.Category(catTextBlock)]
        public bool StrikeThrough
        {
            get { return (bool)GetValue(StrikeThroughProperty); }
            set { SetValue(StrikeThroughProperty, value); }
        }

        [System.ComponentModel.Category(catTextBlock)]
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // An explicit Width or Height wins over the arranged RenderSize. Only horizontal
            // padding is subtracted, so vertical centring uses the full height.
            var actualWidth = !double.IsNaN(Width) ? Width : RenderSize.Width;
            var actualHeight = !double.IsNaN(Height) ? Height : RenderSize.Height;
            actualWidth -= Padding.Left + Padding.Right;
            var background = Background;
            if (background != null)
            {
                // The rectangle starts at minus the margin and grows by the margin on every side,
                // so the background reaches into the margin area.
                dc.DrawRectangle(background, null, new Rect(0 - Margin.Left, 0 - Margin.Top,
                    actualWidth + Margin.Left + Margin.Right, actualHeight + Margin.Top + Margin.Bottom));
            }
            // Reset before formatting so that a smaller size left by an earlier ScaleText does not
            // carry over into this pass.
            fontSize = FontSize;
            FormattedText formattedText = GetFormattedText(Text);
            var point = new Point(0, 0);
            
                switch (TextTrimming)
                {
                    case Trimmings.TrimLastWord:
                    case Trimmings.Trim:
                        // Both trimming modes share TrimText, which tells them apart by reading
                        // TextTrimming itself.
                        formattedText = TrimText(actualWidth, formattedText);
                        break;
                    case Trimmings.Scale:
                        // Returns text at a possibly lowered working font size, which every later
                        // GetFormattedText call in this pass also uses.
                        formattedText = ScaleText(actualWidth, actualHeight, formattedText);
                        break;
                    case Trimmings.NoTrimming:
                        break;
                }

                // Centres the whole block vertically, e.g. area height 100 and text height 40 give
                // Y = 30. Taller text gives a negative Y and overflows equally above and below.
                point.Y = (actualHeight - formattedText.Height) / 2;
                // Only multi-line text that is not left-aligned is split; left-aligned multi-line
                // text is drawn as a single FormattedText.
                if (Text.Contains("\n") && TextAlignment != TextAlignments.Left)
                {
                    double y = point.Y;

                    // StringReader.ReadLine splits on \n, \r or \r\n and drops the break
                    // characters.
                    using (var sr = new StringReader(Text))
                    {
                        while (sr.Peek() >= 0)
                        {
                            var line = sr.ReadLine();
                            // Each line is formatted afresh from Text at the working font size, so
                            // a scaled size carries over but a trimmed result does not.
                            formattedText = GetFormattedText(line);
                            switch (TextAlignment)
                            {
                                case TextAlignments.Center:
                                    point.X = (actualWidth - formattedText.Width) / 2;
                                    break;
                                case TextAlignments.Right:
                                    point.X = actualWidth - formattedText.Width;
                                    break;
                                case TextAlignments.DecimalPoint:
                                    // When Text contains a point, X comes from the whole Text
                                    // rather than from this line, so every line gets the same X.
                                    point = GetXForDecimalPointAlignment(actualWidth, formattedText, point);
                                    break;
                                case TextAlignments.Left:
                                    break;
                            }
                            // Left padding is added after alignment because actualWidth already
                            // excludes both paddings.
                            point.X = point.X + Padding.Left;

                            point.Y = y;
                            dc.DrawText(formattedText, point);

                            // Each following line starts below the previous one by that line's own
                            // height, beginning from the centred top.
                            y += formattedText.Height;
                        }
                    }
                }
                else {

                    switch (TextAlignment)
                    {
                        case TextAlignments.Center:
                            point.X = (actualWidth - formattedText.Width) / 2;
                            break;
                        case TextAlignments.Right:
                            point.X = actualWidth - formattedText.Width;
                            break;
                        case TextAlignments.DecimalPoint:
                            point = GetXForDecimalPointAlignment(actualWidth, formattedText, point);
                            break;
                        case TextAlignments.Left:
                            break;
                    }
                    point.X = point.X + Padding.Left;
                    // Strikethrough is applied only in this single-block branch.
                    if (StrikeThrough)
                    {
                        // A null pen draws the line with the text's brush at the font's
                        // recommended thickness.
                        formattedText.SetTextDecorations(
                            new TextDecorationCollection(
                                new[]
                                {
                                    new TextDecoration(TextDecorationLocation.Strikethrough, null, 0,
                                        TextDecorationUnit.Pixel,
                                        TextDecorationUnit.Pixel)
                                }));
                    }
                    dc.DrawText(formattedText, point);
                }
            
        }

        /// <summary>
        /// Lowers the working font size in 0.1 steps, reformatting Text each time, until the text
        /// fits both width and height or the size reaches 1. For example, FontSize 20 with text 250
        /// wide in a 200-wide area stops roughly at 16 after about 40 steps. Each step is the float
        /// 0.1f widened to double, so sizes are not exact tenths.
        /// </summary>
        private FormattedText ScaleText(double width, double height, FormattedText formattedText)
        {
            // The fontSize > 1 bound ends the loop; text that still overflows at that size is
            // returned as it is.
            while ((formattedText.Width > width || formattedText.Height > height) && fontSize > 1)
            {
                fontSize -= 0.1f;
                formattedText = GetFormattedText(Text);
            }
            return formattedText;
        }

        /// <summary>
        /// Builds ever longer prefixes of Text, measures each with trimEnding appended, and keeps
        /// the longest one that fits. Apart from the first width check, the formattedText argument
        /// is not used.
        /// </summary>
        private FormattedText TrimText(double width, FormattedText formattedText)
        {
            if (formattedText.Width <= width)
            {
                return formattedText;
            }
            var text = Text;
            FormattedText lastFormattedText = null;
            FormattedText lastFormattedTextTrimLastWord = null;
            bool lastCharWasSeperator = false;
            bool currentCharIsSeperator = false;
            for (int i = 0; i < text.Length; i++)
            {
                var currentText = text.Substring(0, i + 1);
                var currentFormattedText = GetFormattedText(currentText + trimEnding);
                // Punctuation and Unicode separators such as spaces count as word breaks.
                currentCharIsSeperator = char.IsPunctuation(text, i) || char.IsSeparator(text, i);
                if (currentCharIsSeperator)
                {
                    // This is set before the width check: if this separator is where the text
                    // overflows, the result is the text before it, with no ending.
                    lastFormattedText = GetFormattedText(text.Substring(0, i));
                }
                // Stops at the first prefix whose width plus ending exceeds the area, since every
                // later prefix is longer.
                if (currentFormattedText.Width > width)
                {
                    break;
                }
                if (currentCharIsSeperator)
                {
                    // A separator that fits is kept without the ending, e.g. "Hello," rather than
                    // "Hello,.".
                    lastFormattedText = GetFormattedText(text.Substring(0, i + 1));
                }
                else
                {
                    // Any other prefix that fits keeps the appended ending, e.g. "Hel.".
                    lastFormattedText = currentFormattedText;
                }

                // Records the prefix through the first character after a separator, with the
                // ending. For "Hello World" where "Hello Wo." still fits, TrimLastWord yields
                // "Hello W." and Trim yields "Hello Wo.".
                if (TextTrimming == Trimmings.TrimLastWord && lastCharWasSeperator)
                {
                    lastFormattedTextTrimLastWord = currentFormattedText;
                }
                lastCharWasSeperator = currentCharIsSeperator;
            }
            // Reached when nothing fitted and no separator was seen, e.g. the first character plus
            // the ending is already too wide; empty text is drawn.
            if (lastFormattedText == null)
            {
                lastFormattedText = GetFormattedText(string.Empty);
            }
            switch (TextTrimming)
            {
                case Trimmings.TrimLastWord:
                    // Falls back to the plain trimmed prefix when no word start was recorded.
                    return lastFormattedTextTrimLastWord != null ? lastFormattedTextTrimLastWord : lastFormattedText;
                case Trimmings.Trim:
                    return lastFormattedText;
                default:
                    // From OnRender only Trim and TrimLastWord reach this switch; any other mode
                    // throws.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the given point with X set so that the last '.' in Text ends DecimalPointPadding
        /// from the right. For example, width 200, "12." measuring 30 and padding 20 give X = 150.
        /// A point at index 0 measures an empty prefix, so X = width - padding.
        /// </summary>
        private Point GetXForDecimalPointAlignment(double width, FormattedText formattedText, Point Point)
        {
            if (Text.Contains("."))
            {
                var decimalPointIndex = Text.LastIndexOf(".");
                var integerPartWithPoint = decimalPointIndex > 0 ? Text.Substring(0, decimalPointIndex + 1) : "";
                var formattedIntegerPart = GetFormattedText(integerPartWithPoint);
                Point.X = width - formattedIntegerPart.Width - DecimalPointPadding;
            }
            else
            {
                // Without a point the text is right-aligned by its own width.
                Point.X = width - formattedText.Width;
            }
            return Point;
        }

        /// <summary>
        /// Formats at the working fontSize, not FontSize, using the current UI culture,
        /// left-to-right flow, the Foreground brush and the LineHeight property.
        /// </summary>
        private FormattedText GetFormattedText(string text)
        {
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, Foreground) { LineHeight = LineHeight };
        }

        /// <summary>
        /// No MaxTextWidth is set, so the text never wraps and only explicit line breaks add
        /// height. The working size is reset to FontSize before measuring.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            fontSize = FontSize;
            var formattedText = GetFormattedText(Text);
            // Each side is the smaller of the text size and the available size; infinite available
            // space yields the natural text size.
            return new Size(
                formattedText.Width < availableSize.Width ? formattedText.Width : availableSize.Width,
                formattedText.Height < availableSize.Height ? formattedText.Height : availableSize.Height);
        }
    }
}

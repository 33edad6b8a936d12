/*
 * Draws text one character at a time, so that characters other than punctuation and separators can
 * sit in equal-width cells. GetSize turns Text into a MyFormattedTexts list of per-character
 * FormattedText objects and their cell widths, using a private working font size. OnRender
 * optionally shrinks that size, aligns the whole row, then draws each character centred in its
 * cell and moves on by the cell width. Decimal alignment uses the width in front of the first '.'
 * as reported by MyFormattedTexts. All characters are drawn on one row at the same Y, with no
 * trimming or line splitting.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Globalization;
using System.Windows.Media;
using System;

namespace Screens.Exchange.UserControls
{
    [ContentProperty("Text")]
    public class TextElement2 : Control
    {
        public const string catTextBlock = "TextBlock";

        public enum TextAlignments
        {
            Left,
            Right,
            Center,
            DecimalPoint,
        }

        /// <summary>
        /// Offers only no change or shrinking; shrinking here checks width only.
        /// </summary>
        public enum Trimmings
        {
            NoTrimming,
            Scale,
        }

        private string trimEnding = ".";
        /// <summary>
        /// Working font size used by GetFormattedText. It is reset to FontSize at each render and
        /// measure and lowered by ScaleText.
        /// </summary>
        private double fontSize = 1;

        /// <summary>
        /// Changes to Text also run PropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof (string), typeof (TextElement2), new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender, PropertyChangedCallback));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
            "TextAlignment", typeof (TextAlignments), typeof (TextElement2), new FrameworkPropertyMetadata(TextAlignments.Left,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DecimalPointPaddingProperty = DependencyProperty.Register(
            "DecimalPointPadding", typeof (double), typeof (TextElement2), new FrameworkPropertyMetadata((double) 20,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register(
            "TextTrimming", typeof (Trimmings), typeof (TextElement2), new FrameworkPropertyMetadata(Trimmings.NoTrimming,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Width of each fixed cell; 0 or less leaves every character at its natural width.
        /// </summary>
        public static readonly DependencyProperty CharacterSpacingProperty = DependencyProperty.Register(
        "CharacterSpacing", typeof(double), typeof(TextElement2), new FrameworkPropertyMetadata((double)0,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// When true, every character gets the CharacterSpacing cell, including punctuation,
        /// separators and text without a '.'.
        /// </summary>
        public static readonly DependencyProperty ForceCharacterSpacingProperty = DependencyProperty.Register(
            "ForceCharacterSpacing", typeof(bool), typeof(TextElement2), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        [System.ComponentModel.Category(catTextBlock)]
        [Localizability(LocalizationCategory.Text)]
        public string Text
        {
            get { return (string) GetValue(TextProperty) ?? ""; }
            set
            {
                if (value == null)
                    value = "";
                SetValue(TextProperty, value);
            }
        }

        [System.ComponentModel.Category(catTextBlock)]
        public TextAlignments TextAlignment
        {
            get { return (TextAlignments)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        [System.ComponentModel.Category(catTextBlock)]
        public double DecimalPointPadding
        {
            get { return (double)GetValue(DecimalPointPaddingProperty); }
            set { SetValue(DecimalPointPaddingProperty, value); }
        }

        [System.ComponentModel.Category(catTextBlock)]
        public Trimmings TextTrimming
        {
            get { return (Trimmings) GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        [System.ComponentModel.Category(catTextBlock)]
        public double CharacterSpacing
        {
            get { return (double)GetValue(CharacterSpacingProperty); }
            set { SetValue(CharacterSpacingProperty, value); }
        }

        [System.ComponentModel.Category(catTextBlock)]
        public bool ForceCharacterSpacing
        {
            get { return (bool)GetValue(ForceCharacterSpacingProperty); }
            set { SetValue(ForceCharacterSpacingProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // An explicit Width or Height wins over RenderSize; only horizontal padding is
            // removed.
            var actualWidth = !double.IsNaN(Width) ? Width : RenderSize.Width;
            var actualHeight = !double.IsNaN(Height) ? Height : RenderSize.Height;
            actualWidth -= Padding.Left + Padding.Right;
            var background = Background;
            if (background != null)
            {
                // The background reaches into the margin on every side.
                dc.DrawRectangle(background, null, new Rect(0 - Margin.Left, 0 - Margin.Top,
                    actualWidth + Margin.Left + Margin.Right, actualHeight + Margin.Top + Margin.Bottom));
            }
            // Reset so that a working size left by an earlier ScaleText does not carry over into
            // this pass.
            fontSize = FontSize;
            MyFormattedTexts formattedTexts = GetSize(Text);
            var point = new Point(0, 0);

            switch (TextTrimming)
            {
                case Trimmings.NoTrimming:
                    break;
                case Trimmings.Scale:
                    // Only the row width is checked when scaling.
                    formattedTexts = ScaleText(actualWidth, formattedTexts);
                    break;
            }
            // Row height is the tallest character's height, and Y centres it, e.g. area 100 and
            // height 40 give Y = 30.
            double height = formattedTexts.Height;
            point.Y = (actualHeight - height) / 2;

            switch (TextAlignment)
            {
                case TextAlignments.Center:
                    // The width used here includes the cells, e.g. four 30-wide cells in a
                    // 200-wide area give X = 40.
                    point.X = (actualWidth - formattedTexts.Width) / 2;
                    break;
                case TextAlignments.Right:
                    point.X = actualWidth - formattedTexts.Width;
                    break;
                case TextAlignments.DecimalPoint:
                    point = GetXForDecimalPointAlignment(actualWidth, formattedTexts, point);
                    break;
                case TextAlignments.Left:
                    break;
            }
            // Left padding is added after alignment since actualWidth already excludes both
            // paddings.
            point.X = point.X + Padding.Left;
            foreach (var textElem in formattedTexts.Characters)
            {
                var formattedText = textElem.FormattedText;
                double charWidth = formattedText.Width;
                

                double myOffset = 0;

                // Centres a glyph that is narrower than its cell. With cell 30 and glyph 18 the
                // offset is 6, the glyph is drawn at X + 6, and X then advances by 30 - 6, so the
                // next cell starts exactly 30 further on. A glyph wider than its cell is not
                // shifted, and the next cell still starts one cell width on, so the glyphs can
                // overlap.
                if (CharacterSpacing > 0)
                {
                    if (charWidth < textElem.Width)
                    {
                        myOffset = (textElem.Width - charWidth) / 2;
                        point.X += myOffset;
                    }
                }

                dc.DrawText(formattedText, point);
                // Without a fixed cell the advance is the natural width including trailing
                // whitespace, so spaces still take room.
                point.X += textElem.GetEffectiveWidth() - myOffset;
            }
        }

        /// <summary>
        /// Builds one FormattedText per char of text at the working font size. A character gets the
        /// CharacterSpacing cell unless ForceCharacterSpacing is off and the character is
        /// punctuation or a separator, or Text has no '.'. In those cases its width is 0, which
        /// means natural width. For "12.5" with spacing 30, '1', '2' and '5' get 30-wide cells
        /// while '.' keeps its own width; "125" gets no cells at all.
        /// </summary>
        private MyFormattedTexts GetSize(string text)
        {
            MyFormattedTexts result = new MyFormattedTexts();

            for (int i = 0; i < text.Length; i++)
            {
                var currentText = text[i];
                FormattedText fo = GetFormattedText(currentText.ToString());
                result.Characters.Add(new MyFormattedText(fo, !ForceCharacterSpacing && (char.IsSeparator(currentText) || char.IsPunctuation(currentText) || !Text.Contains(".")) ? 0 : CharacterSpacing));
            }
            return result;
        }

        /// <summary>
        /// Lowers the working font size in 0.1f steps and rebuilds the character list until the
        /// total width fits or the size reaches 1. Cell widths from CharacterSpacing do not shrink
        /// with the font, so a row made only of fixed cells keeps its width until the size reaches
        /// 1.
        /// </summary>
        private MyFormattedTexts ScaleText(double width, MyFormattedTexts formattedTexts)
        {
            while (formattedTexts.Width > width && fontSize > 1)
            {
                fontSize -= 0.1f;
                formattedTexts = GetSize(Text);
            }
            return formattedTexts;
        }

        /// <summary>
        /// Places the first '.' so that it starts DecimalPointPadding left of the right edge. For
        /// example, area 200, 30-wide cells for "12" and padding 20 give X = 120, and the point
        /// begins at 180. Without a point the row is right-aligned.
        /// </summary>
        private Point GetXForDecimalPointAlignment(double width, MyFormattedTexts formattedText, Point Point)
        {
            if (Text.Contains("."))
            {
                
                var totalWidth = formattedText.WidthBeforePoint;
                Point.X = width - totalWidth - DecimalPointPadding;
            }
            else
            {
                Point.X = width - formattedText.Width;
            }
            return Point;
        }

        /// <summary>
        /// Formats one string at the working font size with the current UI culture, left-to-right
        /// flow and the Foreground brush; no line height is set here.
        /// </summary>
        private FormattedText GetFormattedText(string text)
        {
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fontSize, Foreground);
        }

        /// <summary>
        /// Measures Text as one run without cells, clamped to the available size, so the requested
        /// width can differ from the row that is drawn when cells apply.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            fontSize = FontSize;
            var formattedText = GetFormattedText(Text);
            return new Size(
                formattedText.Width < availableSize.Width ? formattedText.Width : availableSize.Width,
                formattedText.Height < availableSize.Height ? formattedText.Height : availableSize.Height);
        }

        /// <summary>
        /// Acts only when the changed object is a StopwatchElement and
        /// StopwatchElement.IsInDesignMode is true. It then calls Stop with the new value's text,
        /// or with an empty string for null.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StopwatchElement @this)
            {
                if (StopwatchElement.IsInDesignMode)
                    @this.Stop(e.NewValue?.ToString() ?? "");
            }
        }
    }
}

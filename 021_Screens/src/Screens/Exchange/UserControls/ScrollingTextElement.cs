using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Screens.Exchange.UserControls
{
    /// <summary>
    /// A ticker: Text moves through the element at Speed pixels a second, from right to left
    /// (Horizontal) or from bottom to top (Vertical), and starts again; Finished is raised after
    /// each pass.
    /// </summary>
    public class ScrollingTextElement : UserControl
    {
        public const string catScrollingText = "ScrollingText";

        public enum ScrollModes
        {
            Horizontal,
            Vertical,
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(ScrollingTextElement), new PropertyMetadata("", (d, e) => ((ScrollingTextElement)d).Restart()));

        public static readonly DependencyProperty ScrollModeProperty = DependencyProperty.Register(
            "ScrollMode", typeof(ScrollModes), typeof(ScrollingTextElement), new PropertyMetadata(ScrollModes.Horizontal, (d, e) => ((ScrollingTextElement)d).Restart()));

        public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register(
            "Speed", typeof(double), typeof(ScrollingTextElement), new PropertyMetadata(50d, (d, e) => ((ScrollingTextElement)d).Restart()));

        public static readonly RoutedEvent FinishedEvent = BaseWindow.FinishedEvent.AddOwner(typeof(ScrollingTextElement));

        private readonly Canvas canvas = new Canvas { ClipToBounds = true };
        private readonly TextBlock textBlock = new TextBlock();
        private int finishedCount;

        public ScrollingTextElement()
        {
            canvas.Children.Add(textBlock);
            Content = canvas;
            Loaded += (sender, e) => Restart();
            SizeChanged += (sender, e) => Restart();
        }

        // The constructor builds the content, so a saved layout does not carry it.
        public override bool ShouldSerializeContent() => false;

        [Category(catScrollingText)]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }

        [Category(catScrollingText)]
        public ScrollModes ScrollMode
        {
            get { return (ScrollModes)GetValue(ScrollModeProperty); }
            set { SetValue(ScrollModeProperty, value); }
        }

        /// <summary>
        /// Pixels a second.
        /// </summary>
        [Category(catScrollingText)]
        public double Speed
        {
            get { return (double)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }

        private void Restart()
        {
            textBlock.Text = Text;
            bool horizontal = ScrollMode == ScrollModes.Horizontal;
            DependencyProperty position = horizontal ? Canvas.LeftProperty : Canvas.TopProperty;
            DependencyProperty other = horizontal ? Canvas.TopProperty : Canvas.LeftProperty;
            textBlock.TextWrapping = horizontal ? TextWrapping.NoWrap : TextWrapping.Wrap;
            textBlock.Width = horizontal ? double.NaN : ActualWidth;
            textBlock.SetValue(other, 0d);
            textBlock.BeginAnimation(position, null);
            if (!IsLoaded || Speed <= 0)
                return;

            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double from = horizontal ? ActualWidth : ActualHeight;
            double to = -(horizontal ? textBlock.DesiredSize.Width : textBlock.DesiredSize.Height);
            DoubleAnimation animation = new DoubleAnimation(from, to, TimeSpan.FromSeconds((from - to) / Speed));
            animation.Completed += (sender, e) =>
            {
                RaiseEvent(new FinishedRoutedEventArgs(FinishedEvent, this, ++finishedCount, Name));
                Restart();
            };
            textBlock.BeginAnimation(position, animation);
        }
    }
}

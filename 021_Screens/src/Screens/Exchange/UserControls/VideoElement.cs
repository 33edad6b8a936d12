/*
 * Extends MediaElement so that playback reports through routed events shared with BaseWindow. It
 * raises a log event when media opens or fails, and a finished event carrying a running count each
 * time playback ends. The element starts playing as soon as it is loaded, closes the media when
 * unloaded and stretches uniformly. When LoopVideo is set, it moves back to the start after each
 * end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Screens.Exchange.UserControls
{
    public class VideoElement : MediaElement
    {
        public const string catImage = "Video";

        /// <summary>This event is fired when a log message occurs</summary>
        public static readonly RoutedEvent LogOccuredEvent = BaseWindow.LogOccuredEvent.AddOwner(typeof(VideoElement));

        /// <summary>
        /// AddOwner reuses BaseWindow's routed event, so handlers for BaseWindow.FinishedEvent also
        /// receive the events raised here.
        /// </summary>
        public static readonly RoutedEvent FinishedEvent = BaseWindow.FinishedEvent.AddOwner(typeof(VideoElement));
        /// <summary>
        /// Counts ends over the element's lifetime and is never reset, so with looping each pass is
        /// numbered 1, 2, 3.
        /// </summary>
        private int finishedCount = 0;

        public static readonly DependencyProperty LoopVideoProperty = DependencyProperty.Register(
            "LoopVideo", typeof(bool), typeof(VideoElement), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        [Localizability(LocalizationCategory.CheckBox)]
        public bool LoopVideo
        {
            get { return (bool) GetValue(LoopVideoProperty); }
            set { SetValue(LoopVideoProperty, value); }
        }

        public VideoElement()
        {
            MediaOpened += VideoElement_MediaOpened;
            MediaEnded += VideoElement_MediaEnded;
            MediaFailed += VideoElement_MediaFailed;
            Stretch = Stretch.Uniform;
            // Close on unload releases the media, and Play on load starts playback without an
            // explicit Play call.
            UnloadedBehavior = MediaState.Close;
            LoadedBehavior = MediaState.Play;
        }

        void VideoElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new LogOccuredRoutedEventArgs(LogOccuredEvent, this, "Video loaded"));
        }

        void VideoElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Exception.ToString puts the exception type, message and stack trace into the log
            // text.
            RaiseEvent(new LogOccuredRoutedEventArgs(LogOccuredEvent, this, "Loading video failed: " + e.ErrorException.ToString()));
        }

        void VideoElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            finishedCount++;
            // Raised before any rewind, with the running count and the element's Name.
            RaiseEvent(new FinishedRoutedEventArgs(FinishedEvent, this, finishedCount, Name));
            // Looping moves Position back to zero after each end.
            if (LoopVideo)
                Position = TimeSpan.FromMilliseconds(0);
        }
    }
}

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Transitionals.Controls;

namespace Screens.Exchange.UserControls
{
    /// <summary>
    /// Shows the pictures of a folder one after another, every ChangeInterval, in file name order.
    /// Path is resolved against the layout file's folder; Finished is raised after each pass.
    /// </summary>
    public class SlideshowElement : TransitionElement
    {
        public const string catSlideshow = "Slideshow";

        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
            "Path", typeof(string), typeof(SlideshowElement), new PropertyMetadata(null, (d, e) => ((SlideshowElement)d).Restart()));

        public static readonly DependencyProperty ChangeIntervalProperty = DependencyProperty.Register(
            "ChangeInterval", typeof(TimeSpan), typeof(SlideshowElement), new PropertyMetadata(TimeSpan.FromSeconds(5), (d, e) => ((SlideshowElement)d).timer.Interval = (TimeSpan)e.NewValue));

        public static readonly RoutedEvent LogOccuredEvent = BaseWindow.LogOccuredEvent.AddOwner(typeof(SlideshowElement));
        public static readonly RoutedEvent FinishedEvent = BaseWindow.FinishedEvent.AddOwner(typeof(SlideshowElement));

        private readonly DispatcherTimer timer = new DispatcherTimer();
        private string[] pictures = new string[0];
        private int index;
        private int finishedCount;

        public SlideshowElement()
        {
            timer.Interval = ChangeInterval;
            timer.Tick += (sender, e) => ShowNext();
            Loaded += (sender, e) => Restart();
            Unloaded += (sender, e) => timer.Stop();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string XamlFilename { get; set; }

        [Category(catSlideshow)]
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        [Category(catSlideshow)]
        public TimeSpan ChangeInterval
        {
            get { return (TimeSpan)GetValue(ChangeIntervalProperty); }
            set { SetValue(ChangeIntervalProperty, value); }
        }

        /// <summary>
        /// The folder of the pictures: Path itself when rooted, else below the layout file's folder.
        /// </summary>
        public string AbsolutePath
        {
            get
            {
                string folder = !string.IsNullOrWhiteSpace(XamlFilename) ? System.IO.Path.GetDirectoryName(XamlFilename) : AppDomain.CurrentDomain.BaseDirectory;
                return string.IsNullOrWhiteSpace(Path) ? folder : System.IO.Path.Combine(folder, Path);
            }
        }

        private void Restart()
        {
            timer.Stop();
            index = 0;
            string folder = AbsolutePath;
            pictures = Directory.Exists(folder)
                ? Directory.GetFiles(folder).Where(f => PictureExtensions.Contains(System.IO.Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f).ToArray()
                : new string[0];
            if (pictures.Length == 0)
            {
                RaiseEvent(new LogOccuredRoutedEventArgs(LogOccuredEvent, this, "No pictures for the slideshow in " + folder));
                return;
            }
            ShowNext();
            if (IsLoaded)
                timer.Start();
        }

        private void ShowNext()
        {
            if (index >= pictures.Length)
            {
                index = 0;
                RaiseEvent(new FinishedRoutedEventArgs(FinishedEvent, this, ++finishedCount, Name));
            }
            try
            {
                Content = new Image { Source = new BitmapImage(new Uri(pictures[index])), Stretch = Stretch.Uniform };
            }
            catch (Exception ex)
            {
                RaiseEvent(new LogOccuredRoutedEventArgs(LogOccuredEvent, this, "Picture " + pictures[index] + " not shown: " + ex.Message));
            }
            index++;
        }
    }
}

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Screens.Exchange.UserControls
{
    /// <summary>
    /// A video host whose file is named like an ImageElement's: Filename, resolved against the
    /// layout file's folder. It plays the file in a VideoElement, which reports its ends.
    /// </summary>
    public class VideoElement2 : ContentControl
    {
        public const string catVideo = "Video";

        public static readonly DependencyProperty FilenameProperty = DependencyProperty.Register(
            "Filename", typeof(string), typeof(VideoElement2), new PropertyMetadata(null, (d, e) => ((VideoElement2)d).Play()));

        public static readonly DependencyProperty LoopVideoProperty = DependencyProperty.Register(
            "LoopVideo", typeof(bool), typeof(VideoElement2), new PropertyMetadata(false, (d, e) => ((VideoElement2)d).Play()));

        public VideoElement2()
        {
            Loaded += (sender, e) => Play();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string XamlFilename { get; set; }

        [Category(catVideo)]
        public string Filename
        {
            get { return (string)GetValue(FilenameProperty); }
            set { SetValue(FilenameProperty, value); }
        }

        [Category(catVideo)]
        public bool LoopVideo
        {
            get { return (bool)GetValue(LoopVideoProperty); }
            set { SetValue(LoopVideoProperty, value); }
        }

        private void Play()
        {
            if (!IsLoaded || string.IsNullOrEmpty(Filename))
                return;
            string folder = !string.IsNullOrWhiteSpace(XamlFilename) ? System.IO.Path.GetDirectoryName(XamlFilename) : AppDomain.CurrentDomain.BaseDirectory;
            Content = new VideoElement { Source = new Uri(System.IO.Path.Combine(folder, Filename)), LoopVideo = LoopVideo };
        }
    }
}

/*
 * An Image control that builds a file path from three dependency properties (Filename, Path,
 * Extension) and reloads its bitmap whenever any of them changes. Each change callback calls
 * ReloadImage, which resolves the path through AbsoluteFilename and either loads the file into
 * Source or clears Source and raises LogOccured. AbsoluteFilename resolves relative names against
 * the designer folder, the XAML file's directory or the current directory. The routed events are
 * those of BaseWindow, shared through AddOwner, so listeners for BaseWindow's events also receive
 * these.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Screens.Exchange.UserControls
{
    public class ImageElement : System.Windows.Controls.Image
    {
        public static DependencyProperty FilenameProperty;
        public static DependencyProperty PathProperty;
        public static DependencyProperty ExtensionProperty;

        public ImageElement()
        {
            // High-quality scaling gives smoother results when the bitmap is resized to the
            // control's layout size.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        }

        /// <summary>
        /// Base for resolving relative names: its directory is used as the root when set. It is
        /// hidden from designer serialization, so it must be assigned in code.
        /// </summary>
        private string xamlFilename;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string XamlFilename
        {
            get { return xamlFilename; }
            set { xamlFilename = value; }
        }


        /// <summary>
        /// Resolution order: a null Filename gives null; a Filename that already names an existing
        /// file is returned unchanged; otherwise a root is chosen and Path and Extension are
        /// applied. Any exception thrown while building the path, such as one for invalid path
        /// characters, makes the result null.
        /// </summary>
        public string AbsoluteFilename
        {
            get
            {
                try
                {
                    if (Filename == null)
                        return null;
                    else if (System.IO.File.Exists(Filename))
                        return Filename;

                    string root = null;
                    // In the designer the working directory is not the application's, so a fixed
                    // relative root is used instead.
                    if (DesignerProperties.GetIsInDesignMode(this))
                        root = "../../../";
                    else if (string.IsNullOrEmpty(XamlFilename))
                        root = System.IO.Directory.GetCurrentDirectory();
                    else
                        root = System.IO.Path.GetDirectoryName(XamlFilename);

                    if (!string.IsNullOrEmpty(Path))
                        root = System.IO.Path.Combine(root, Path);

                    // Path.Combine returns its second argument when that argument is rooted, so a
                    // rooted but missing Filename comes back unchanged here.
                    if (System.IO.Path.IsPathRooted(Filename))
                        return System.IO.Path.Combine(root, Filename);

                    if (string.IsNullOrEmpty(Extension))
                        return System.IO.Path.Combine(root, Filename);

                    // The string returned by StringTable.Get(13765) is put between Filename and
                    // Extension unless Extension already starts with it, so either spelling of
                    // Extension gives the same result.
                    return System.IO.Path.Combine(root, Filename + (Extension.StartsWith(StringTable.Get(13765)) ? Extension : StringTable.Get(13765) + Extension));
                }
                catch (Exception) {}
                return null;
            }
        }

        public static readonly RoutedEvent LogOccuredEvent;
        public static readonly RoutedEvent FinishedEvent;
        public static readonly RoutedEvent FinishCountdownEvent;


        /// <summary>
        /// Registers the three path properties with null defaults and a change callback each. It
        /// adds this type as an owner of BaseWindow's routed events rather than registering new
        /// ones.
        /// </summary>
        static ImageElement()
        {
            FilenameProperty = DependencyProperty.Register("Filename", typeof(string), typeof(ImageElement), new PropertyMetadata(null, new PropertyChangedCallback(OnFilenamePropertyChanged)));
            PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(ImageElement), new PropertyMetadata(null, new PropertyChangedCallback(OnPathPropertyChanged)));
            ExtensionProperty = DependencyProperty.Register("Extension", typeof(string), typeof(ImageElement), new PropertyMetadata(null, new PropertyChangedCallback(OnExtensionPropertyChanged)));

            LogOccuredEvent = BaseWindow.LogOccuredEvent.AddOwner(typeof(ImageElement));
            FinishedEvent = BaseWindow.FinishedEvent.AddOwner(typeof(ImageElement));
            FinishCountdownEvent = BaseWindow.FinishCountdownEvent.AddOwner(typeof(ImageElement));
        }


        public string Filename
        {
            get { return (string)GetValue(FilenameProperty); }
            set { SetValue(FilenameProperty, value); }
        }

        /// <summary>
        /// A change to any of the three properties triggers a full reload, so setting all three in
        /// a row loads the image up to three times and may log a missing file for intermediate
        /// combinations.
        /// </summary>
        private static void OnFilenamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ImageElement).Filename = (string)e.NewValue;
            (d as ImageElement).ReloadImage();
        }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        private static void OnPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ImageElement).Path = (string)e.NewValue;
            (d as ImageElement).ReloadImage();
        }

        public string Extension
        {
            get { return (string)GetValue(ExtensionProperty); }
            set { SetValue(ExtensionProperty, value); }
        }

        private static void OnExtensionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ImageElement).Extension = (string)e.NewValue;
            (d as ImageElement).ReloadImage();
        }

        /// <summary>
        /// Runs on every change of Filename, Path or Extension. A null or unresolved path fails the
        /// existence check and leads to the log-and-clear branch.
        /// </summary>
        private void ReloadImage()
        {  
            string filename = AbsoluteFilename;

            if (!System.IO.File.Exists(filename))
            {
                // Clearing Source makes the element blank instead of keeping the previous picture.
                this.RaiseEvent(new LogOccuredRoutedEventArgs(LogOccuredEvent, this, "Could not find file: " + filename));
                this.Source = null;
                return;
            }

            BitmapImage bmp = new BitmapImage();

            try
            {
                bmp.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not kept open after
                // loading.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                // Bypasses WPF's image cache so that a file rewritten under the same name is read
                // again from disk.
                bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bmp.UriSource = new Uri(filename);
                bmp.EndInit();
            }
            catch (Exception) {}
            this.Source = bmp;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.IO;
using XamlAnimatedGif;
using evdaro.Communication;

namespace Screens.Exchange.UserControls
{
    public class AnimatedGifElement : System.Windows.Controls.Image
    {
        public static DependencyProperty FilenameProperty
                = DependencyProperty
                .Register("Filename", typeof(string), typeof(AnimatedGifElement),
                          new PropertyMetadata(null, new PropertyChangedCallback(OnFilenameChanged)));

        public static DependencyProperty PathProperty
                = DependencyProperty
                .Register("Path", typeof(string), typeof(AnimatedGifElement),
                          new PropertyMetadata(null, new PropertyChangedCallback(OnPathChanged)));

        public static DependencyProperty ExtensionProperty
                = DependencyProperty
                .Register("Extension", typeof(string), typeof(AnimatedGifElement),
                          new PropertyMetadata(".gif", new PropertyChangedCallback(OnExtensionChanged)));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string XamlFilename { get; set; }

        public string AbsoluteFilename
        {
            get
            {
                try
                { 
                    if (Filename == null)
                        return null;
                    // A Filename that already exists as given is used unchanged.
                    if (File.Exists(Filename))
                        return Filename;

                    // Relative names resolve against the XAML file's folder, or the application
                    // folder when no XAML file is known.
                    string folder = XamlFilename != null && XamlFilename.Trim().Length > 0 ? System.IO.Path.GetDirectoryName(XamlFilename) : AppDomain.CurrentDomain.BaseDirectory;
                    if (Path != null && Path.Trim().Length > 0)
                        folder = System.IO.Path.Combine(folder, Path);
                    // An extension in Filename wins; otherwise Extension is appended, with or
                    // without its leading dot, e.g. "logo" and "gif" give "logo.gif".
                    if (System.IO.Path.HasExtension(Filename))
                        return System.IO.Path.Combine(folder, Filename);

                    return System.IO.Path.Combine(folder, Filename + (Extension.StartsWith(".") ? Extension : "." + Extension));
                }
                catch (Exception) { }
                return null;
            }
        }

        private void Refresh()
        {
            var filename = AbsoluteFilename;
            // File.Exists is false for null, so an unresolved name also takes the missing-file
            // path.
            if (File.Exists(filename))
            {
                AnimationBehavior.SetSourceUri(this, new Uri(filename));
                return;
            }
            RaiseEvent(new LogOccuredRoutedEventArgs(LogOccuredEvent, this, filename + " does not exist and therefore it can't be loaded."));
            // Raising Finished when the file is missing lets the window treat the element as done
            // rather than waiting for an animation.
            RaiseEvent(new FinishedRoutedEventArgs(AnimatedGifElement.FinishedEvent, this, 0, Name));
        }

        public string Filename
        {
            get { return (string)GetValue(FilenameProperty); }
            set { SetValue(FilenameProperty, value); }
        }

        private static void OnFilenameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as AnimatedGifElement;
            // Writing back the same value is a no-op; the reload happens in Refresh.
            element.Filename = (string)e.NewValue;
            // Each of Filename, Path and Extension reloads on change, so setting them one after
            // another can log missing-file messages for partial combinations.
            element.Refresh();
        }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as AnimatedGifElement;
            element.Path = (string)e.NewValue;
            element.Refresh();
        }

        public string Extension
        {
            get { return (string)GetValue(ExtensionProperty); }
            set { SetValue(ExtensionProperty, value); }
        }

        private static void OnExtensionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as AnimatedGifElement;
            element.Extension = (string)e.NewValue;
            element.Refresh();
        }

        #region Define LogOccuredEvent

        public static readonly RoutedEvent LogOccuredEvent = BaseWindow.LogOccuredEvent.AddOwner(typeof(AnimatedGifElement));
        #endregion Define LogOccuredEvent

        #region Define FinishedEvent

        public static readonly RoutedEvent FinishedEvent = BaseWindow.FinishedEvent.AddOwner(typeof(AnimatedGifElement));
        #endregion Define FinishedEvent

        #region Define FinishCountdownEvent

        public static readonly RoutedEvent FinishCountdownEvent = BaseWindow.FinishCountdownEvent.AddOwner(typeof(AnimatedGifElement));
        #endregion Define FinishCountdownEvent
    }
}

using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

// Helpers the camera library calls under evdaro's namespaces; nothing else in the suite uses them.

namespace evdaro.Extensions
{
    public static class StringFormatExtensions
    {
        /// <summary>The text formatted with the argument, or the text itself when it is no valid format.</summary>
        public static string TryFormat(this string format, object arg)
        {
            try
            {
                return string.Format(format, arg);
            }
            catch (FormatException)
            {
                return format;
            }
        }
    }

    public static class ProcessExtensions
    {
        /// <summary>Opens the file or address with the program the system has for it.</summary>
        public static Process StartProcess(this string fileNameOrUrl)
        {
            return Process.Start(new ProcessStartInfo(fileNameOrUrl) { UseShellExecute = true });
        }
    }
}

namespace evdaro.Wpf.Extensions
{
    using evdaro.CameraCapture;

    public static class CameraImageExtensions
    {
        public static System.Drawing.Bitmap ToBitmap(this byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            using (var image = System.Drawing.Image.FromStream(stream))
                return new System.Drawing.Bitmap(image);
        }

        public static BitmapFrame ToBitmapFrame(this byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }

        /// <summary>A frozen image of the pixels in unmanaged memory (rows of size / height bytes).</summary>
        public static BitmapSource ToImageSource(this nint data, int width, int height, System.Windows.Media.PixelFormat pixelFormat, int size)
        {
            var source = BitmapSource.Create(width, height, 96, 96, pixelFormat, null, data, size, size / height);
            source.Freeze();
            return source;
        }

        /// <summary>The pixels in unmanaged memory as JPEG bytes of the given quality.</summary>
        public static byte[] ToBytes(this nint data, int size, int width, int height, int bitCount, int quality)
        {
            using (var bitmap = new System.Drawing.Bitmap(width, height, size / height, bitCount == 32 ? System.Drawing.Imaging.PixelFormat.Format32bppArgb : System.Drawing.Imaging.PixelFormat.Format24bppRgb, data))
            using (var stream = new MemoryStream())
            {
                var encoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                bitmap.Save(stream, encoder, parameters);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Opens a window with the settings control of the camera kind, bound to the settings;
        /// true when it was closed with OK.
        /// </summary>
        public static bool ShowSettingsWindow(this ICameraCaptureSettings settings, string title, bool modal, Window owner)
        {
            UserControl control = settings switch
            {
                global::evdaro.CameraCapture.Mjpeg.MjpegCameraSettings => new global::evdaro.CameraCapture.Mjpeg.MjpegSettingsControl(),
                global::evdaro.CameraCapture.H264.H264CameraSettings => new global::evdaro.CameraCapture.H264.H264SettingsControl(),
                global::evdaro.CameraCapture.Onvif.OnvifCameraSettings => new global::evdaro.CameraCapture.Onvif.OnvifSettingsControl(),
                global::evdaro.CameraCapture.Webcam.WebcamCaptureSettings => new global::evdaro.CameraCapture.Webcam.WebcamSettingsControl(),
                global::evdaro.CameraCapture.Ndi.NdiCaptureSettings => new global::evdaro.CameraCapture.Ndi.NdiSettingsControl(),
                global::evdaro.CameraCapture.Blackmagic.DecklinkCaptureSettings => new global::evdaro.CameraCapture.Blackmagic.DecklinkSettingsControl(),
                _ => null,
            };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel { Margin = new Thickness(10) };
            if (control != null)
                panel.Children.Add(control);
            panel.Children.Add(ok);
            var window = new Window { Title = title, Content = panel, DataContext = settings, Owner = owner, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen };
            ok.Click += (s, e) => { if (modal) window.DialogResult = true; else window.Close(); };
            if (!modal)
            {
                window.Show();
                return true;
            }
            return window.ShowDialog() == true;
        }
    }
}

namespace evdaro.CameraCapture
{
    /// <summary>
    /// A lock entered for a using block (System.Threading.Lock, which net48 lacks).
    /// </summary>
    internal sealed class Lock
    {
        public Scope EnterScope()
        {
            System.Threading.Monitor.Enter(this);
            return new Scope(this);
        }

        public readonly struct Scope : IDisposable
        {
            private readonly Lock owner;

            public Scope(Lock owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                System.Threading.Monitor.Exit(owner);
            }
        }
    }
}

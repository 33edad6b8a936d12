using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace IDCam
{
    /// <summary>
    /// Export of a frame: the picture with a bar of the settings' height and colour below it, the
    /// logo at its left (scaled to the bar) and the frame's time of day at its right.
    /// </summary>
    internal static class FrameExport
    {
        public static void Export(FrameMarker frame, Settings settings, string filename)
        {
            var color = settings.ExportLogoBackgroundBarColor;
            int bar = (int)settings.ExportLogoHeight;
            using (var picture = new Bitmap(frame.Filename))
            using (var result = new Bitmap(picture.Width, picture.Height + bar))
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.Clear(Color.FromArgb(color.A, color.R, color.G, color.B));
                graphics.DrawImage(picture, 0, 0, picture.Width, picture.Height);
                if (bar > 0 && File.Exists(settings.ExportLogoFilename))
                    using (var logo = Image.FromFile(settings.ExportLogoFilename))
                        graphics.DrawImage(logo, 0, picture.Height, logo.Width * bar / logo.Height, bar);
                using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(1, bar * 0.6f), GraphicsUnit.Pixel))
                {
                    var text = frame.TimestampString;
                    graphics.DrawString(text, font, Brushes.White, picture.Width - graphics.MeasureString(text, font).Width, picture.Height + bar * 0.2f);
                }
                result.Save(filename, ImageFormat.Jpeg);
            }
        }
    }
}

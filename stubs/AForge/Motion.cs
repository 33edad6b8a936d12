// Stand-in for AForge.NET's motion detection (AForge.Vision.Motion), written from what
// evdaroCameraCapture calls: a detector compares each frame with a background that follows the
// scene slowly, and the motion level is the share of pixels that differ from it.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Vision.Motion
{
    public interface IMotionDetector
    {
        /// <summary>Share of changed pixels in the frame, 0 to 1.</summary>
        float ProcessFrame(Bitmap frame);
    }

    /// <summary>
    /// Keeps a grey background image; each frame moves every background pixel one step towards
    /// the frame, and a pixel differing by more than DifferenceThreshold counts as motion.
    /// </summary>
    public class SimpleBackgroundModelingDetector : IMotionDetector
    {
        private byte[] background;
        private int width, height;

        public int DifferenceThreshold { get; set; } = 15;

        public float ProcessFrame(Bitmap frame)
        {
            byte[] grey = ToGrey(frame);
            if (background == null || frame.Width != width || frame.Height != height)
            {
                background = grey;
                width = frame.Width;
                height = frame.Height;
                return 0;
            }

            int changed = 0;
            for (int i = 0; i < grey.Length; i++)
            {
                if (Math.Abs(grey[i] - background[i]) > DifferenceThreshold)
                    changed++;
                if (background[i] < grey[i]) background[i]++;
                else if (background[i] > grey[i]) background[i]--;
            }
            return (float)changed / grey.Length;
        }

        private static byte[] ToGrey(Bitmap frame)
        {
            var data = frame.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                var row = new byte[data.Stride];
                var grey = new byte[frame.Width * frame.Height];
                for (int y = 0; y < frame.Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, data.Stride);
                    for (int x = 0; x < frame.Width; x++)
                        grey[y * frame.Width + x] = (byte)((row[3 * x] * 114 + row[3 * x + 1] * 587 + row[3 * x + 2] * 299) / 1000);
                }
                return grey;
            }
            finally
            {
                frame.UnlockBits(data);
            }
        }
    }

    public class MotionDetector
    {
        private readonly IMotionDetector detector;

        public MotionDetector(IMotionDetector detector)
        {
            this.detector = detector;
        }

        public float ProcessFrame(Bitmap videoFrame)
        {
            lock (this)
                return detector.ProcessFrame(videoFrame);
        }
    }
}

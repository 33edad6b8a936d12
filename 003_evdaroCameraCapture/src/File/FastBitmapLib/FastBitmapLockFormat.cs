using System.Drawing.Imaging;

namespace evdaro.CameraCapture.File.FastBitmapLib
{
    /// <summary>
    /// A list of usable pixel formats for bitmaps.
    /// </summary>
    public enum FastBitmapLockFormat
    {
        /// <summary>
        /// 32 BPP RGB, no alpha channel
        /// </summary>
        Format32bppRgb = PixelFormat.Format32bppRgb,

        /// <summary>
        /// 32 BPP ARGB with premultiplied alpha channel
        /// </summary>
        Format32bppPArgb = PixelFormat.Format32bppPArgb,

        /// <summary>
        /// 32 BPP ARGB; alpha channel supported
        /// </summary>
        Format32bppArgb = PixelFormat.Format32bppArgb
    }
}

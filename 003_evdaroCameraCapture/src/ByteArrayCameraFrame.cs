using evdaro.Wpf.Extensions;
using System.Windows.Media.Imaging;

namespace evdaro.CameraCapture;

/// <summary>
/// Represents a camera frame raw as byte array.
/// </summary>
public class ByteArrayCameraFrame : CameraFrame
{
    #region Properties

    /// <summary>
    /// Gets or sets the raw bytes of the frame.
    /// </summary>
    public byte[] Bytes { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance as ByteArrayCameraFrame.
    /// </summary>
    /// <param name="bytes"></param>
    public ByteArrayCameraFrame(byte[] bytes)
    {
        // The array is kept as given, not copied, so changes made by the caller later show up in
        // this frame.
        Bytes = bytes;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the bitmap of the frame.
    /// </summary>
    /// <returns></returns>
    public override System.Drawing.Bitmap GetBitmap()
    {
        // The bytes are decoded as encoded image data by the extension, not read as raw pixels.
        return Bytes.ToBitmap();
    }

    /// <summary>
    /// Gets the bitmap source of the frame.
    /// </summary>
    /// <returns></returns>
    public override BitmapSource GetImage()
    {
        return Bytes.ToBitmapFrame();
    }

    /// <summary>
    /// Frees the memory of the frame.
    /// </summary>
    public override void Free() // does nothing since there is no need to free the memory with the byte array
    {
    }

    /// <summary>
    /// Splits the buffer at its midpoint and scans both halves in parallel. For 1000 bytes the
    /// halves are 0..499 and 500..999.
    /// </summary>
    internal override bool IsBlack()
    {
        // Integer division puts an odd leftover byte in the second half, so no index is skipped.
        Task<bool> t1 = IsBlackSub(0, this.Bytes.Length / 2);
        Task<bool> t2 = IsBlackSub(this.Bytes.Length / 2, this.Bytes.Length);

        Task[] tasks = [t1, t2];
        // This blocks the calling thread until both scans finish.
        Task.WaitAll(tasks);

        return t1.Result && t2.Result;
    }

    private Task<bool> IsBlackSub(int startIndex, int endIndex)
    {
        var t = new Task<bool>(() =>
        {
            for (int i = startIndex; i < endIndex; i++)
            {
                // Bytes of 0 or 1 still count as black, which allows for slight sensor noise.
                if (this.Bytes[i] > 1)
                {
                    return false;
                }
            }

            return true;
        });

        // A cold task built with new does not run until Start is called.
        t.Start();

        return t;
    }
    #endregion
}

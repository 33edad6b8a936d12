using System.Drawing;
using System.Windows.Media.Imaging;

namespace evdaro.CameraCapture;

/// <summary>
/// Represents the frame of the camera.
/// </summary>
public abstract class CameraFrame
{
    /// <summary>
    /// Gets or sets the time of the frame retrieval.
    /// </summary>
    public DateTime ReceivedAt { get; set; }

    /// <summary>
    /// Gets or sets the timestamp for the frame.
    /// </summary>
    public DateTime FrameTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the frame number.
    /// </summary>
    public int FrameNumber { get; set; }
    /// <summary>
    /// Gets the width of the frame.
    /// </summary>
    public int Width { get; set; }

    /// <summary>
    /// Gets the height of the frame.
    /// </summary>
    public int Height { get; set; }

    /// <summary>
    /// Creates a new instance of the <see cref="CameraFrame"/> class.
    /// </summary>
    protected CameraFrame()
    {
    }

    /// <summary>
    /// Gets the bitmap of the frame.
    /// </summary>
    /// <returns></returns>
    public abstract Bitmap GetBitmap();

    /// <summary>
    /// Gets a BitmapSource representation of the <see cref="CameraFrame"/>. Supported for <see cref="MemoryCameraFrame"/> and <see cref="ByteArrayCameraFrame"/>.
    /// </summary>
    /// <returns></returns>
    public abstract BitmapSource GetImage();

    /// <summary>
    /// Frees the memory of the frame.
    /// </summary>
    public abstract void Free();

    /// <summary>
    /// True when every byte is at most 1. Each frame type decides which bytes it scans.
    /// </summary>
    internal abstract bool IsBlack();
}

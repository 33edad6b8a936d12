using evdaro.Wpf.Extensions;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media.Imaging;
using Image = System.Drawing.Image;
using Size = System.Drawing.Size;

namespace evdaro.CameraCapture;

/// <summary>
/// Represents a camera frame held in unmanaged memory.
/// </summary>
public unsafe class MemoryCameraFrame : CameraFrame
{
    #region Properties

    /// <summary>
    /// Gets or sets the stride of the frame.
    /// </summary>
    public int Stride { get; set; }

    /// <summary>
    /// Gets or sets the buffer size of the frame.
    /// </summary>
    public int BufferSize { get; set; }

    /// <summary>
    /// Gets the data pointer of the frame.
    /// </summary>
    public nint Data { get; set; } = IntPtr.Zero;

    /// <summary>
    /// Gets or sets the bit count of the frame.
    /// </summary>
    public int BitCount { get; set; }

    #endregion

    /// <summary>
    /// Guards Data so Free cannot release the buffer while a bitmap, image or scan is reading it.
    /// </summary>
    private readonly Lock _lockObject = new();

    /// <summary>
    /// Initializes a new instance as memory camera frame.
    /// </summary>
    public MemoryCameraFrame(int bufferSize, nint data, int width, int height, int stride, int bitCount)
    {
        this.Width = width;
        this.Height = height;
        this.Stride = stride;
        this.BufferSize = bufferSize;
        this.BitCount = bitCount;

        // The frame copies the caller's buffer into its own unmanaged block. The source can be
        // reused once the constructor returns, and this copy must be released with Free.
        this.Data = Marshal.AllocHGlobal(bufferSize);
        Buffer.MemoryCopy(((IntPtr)data).ToPointer(), ((IntPtr)this.Data).ToPointer(), bufferSize, bufferSize);
    }

    /// <summary>
    /// Gets the bitmap of the frame.
    /// </summary>
    /// <returns></returns>
    public override System.Drawing.Bitmap GetBitmap()
    {
        System.Drawing.Bitmap bitmap;

        using (_lockObject.EnterScope())
        {
            // The bitmap wraps Data without copying, so it is only valid until Free runs. The lock
            // covers only its creation.
            bitmap = new System.Drawing.Bitmap(
                this.Width,
                this.Height,
                this.Stride,
                this.BitCount == 32 ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb,
                this.Data);
        }

        return bitmap;
    }

    /// <summary>
    /// Gets the image source of the frame.
    /// </summary>
    /// <returns></returns>
    public override BitmapSource GetImage()
    {
        using (_lockObject.EnterScope())
        {
            // Any bit count other than 32 is treated as 24-bit BGR.
            return this.Data.ToImageSource(
                        this.Width,
                        this.Height,
                        this.BitCount == 32 ? System.Windows.Media.PixelFormats.Bgra32 : System.Windows.Media.PixelFormats.Bgr24,
                        this.BufferSize);
        }
    }

    /// <summary>
    /// Frees the memory of the frame.
    /// </summary>
    public override void Free()
    {
        using (_lockObject.EnterScope())
        {
            // Free can be called more than once. After the first call Data is zero and later calls
            // return at once.
            if (Data == IntPtr.Zero)
            {
                return;
            }

            Marshal.FreeHGlobal(this.Data);
            this.Data = IntPtr.Zero;
        }
    }

    internal override bool IsBlack()
    {
        using (_lockObject.EnterScope())
        {
            // The scan assumes 4 bytes per pixel. For 640x480 that is 1,228,800 bytes, split at
            // 614,400.
            Task<bool> t1 = IsBlackSub(0, Width * 4 * Height / 2);
            Task<bool> t2 = IsBlackSub(Width * 4 * Height / 2, Width * 4 * Height);

            Task[] tasks = [t1, t2];
            Task.WaitAll(tasks);

            return t1.Result && t2.Result;
        }
    }

    private Task<bool> IsBlackSub(int startIndex, int endIndex)
    {
        Task<bool> t = new(() =>
        {
            // The span length also assumes 4 bytes per pixel, whatever BitCount says.
            Span<byte> source = new(((IntPtr)this.Data).ToPointer(), this.Height * this.Width * 4);

            for (int i = startIndex; i < endIndex; i++)
            {
                if (source[i] > 1)
                {
                    return false;
                }
            }

            return true;
        });

        t.Start();

        return t;
    }

    internal static MemoryCameraFrame FromVideoFrameX(VisioForge.Core.Types.X.VideoFrameX videoFrame)
    {
        // VisioForge frames are always taken as 24-bit.
        return new MemoryCameraFrame(videoFrame.DataSize, videoFrame.Data, videoFrame.Width, videoFrame.Height, videoFrame.Stride, 24);
    }

    /// <summary>
    /// Gets the JPEG bytes of the frame.
    /// </summary>
    /// <param name="quality"></param>
    /// <returns></returns>
    public Span<byte> GetJpegBytes(int quality = 80)
    {
        using var lockObj = _lockObject.EnterScope();
        // ToArray copies the encoded bytes while the lock is held, so the returned span does not
        // point into the frame.
        return this.Data.ToBytes(this.BufferSize, this.Width, this.Height, this.BitCount, quality).ToArray();
    }
}

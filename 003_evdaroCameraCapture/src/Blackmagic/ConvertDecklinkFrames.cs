/*
 * Wraps 8-bit BGRA pixel buffers as DeckLink video frames and converts frames from other pixel
 * formats into that layout. Bgra32VideoFrame either allocates its own unmanaged buffer, freed by
 * Release or the finalizer, or borrows a caller's pointer, which it never frees.
 * Bgra32FrameConverter returns BGRA frames unchanged and otherwise allocates a new
 * Bgra32VideoFrame for the SDK converter to fill. A frame's pixels can then be exposed as a GDI+
 * Bitmap, a frozen WPF BitmapSource, or an image file.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using VisioForge.Core.Types;
using DeckLinkAPI;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace evdaro.CameraCapture.Blackmagic
{
    public class Bgra32VideoFrame : IDeckLinkVideoFrame
    {
        private int _width;
        private int _height;
        private _BMDFrameFlags _flags;
        private Int32 _stride;
        private IntPtr _data;
        /// <summary>
        /// Nonzero only while this instance owns memory it allocated; Release checks it so a
        /// borrowed pointer is never freed.
        /// </summary>
        private IntPtr _allocatedData = IntPtr.Zero;
        
        public Bgra32VideoFrame(int width, int height, _BMDFrameFlags flags)
        {
            this._width = width;
            this._height = height;
            this._flags = flags;
            // For example, a width of 1920 gives 7680 bytes per row, and 1080 rows need 8,294,400
            // bytes.
            this._stride = this._width * 4; // Bgra = 32 bits = 4 bytes
            this._allocatedData = Marshal.AllocCoTaskMem(this._stride * this._height);
            this._data = this._allocatedData;

            // Reports the unmanaged allocation so the GC collects and finalizes sooner; Release
            // removes exactly the same amount.
            GC.AddMemoryPressure((long)this._stride * (long)this._height);
        }

        /// <summary>
        /// Borrows the caller's buffer: _allocatedData stays zero, so the caller keeps ownership
        /// and must keep the memory alive while the frame is used.
        /// </summary>
        public Bgra32VideoFrame(int width, int height, _BMDFrameFlags flags, IntPtr byteArray)
        {
            this._width = width;
            this._height = height;
            this._flags = flags;

            this._data = byteArray;
        }

        /// <summary>
        /// Returns owned memory even when Release is never called; after an explicit Release this
        /// is a no-op.
        /// </summary>
        ~Bgra32VideoFrame()
        {
            this.Release();
        }

        int IDeckLinkVideoFrame.GetWidth()
        {
            return this._width;
        }

        int IDeckLinkVideoFrame.GetHeight()
        {
            return this._height;
        }

        int IDeckLinkVideoFrame.GetRowBytes()
        {
            // Computed from the width rather than _stride so that it also holds for frames built
            // with the borrowing constructor.
            return this._width * 4; // Bgra = 32 bits = 4 bytes
        }

        void IDeckLinkVideoFrame.GetBytes(out IntPtr buffer)
        {
            buffer = this._data;
        }

        _BMDFrameFlags IDeckLinkVideoFrame.GetFlags()
        {
            return this._flags;
        }

        _BMDPixelFormat IDeckLinkVideoFrame.GetPixelFormat()
        {
            return _BMDPixelFormat.bmdFormat8BitBGRA; // Always bmdFormat8BitBGRA
        }

        void IDeckLinkVideoFrame.GetAncillaryData(out IDeckLinkVideoFrameAncillary ancillary)
        {
            throw new NotSupportedException();
        }

        void IDeckLinkVideoFrame.GetTimecode(_BMDTimecodeFormat format, out IDeckLinkTimecode timecode)
        {
            throw new NotSupportedException();
        }
        public void SaveToFile(string filename, ImageFormat imageFormat)
        {
            using (Bitmap bitmap = this.GetBitmap())
            {
                bitmap.Save(filename, imageFormat);
            }
        }
        /// <summary>
        /// The Bitmap reads pixels straight from _data, so the frame's buffer must outlive the
        /// bitmap. In memory, Format32bppArgb stores bytes as B, G, R, A, the same order as this
        /// buffer.
        /// </summary>
        public Bitmap GetBitmap()
        {
            return new Bitmap(this._width, this._height, ((IDeckLinkVideoFrame)this).GetRowBytes(), System.Drawing.Imaging.PixelFormat.Format32bppArgb, this._data);
        }        

        /// <summary>
        /// Bgr32 treats each pixel's fourth byte as unused, so the image ignores alpha; the buffer
        /// size passed is height times the 4-byte-per-pixel row length.
        /// </summary>
        public BitmapSource GetImage()
        {
            //https://stackoverflow.com/a/9465927
            BitmapSource image = BitmapSource.Create(
                this._width, 
                this._height, 
                96, 
                96,
                System.Windows.Media.PixelFormats.Bgr32, 
                null, 
                this._data, 
                this._height * ((IDeckLinkVideoFrame)this).GetRowBytes(),
                ((IDeckLinkVideoFrame)this).GetRowBytes());

            // Freezing makes the image immutable so it can be used from threads other than the one
            // that created it.
            image.Freeze();

            return image;
        }

        public void Release()
        {
            if (this._allocatedData == IntPtr.Zero) return;
            
            Marshal.FreeCoTaskMem(this._allocatedData);
            GC.RemoveMemoryPressure((long)this._stride * (long)this._height);
            // Zeroing the pointer makes later Release calls and the finalizer do nothing.
            this._allocatedData = IntPtr.Zero;
        }
    }
    
    // Frame Conversion
    public sealed class Bgra32FrameConverter
    {
        private IDeckLinkVideoConversion videoConverter;

        private static Bgra32FrameConverter instance = null;

        /// <summary>
        /// Creates the shared converter on first access; the public constructor still allows
        /// separate instances.
        /// </summary>
        public static Bgra32FrameConverter Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Bgra32FrameConverter();
                }
                return instance;
            }
        }

        public Bgra32FrameConverter()
        {
            this.videoConverter = new CDeckLinkVideoConversionClass();
        }

        public IDeckLinkVideoFrame ConvertFrame(IDeckLinkVideoFrame srcFrame)
        {
            IDeckLinkVideoFrame dstFrame;

            // A frame already in BGRA is returned as the same object with no copy.
            if(srcFrame.GetPixelFormat() == _BMDPixelFormat.bmdFormat8BitBGRA)
            {
                dstFrame = srcFrame;
            } else
            {
                // A new frame with its own buffer and the source's size and flags; the SDK writes
                // converted pixels into it, and it is freed by Release or finalization.
                dstFrame = new Bgra32VideoFrame(srcFrame.GetWidth(), srcFrame.GetHeight(), srcFrame.GetFlags());

                this.videoConverter.ConvertFrame(srcFrame, dstFrame);
            }

            return dstFrame;
        }
    }
}

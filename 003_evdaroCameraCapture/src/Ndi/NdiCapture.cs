using evdaro.Communication;
using NewTek;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ConnectionState = evdaro.Communication.enumConnectionState;

namespace evdaro.CameraCapture.Ndi;

/// <summary>
/// Receives video from one network video source on a background thread; all instances share a
/// single static finder and source list.
/// </summary>
public class NdiCapture : CameraCaptureBase
{
    private static Finder? _finder = null;

    private nint _recvInstancePtr = IntPtr.Zero;
    private Thread? _receiveThread;
    private bool _isQuitting = false;

    public NdiCaptureSettings NdiCaptureSettings => (NdiCaptureSettings)Settings;

    /// <summary>
    /// Calling this again is ignored while a finder exists. Any failure during creation is
    /// swallowed, leaving the finder null so a later call can retry.
    /// </summary>
    public static void StartFinder()
    {
        if (_finder != null)
            return;

        try
        {
            _finder = new Finder(showLocalSources: true);
            _finder.Sources.CollectionChanged += _finder_Sources_Changed;
            // Fills the list once right away, because sources found before the handler was
            // attached raise no event.
            _finder_Sources_Changed(null, null);
        }
        catch (Exception)
        {
        }
    }

    public static void StopFinder()
    {
        _finder?.Dispose();
        _finder = null;
    }
    
    public NdiCapture(NdiCaptureSettings settings)
    {
        Settings = settings;
    }

    
    private static ObservableCollection<NdiSource> _sources = new();

    public static ObservableCollection<NdiSource> Sources
    {
        get => _sources;
        set => _sources = value;
    }

    /// <summary>
    /// The finder raises changes off the UI thread, so the bound collection is rebuilt on the
    /// dispatcher. It is cleared item by item rather than replaced, so bindings keep the same
    /// instance.
    /// </summary>
    private static void _finder_Sources_Changed(object? sender, NotifyCollectionChangedEventArgs? e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            foreach (NdiSource item in Sources.ToList())
                Sources.Remove(item);

            foreach (var source in _finder.Sources)
                Sources.Add(new NdiSource(){Name = source.Name});
        });
    }

    /// <summary>
    /// Any earlier receiver is torn down first so only one receive thread and native instance exist
    /// per capture.
    /// </summary>
    public override async Task StartAsync()
    {
        await StopAsync();

        OnConnectionStateChanged(ConnectionState.Connecting);
        var name = NewTek.NDI.UTF.StringToUtf8(NdiCaptureSettings.Name);

        // Create a connection with this
        NDIlib.source_t recvSource = new NDIlib.source_t()
        {
            p_ndi_name = name
        };

        // Create the receiver
        NDIlib.recv_create_v3_t recvDesc = new NDIlib.recv_create_v3_t()
        {
            // Bind it to source we have chosen
            source_to_connect_to = recvSource,

            // Set it to prefer BGRX video since we can only display in 
            // this format
            color_format = NDIlib.recv_color_format_e.recv_color_format_e_BGRX_BGRA,

            // Set the bandwidth to high to indicated that ever receive all the
            // information that we might want. Alternatively, we could decide to 
            // receive the low bandwidth version. (This is how NDIlib.Studio Monitor 
            // and other receivers work.)
            bandwidth = NDIlib.recv_bandwidth_e.recv_bandwidth_highest,

            // Allow both fields and progressive frames. (we could select only
            // progressive frames if we wanted. In that case the SDK would convert
            // interlaced frames to be progressive as well).
            allow_video_fields = false,

            // A name for ourselves
            p_ndi_recv_name = NewTek.NDI.UTF.StringToUtf8("evdaroCameraCapture")
        };
    
        // Both UTF-8 strings are freed right after creation, so they must not be used once
        // recv_create_v3 returns.
        try
        {
            // create the actual recv instance
            _recvInstancePtr = NDIlib.recv_create_v3(ref recvDesc);
            // free the memory we allocated with StringToUtf8 (and OUR source_t also uses the same technique)
            System.Runtime.InteropServices.Marshal.FreeHGlobal(recvSource.p_ndi_name);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(recvDesc.p_ndi_recv_name);

            // A zero handle means no receiver was made; no thread starts and the state stays
            // Connecting.
            if (_recvInstancePtr != IntPtr.Zero)
            {
                _receiveThread = new Thread(ReceiveFrame)
                {
                    IsBackground = true,
                    Name = "evdaroCameraCaptureThread"
                };
                _receiveThread.Start();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Waits for the thread, which itself polls with a one second timeout, to finish before the
    /// native receiver is destroyed.
    /// </summary>
    public override async Task StopAsync()
    {
        OnConnectionStateChanged(ConnectionState.Disconnected);

        if (_receiveThread != null)
        {
            _isQuitting = true;
            var thread = _receiveThread;
            await Task.Run(() => thread.Join());
        }

        _receiveThread = null;
        // The flag is reset so a later start runs its new thread; the old one has already finished.
        _isQuitting = false;

        if (_recvInstancePtr != IntPtr.Zero)
        {
            NDIlib.recv_destroy(_recvInstancePtr);
            _recvInstancePtr = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Loops until asked to quit or the handle is cleared. Each frame of a kind the SDK handed over
    /// is freed here or in HandleVideoFrame, otherwise SDK buffers are not returned.
    /// </summary>
    void ReceiveFrame(object ndiReceiver)
    {
        // The descriptors
        while (_recvInstancePtr != IntPtr.Zero)
        {
            if (_isQuitting)
                return;

            OnConnectionStateChanged(ConnectionState.Connected);

            NDIlib.video_frame_v2_t videoFrame = new();
            NDIlib.audio_frame_v2_t audioFrame = new();
            NDIlib.metadata_frame_t metadataFrame = new();

            // Waits up to 1000 ms for a frame, which bounds how long a stop request goes unseen.
            switch (NDIlib.recv_capture_v2(_recvInstancePtr, ref videoFrame, ref audioFrame, ref metadataFrame, 1000))
            {
                // No data
                case NDIlib.frame_type_e.frame_type_none:
                    break;

                // Video data
                case NDIlib.frame_type_e.frame_type_video:
                    if (videoFrame.p_data == IntPtr.Zero)
                    {
                        NDIlib.recv_free_video_v2(_recvInstancePtr, ref videoFrame);
                        break;
                    }

                    HandleVideoFrame(videoFrame);
                    break;

                // Audio data
                case NDIlib.frame_type_e.frame_type_audio:
                    NDIlib.recv_free_audio_v2(_recvInstancePtr, ref audioFrame);
                    break;

                // Meta data
                case NDIlib.frame_type_e.frame_type_metadata:
                    NDIlib.recv_free_metadata(_recvInstancePtr, ref metadataFrame);
                    break;

                // Status change
                case NDIlib.frame_type_e.frame_type_status_change:
                    break;

                // Everything else
                case NDIlib.frame_type_e.frame_type_error: break;
                default: break;
            }
        }
    }

    /// <summary>
    /// Passes the SDK buffer on without copying, so subscribers must finish with the pixels during
    /// OnFrameReceived; it is freed right after.
    /// </summary>
    void HandleVideoFrame(NDIlib.video_frame_v2_t videoFrame)
    {
        var xres = videoFrame.xres;
        var yres = videoFrame.yres;
        var imageWidthF = (videoFrame.picture_aspect_ratio / ((double)yres / xres));

        // We are going to create an image that is the exact size of the picture
        // coming in. The image coming in might have "stride" (extra memory at the end
        // of each scan line). We could also ask the SDK to give us "stride-less" images
        // but it is much faster for us to make a bitmap that includes the stride in it's
        // memory rather than have the SDK have to copy the memory to remove it.
        var lineStride = videoFrame.line_stride_in_bytes;

        // Bits per pixel derived from the stride, e.g. 7680 bytes per line over 1920 pixels gives
        // 4 bytes, so 32 bits; padding beyond whole pixels is dropped by integer division.
        int bpp = lineStride / xres * 8;

        // Covers the whole buffer including stride padding, e.g. 1080 lines of 7680 bytes is
        // 8294400 bytes.
        var size = yres * lineStride;
        TotalReceivedFramesCounter++;
        var memoryCameraFrame = new MemoryCameraFrame(size, videoFrame.p_data, xres, yres, lineStride, bpp)
        {
            FrameNumber = TotalReceivedFramesCounter
        };
        OnFrameReceived(memoryCameraFrame);

        NDIlib.recv_free_video_v2(_recvInstancePtr, ref videoFrame);
    }
}

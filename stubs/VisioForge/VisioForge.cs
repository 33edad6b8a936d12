// Stand-in for the VisioForge Media Blocks SDK (VisioForge.Core), written from what
// evdaroCameraCapture calls. The SDK's media engine (GStreamer pipelines, decoders, renderers,
// device monitoring, ONVIF discovery) is not rebuilt: VisioForgeX.InitSDKAsync reports that the
// engine is not installed, so the cameras built on it stay disconnected, and a pipeline never
// starts. Blocks, settings and pads keep what they are given.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VisioForge.Core
{
    public static class VisioForgeX
    {
        public static Task InitSDKAsync(object context, bool initGStreamerOnly)
        {
            throw new NotSupportedException("The VisioForge media engine is not installed on this machine.");
        }

        public static void DestroySDK()
        {
        }
    }
}

namespace VisioForge.Core.Types
{
    public struct VideoFrameRate
    {
        public double Value { get; }

        public VideoFrameRate(double value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}

namespace VisioForge.Core.Types.Events
{
    public class ErrorsEventArgs : EventArgs
    {
        public string Message { get; }

        public ErrorsEventArgs(string message)
        {
            Message = message;
        }
    }

    public class VideoFrameXBufferEventArgs : EventArgs
    {
        public X.VideoFrameX Frame { get; }

        public VideoFrameXBufferEventArgs(X.VideoFrameX frame)
        {
            Frame = frame;
        }
    }
}

namespace VisioForge.Core.Types.X
{
    public enum VideoFormatX { BGR, BGRA, RGB, RGBA }

    public class VideoFrameX
    {
        public IntPtr Data { get; set; }
        public int DataSize { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Stride { get; set; }
    }
}

namespace VisioForge.Core.Types.X.Sources
{
    using VisioForge.Core.Types;

    public enum VideoCaptureDeviceAPI { DirectShow, MediaFoundation, KernelStreaming }

    public class VideoCaptureDeviceFormat
    {
        public VideoFrameRate FrameRate { get; set; }
    }

    public class VideoCaptureDeviceFormatInfo
    {
        public string Name { get; set; }
        public string Format { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public List<VideoFrameRate> FrameRateList { get; } = new List<VideoFrameRate>();

        public VideoCaptureDeviceFormat ToFormat()
        {
            return new VideoCaptureDeviceFormat();
        }
    }

    public class VideoCaptureDeviceInfo
    {
        public string Name { get; set; }
        public VideoCaptureDeviceAPI API { get; set; }
        public List<VideoCaptureDeviceFormatInfo> VideoFormats { get; } = new List<VideoCaptureDeviceFormatInfo>();
    }

    public class VideoCaptureDeviceSourceSettings
    {
        public VideoCaptureDeviceInfo Device { get; }
        public VideoCaptureDeviceFormat Format { get; set; }

        public VideoCaptureDeviceSourceSettings(VideoCaptureDeviceInfo device)
        {
            Device = device;
        }
    }

    public class VideoStreamInfo
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public VideoFrameRate FrameRate { get; set; }
    }

    public class MediaFileInfo
    {
        public List<VideoStreamInfo> VideoStreams { get; } = new List<VideoStreamInfo>();
    }

    public class RTSPSourceSettings
    {
        public Uri Uri { get; private set; }
        public string Login { get; private set; }
        public string Password { get; private set; }
        public bool AudioEnabled { get; set; }
        public bool UseGPUDecoder { get; set; }
        public string CustomVideoDecoder { get; set; }
        public TimeSpan Latency { get; set; }
        public bool CompatibilityMode { get; set; }

        public static Task<RTSPSourceSettings> CreateAsync(Uri uri, string login, string password, bool audioEnabled, bool readInfo)
        {
            return Task.FromResult(new RTSPSourceSettings { Uri = uri, Login = login, Password = password, AudioEnabled = audioEnabled });
        }

        /// <summary>Stream information is read by the engine; without it none is known.</summary>
        public MediaFileInfo GetInfo()
        {
            return null;
        }
    }

    public class HTTPSourceSettings
    {
        public Uri Uri { get; }
        public bool IsMJPEG { get; }
        public string UserID { get; set; }
        public string UserPassword { get; set; }

        public HTTPSourceSettings(Uri uri, bool isMJPEG)
        {
            Uri = uri;
            IsMJPEG = isMJPEG;
        }
    }
}

namespace VisioForge.Core.MediaBlocks
{
    using VisioForge.Core.Types.Events;

    public enum MediaBlockPadMediaType { Unknown, Video, Audio }

    public class MediaBlockPad
    {
        public MediaBlock Owner { get; }
        public MediaBlockPadMediaType MediaType { get; }
        public MediaBlockPad Peer { get; internal set; }

        public MediaBlockPad(MediaBlock owner, MediaBlockPadMediaType mediaType)
        {
            Owner = owner;
            MediaType = mediaType;
        }
    }

    public abstract class MediaBlock
    {
        public MediaBlockPad Input { get; }
        public MediaBlockPad Output { get; }

        protected MediaBlock(MediaBlockPadMediaType mediaType = MediaBlockPadMediaType.Video)
        {
            Input = new MediaBlockPad(this, mediaType);
            Output = new MediaBlockPad(this, mediaType);
        }

        public MediaBlockPad GetInputPadByType(MediaBlockPadMediaType mediaType)
        {
            return Input.MediaType == mediaType ? Input : null;
        }

        public MediaBlockPad GetOutputPadByType(MediaBlockPadMediaType mediaType)
        {
            return Output.MediaType == mediaType ? Output : null;
        }
    }

    /// <summary>
    /// Keeps the connections between the blocks. Playing them needs the media engine, which is
    /// not installed: StartAsync fails and reports that through OnError.
    /// </summary>
    public class MediaBlocksPipeline
    {
        private readonly List<Tuple<MediaBlockPad, MediaBlockPad>> connections = new List<Tuple<MediaBlockPad, MediaBlockPad>>();

        public event EventHandler<ErrorsEventArgs> OnError;

        public MediaBlocksPipeline(object context, object name)
        {
        }

        public void SetLicenseKey(string licenseKey, string userName, string email)
        {
        }

        public bool Connect(MediaBlockPad output, MediaBlockPad input)
        {
            if (output == null || input == null)
                return false;
            output.Peer = input;
            input.Peer = output;
            connections.Add(Tuple.Create(output, input));
            return true;
        }

        public Task<bool> StartAsync(bool onlyPreload)
        {
            OnError?.Invoke(this, new ErrorsEventArgs("The VisioForge media engine is not installed on this machine."));
            return Task.FromResult(false);
        }

        public Task StopAsync(bool force)
        {
            return Task.FromResult(0);
        }

        public Task DisposeAsync()
        {
            connections.Clear();
            return Task.FromResult(0);
        }

        /// <summary>The engine's hardware decoders (name, description): none without the engine.</summary>
        public static IEnumerable<Tuple<string, string>> GetHardwareDecoders(string[] codecs)
        {
            return new Tuple<string, string>[0];
        }

        public static IEnumerable<Tuple<string, string>> GetSoftwareH264Decoders()
        {
            return new Tuple<string, string>[0];
        }
    }

    public class TeeBlock : MediaBlock
    {
    }
}

namespace VisioForge.Core.MediaBlocks.Sources
{
    using VisioForge.Core.Types.X.Sources;

    public class RTSPSourceBlock : MediaBlock
    {
        public RTSPSourceSettings Settings { get; }
        public MediaBlockPad AudioOutput { get; }

        public RTSPSourceBlock(RTSPSourceSettings settings)
        {
            Settings = settings;
            AudioOutput = new MediaBlockPad(this, MediaBlockPadMediaType.Audio);
        }
    }

    public class HTTPSourceBlock : MediaBlock
    {
        public HTTPSourceSettings Settings { get; }

        public HTTPSourceBlock(HTTPSourceSettings settings)
        {
            Settings = settings;
        }
    }

    public class SystemVideoSourceBlock : MediaBlock
    {
        public VideoCaptureDeviceSourceSettings Settings { get; }

        public SystemVideoSourceBlock(VideoCaptureDeviceSourceSettings settings)
        {
            Settings = settings;
        }

        /// <summary>The engine lists the capture devices: none without it.</summary>
        public static Task<VideoCaptureDeviceInfo[]> GetDevicesAsync()
        {
            return Task.FromResult(new VideoCaptureDeviceInfo[0]);
        }
    }
}

namespace VisioForge.Core.MediaBlocks.VideoDecoders
{
    public class JPEGDecoderBlock : MediaBlock
    {
    }
}

namespace VisioForge.Core.MediaBlocks.Special
{
    public class NullRendererBlock : MediaBlock
    {
        public NullRendererBlock(MediaBlockPadMediaType mediaType) : base(mediaType)
        {
        }
    }
}

namespace VisioForge.Core.MediaBlocks.VideoProcessing
{
    using VisioForge.Core.Types.Events;
    using VisioForge.Core.Types.X;

    public class VideoSampleGrabberBlock : MediaBlock
    {
        public VideoFormatX Format { get; }

        public event EventHandler<VideoFrameXBufferEventArgs> OnVideoFrameBuffer;

        public VideoSampleGrabberBlock(VideoFormatX format, bool saveLastFrameImage, bool sendFrames)
        {
            Format = format;
        }
    }
}

namespace VisioForge.Core.MediaBlocks.OpenCV
{
    public class CVMotionCellsEventArgs : EventArgs
    {
        public bool IsMotion { get; set; }
    }

    public class CVMotionCellsBlock : MediaBlock
    {
        public event EventHandler<CVMotionCellsEventArgs> MotionDetected;
    }
}

namespace VisioForge.Core.MediaBlocks.VideoRendering
{
    using VisioForge.Core.UI.WPF;

    public class VideoRendererBlock : MediaBlock
    {
        public VideoView View { get; }
        public bool IsSync { get; set; } = true;

        public VideoRendererBlock(MediaBlocksPipeline pipeline, VideoView view)
        {
            View = view;
        }
    }
}

namespace VisioForge.Core.UI.WPF
{
    /// <summary>The video surface; without the engine nothing is drawn on it.</summary>
    public class VideoView : System.Windows.Controls.Control
    {
    }
}

namespace VisioForge.Core.VideoCaptureX
{
    public static class VideoCaptureCoreX
    {
        public static string SDK_Version
        {
            get { return typeof(VideoCaptureCoreX).Assembly.GetName().Version.ToString(); }
        }
    }
}

namespace VisioForge.Core
{
    using VisioForge.Core.Types.X.Sources;

    /// <summary>Watches the capture devices; without the engine none comes or goes.</summary>
    public class DeviceEnumerator
    {
        public static DeviceEnumerator Shared { get; } = new DeviceEnumerator();

        public event EventHandler<VideoCaptureDeviceInfo> OnVideoSourceAdded;
        public event EventHandler<VideoCaptureDeviceInfo> OnVideoSourceRemoved;

        public Task StartVideoSourceMonitorAsync()
        {
            return Task.FromResult(0);
        }
    }
}

namespace VisioForge.Core.VideoCapture
{
    /// <summary>ONVIF discovery runs in the engine: no camera answers without it.</summary>
    public class VideoCaptureCore : IDisposable
    {
        public VideoCaptureCore(bool isWpf)
        {
        }

        public Task<Uri[]> IP_Camera_ONVIF_ListSourcesAsync(TimeSpan timeout)
        {
            return Task.FromResult(new Uri[0]);
        }

        public void Dispose()
        {
        }
    }
}

namespace VisioForge.Core.ONVIFX
{
    public class ONVIFProfileX
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>An ONVIF device reached through the engine: without it no connection is made.</summary>
    public class ONVIFDeviceX : IDisposable
    {
        public Task<bool> ConnectAsync(string uri, string login, string password)
        {
            return Task.FromResult(false);
        }

        public Task<ONVIFProfileX[]> GetProfilesAsync()
        {
            return Task.FromResult(new ONVIFProfileX[0]);
        }

        public Task<string> GetVideoURLAsync(int profileIndex)
        {
            return Task.FromResult<string>(null);
        }

        public void Dispose()
        {
        }
    }
}

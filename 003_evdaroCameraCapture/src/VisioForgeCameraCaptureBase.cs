/*
 * Wraps a VisioForge media-blocks pipeline as a camera capture. A subclass supplies the source
 * block, which feeds a sample grabber; the grabber turns each frame into a MemoryCameraFrame for
 * OnFrameReceived and then passes the video on to a renderer drawing into the WPF VideoView.
 * StartAsync needs the static InitSdkAsync to have set IsInitialized first. Connection state moves
 * from Connecting to Connected, or to Disconnected on failure and in StopAsync. The static part
 * also watches device arrival and removal and keeps Devices in step for webcams of the matching
 * API.
 */
using evdaro.CameraCapture.Webcam;
using evdaro.Communication;
using evdaro.Logging;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VisioForge.Core;
using VisioForge.Core.MediaBlocks;
using VisioForge.Core.MediaBlocks.OpenCV;
using VisioForge.Core.MediaBlocks.Sources;
using VisioForge.Core.MediaBlocks.Special;
using VisioForge.Core.MediaBlocks.VideoProcessing;
using VisioForge.Core.MediaBlocks.VideoRendering;
using VisioForge.Core.Types;
using VisioForge.Core.Types.Events;
using VisioForge.Core.Types.X;
using VisioForge.Core.Types.X.Sources;
using VisioForge.Core.UI.WPF;
using VisioForge.Core.VideoCaptureX;
using ConnectionState = evdaro.Communication.enumConnectionState;

namespace evdaro.CameraCapture
{
    public abstract class VisioForgeCameraCaptureBase : CameraCaptureBase
    {
        private const string LicenceKey = "YOUR-LICENSE-KEY";

        protected MediaBlocksPipeline _mediaBlocksPipeline;
        protected MediaBlock _videoSourceBlock;

        private TeeBlock tBlock;
        private VideoSampleGrabberBlock vsg;
        private CVMotionCellsBlock cvm;

        private FileVersionInfo VisioForgeSdkVersion;
        private string sdkVersionText;

        private TeeBlock tBlock2;
        private VideoRendererBlock videoRendererBlock;

        private VideoView _videoView;

        public VideoView VideoView
        {
            get { return _videoView; }
            set { _videoView = value; }
        }

        /// <summary>
        /// The view is created once per instance, and each new renderer built by StartAsync draws
        /// into this same VideoView.
        /// </summary>
        protected VisioForgeCameraCaptureBase()
        {
            this.VideoView = new()
            {
                Background = null
            };
        }

        /// <summary>
        /// Builds and runs the underlying VisioForge pipeline. Source-specific
        /// construction is delegated to <see cref="BuildVideoSourceBlockAsync"/>.
        /// </summary>
        public override async Task StartAsync()
        {
            // A running pipeline is torn down first, so only one pipeline feeds the view and the
            // frame handler at a time.
            if (IsStarted)
                await StopAsync();

            OnConnectionStateChanged(ConnectionState.Connecting);

            // Connecting has already been raised, so without SDK initialization a caller sees
            // Connecting followed at once by Disconnected.
            if (!IsInitialized)
            {
                OnConnectionStateChanged(ConnectionState.Disconnected);
                return;
            }

            _mediaBlocksPipeline = new MediaBlocksPipeline(null, null);
            _mediaBlocksPipeline.SetLicenseKey(LicenceKey, "LicenseeName", "licensee@company.example");

            VisioForgeSdkVersion = FileVersionInfo.GetVersionInfo(typeof(MediaBlocksPipeline).Assembly.Location);
            // Formatted as major.minor.build of the SDK assembly, then the SDK_Version constant in
            // parentheses; the error handler prefixes every logged error with it.
            sdkVersionText = $"{VisioForgeSdkVersion.FileMajorPart}.{VisioForgeSdkVersion.FileMinorPart}.{VisioForgeSdkVersion.FileBuildPart} ({VideoCaptureCoreX.SDK_Version})";

            // The error handler is attached before the subclass builds its source, so errors
            // raised during source construction are logged too.
            _mediaBlocksPipeline.OnError += _mediaBlocksPipeline_OnError;

            _videoSourceBlock = await BuildVideoSourceBlockAsync(this, _mediaBlocksPipeline);
            // A null source ends the start as Disconnected, and no grabber or renderer is created.
            if (_videoSourceBlock == null)
            {
                OnConnectionStateChanged(ConnectionState.Disconnected);
                return;
            }

            MediaBlock lastVideoBlock = null;

            // Frames are grabbed as BGR, and the grabber sits between the source and the renderer,
            // so each rendered frame has first passed through _sg_OnVideoFrameBuffer.
            vsg = new VideoSampleGrabberBlock(VideoFormatX.BGR, false, false);
            vsg.OnVideoFrameBuffer += _sg_OnVideoFrameBuffer;
            _mediaBlocksPipeline.Connect(_videoSourceBlock.Output, vsg.Input);

            lastVideoBlock = vsg;

            videoRendererBlock = new VideoRendererBlock(_mediaBlocksPipeline, VideoView)
            {
                IsSync = false,
            };

            _mediaBlocksPipeline.Connect(lastVideoBlock.Output, videoRendererBlock.Input);

            // Only RTSP sources with audio enabled get this branch; their audio output is linked
            // to a renderer that discards the audio, so the audio pad is not left unlinked.
            if (_videoSourceBlock is RTSPSourceBlock rtspSource && rtspSource.Settings.AudioEnabled)
            {
                _mediaBlocksPipeline.Connect(rtspSource.AudioOutput, new NullRendererBlock(MediaBlockPadMediaType.Audio).Input);
            }

            try
            {
                // A false result goes through StopAsync, which raises Disconnected and clears all
                // pipeline references.
                if (! await _mediaBlocksPipeline.StartAsync(false))
                {
                    await StopAsync();
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                OnConnectionStateChanged(ConnectionState.Disconnected);

                Console.WriteLine(ex.ToString());

                return;
            }

            // Connected is raised only after the pipeline has started, and the base start runs
            // last.
            OnConnectionStateChanged(ConnectionState.Connected);

            await base.StartAsync();
        }

        /// <summary>
        /// Builds the per-source video block and returns it ready to be connected
        /// into the pipeline. Implemented by each subclass.
        /// </summary>
        internal abstract Task<MediaBlock> BuildVideoSourceBlockAsync(CameraCaptureBase cameraCapture, MediaBlocksPipeline mediaBlocksPipeline);

        private void cvm_MotionDetected(object sender, CVMotionCellsEventArgs e)
        {
            OnMotionDetected(e.IsMotion);
        }

        public override async Task StopAsync()
        {
            // With no pipeline this does nothing, so a second call raises no further Disconnected
            // and no second base stop.
            if (_mediaBlocksPipeline != null)
            {
                // The frame handler is removed before the pipeline stops, so frames produced
                // during shutdown are not forwarded.
                if (vsg is not null)
                {
                    vsg.OnVideoFrameBuffer -= _sg_OnVideoFrameBuffer;
                }
                vsg = null;

                if (cvm is not null)
                {
                    cvm.MotionDetected -= cvm_MotionDetected;
                }
                cvm = null;

                try
                {
                    // Failures while stopping or disposing are only logged; the finally block
                    // still clears the references, so the next StartAsync builds everything anew.
                    await _mediaBlocksPipeline.StopAsync(false);
                    await _mediaBlocksPipeline.DisposeAsync();

                    _mediaBlocksPipeline.OnError -= _mediaBlocksPipeline_OnError;
                }
                catch (Exception ex)
                {
                    Logging.Logging.DefaultLogging?.Log("VisioForge Exception on stopping: " + ex.Message, ex);
                }
                finally
                {
                    _mediaBlocksPipeline = null;
                    _videoSourceBlock = null;

                    tBlock = null;
                }

                OnConnectionStateChanged(ConnectionState.Disconnected);

                await base.StopAsync();
            }
        }

        private void _sg_OnVideoFrameBuffer(object sender, VisioForge.Core.Types.Events.VideoFrameXBufferEventArgs e)
        {
            // Each grabbed frame is converted and raised on the thread the SDK calls back on.
            MemoryCameraFrame frame = MemoryCameraFrame.FromVideoFrameX(e.Frame);

            OnFrameReceived(frame);
        }

        private void _mediaBlocksPipeline_OnError(object sender, ErrorsEventArgs e)
        {
            // This one message is dropped, and every other error message is logged.
            if (e.Message.Contains("Unregistered SDK version without limitations"))
            {
                return;
            }

            // The log line has three tab-separated fields: "VisioForge", the version text and the
            // trimmed message.
            Logging.Logging.DefaultLogging?.Log($"VisioForge\t{sdkVersionText}\t{e.Message.Trim()}");
        }

        public static async Task InitSdkAsync()
        {
            // IsInitialized becomes true only after the SDK init and the device monitor have both
            // succeeded. An exception leaves it false, so a later call tries again.
            if (IsInitialized) return;

            try
            {
                // On ARM nothing is initialized and IsInitialized stays false, so StartAsync on
                // any instance ends as Disconnected.
                if (!IsProcessArm)
                {
                    await VisioForgeX.InitSDKAsync(null, false);

                    await AfterSdkInitAsync();

                    IsInitialized = true;

                    var version = FileVersionInfo.GetVersionInfo(typeof(MediaBlocksPipeline).Assembly.Location);

                    Logging.Logging.DefaultLogging?.LogLine($"VisioForge SDK initialized {version}");
                }
                else
                {
                    Logging.Logging.DefaultLogging?.Log(LogTypes.Info, "VisioForge SDK not available on ARM (no H.264 cameras or Webcam)");
                }
            }
            catch (Exception ex)
            {
                Logging.Logging.DefaultLogging?.Log("Unable to init Visioforge SDK: " + ex.Message, ex);
            }
        }

        public static void DestroySdk()
        {
            try
            {
                if (!IsProcessArm)
                {
                    VisioForgeX.DestroySDK();
                }

                // The flag is reset on ARM as well, and also after a successful destroy.
                IsInitialized = false;
            }
            catch (Exception ex)
            {
                Logging.Logging.DefaultLogging?.Log("Unable to destroy Visioforge SDK: " + ex.Message, ex);
            }
        }

        private static async Task AfterSdkInitAsync()
        {
            // Only devices whose API matches WebcamCapture.Api are tracked. Changes are marshalled
            // through the WPF dispatcher and block until the collection has been updated.
            DeviceEnumerator.Shared.OnVideoSourceAdded += static (object sender, VideoCaptureDeviceInfo e) =>
            {
                if (e.API != WebcamCapture.Api)
                    return;

                Application.Current.Dispatcher.Invoke(() => Devices.Add(new WebcamCaptureDevice(e)));
            };

            DeviceEnumerator.Shared.OnVideoSourceRemoved += static (object sender, VideoCaptureDeviceInfo e) =>
            {
                if (e.API != WebcamCapture.Api)
                    return;

                // A device is matched by comparing InternalName with the reported name. If none
                // matches, FirstOrDefault yields null and Remove finds nothing to remove.
                Application.Current.Dispatcher.Invoke(() => Devices.Remove(Devices.FirstOrDefault((x) => x.InternalName == e.Name)));
            };

            await DeviceEnumerator.Shared.StartVideoSourceMonitorAsync();
        }

        #region Static

        /// <summary>
        /// True for both 32-bit and 64-bit ARM processes.
        /// </summary>
        private static bool IsProcessArm
        {
            get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture is System.Runtime.InteropServices.Architecture.Arm or System.Runtime.InteropServices.Architecture.Arm64; }
        }

        public static bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// One collection is shared by all instances and filled only by the device-monitor handlers
        /// registered in AfterSdkInitAsync.
        /// </summary>
        public static ObservableCollection<WebcamCaptureDevice> Devices { get; set; } = [];

        #endregion

    }
}

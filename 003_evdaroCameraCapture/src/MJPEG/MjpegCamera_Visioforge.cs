/*
 * Supplies the VisioForge pipeline source for an MJPEG camera: an HTTP source block on the
 * settings' stream URL, using the settings' credentials, feeds a JPEG decoder. The decoder rather
 * than the HTTP source is returned, so whatever uses the result receives decoded frames. Serial
 * number lookup and browser opening work as in MjpegCamera.
 */
using evdaro.Communication;
using evdaro.Extensions;
using evdaro.Logging;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using VisioForge.Core.MediaBlocks;
using VisioForge.Core.MediaBlocks.Sources;
using VisioForge.Core.MediaBlocks.VideoDecoders;
using VisioForge.Core.Types.X.Sources;

namespace evdaro.CameraCapture.Mjpeg
{
    public class MjpegCamera_Visioforge : VisioForgeCameraCaptureBase
    {
        public MjpegCameraSettings MjpegCameraSettings => (MjpegCameraSettings)this.Settings;
        public MjpegCamera_Visioforge(MjpegCameraSettings settings)
        {
            this.Settings = settings;
        }


        /// <summary>
        /// Delegates to the static builder with this instance's settings.
        /// </summary>
        internal override async Task<MediaBlock?> BuildVideoSourceBlockAsync(CameraCaptureBase cameraCapture, MediaBlocksPipeline pipeline)
        {
            return await GetVideoSourceBlock(cameraCapture, pipeline, this.Settings);
        }
        internal static async Task<MediaBlock?> GetVideoSourceBlock(CameraCaptureBase cameraCapture, MediaBlocksPipeline pipeline, ICameraCaptureSettings settings)
        {
            var cameraCaptureSettings = (MjpegCameraSettings)settings;
            Uri uri;
            // An address that Uri cannot parse is logged and gives null instead of a block.
            try
            {
                uri = new Uri(cameraCaptureSettings.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Logging.Logging.DefaultLogging.Log("Unable to create URI from " + cameraCaptureSettings.AbsoluteUri, ex);
                return null;
            }


            var httpSource = new HTTPSourceBlock(new HTTPSourceSettings(uri, true)
            {
                UserID = cameraCaptureSettings.Username,
                UserPassword = cameraCaptureSettings.Password
            });
            var jpegDecoderBlock = new JPEGDecoderBlock();
            // Links the source's video output pad to the decoder's video input inside the given
            // pipeline, before the decoder is returned.
            pipeline.Connect(httpSource.GetOutputPadByType(VisioForge.Core.MediaBlocks.MediaBlockPadMediaType.Video), jpegDecoderBlock.GetInputPadByType(MediaBlockPadMediaType.Video));
            return jpegDecoderBlock;
        }

        public void OpenBrowser()
        {
            ProcessExtensions.StartProcess("http://" + MjpegCameraSettings!.Host);
        }

        public override async Task<string?> GetSerialnumberAsync()
        {
            // As in MjpegCamera, only Axis types are asked for a serial number; other types give
            // null.
            if (MjpegCameraSettings.Type == MjpegCameraTypes.Axis)
            {
                var axisDeviceCommunication = new Axis.AxisDeviceCommunication(this.MjpegCameraSettings.Host, this.MjpegCameraSettings.Username, this.MjpegCameraSettings.Password);
                return await axisDeviceCommunication.GetSerialnumberAsync();
            }
            return null;
        }
    }
}

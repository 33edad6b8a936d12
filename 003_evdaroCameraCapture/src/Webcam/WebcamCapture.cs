/*
 * Builds a VisioForge system video source for a webcam that WebcamCaptureSettings names. Devices
 * are listed again on each build and filtered by the shared capture API. The saved format name
 * then picks the video format, which runs at its highest listed frame rate.
 */
using evdaro.CameraCapture.Webcam;
using VisioForge.Core;
using VisioForge.Core.MediaBlocks;
using VisioForge.Core.MediaBlocks.Sources;
using VisioForge.Core.Types.X.Sources;

namespace evdaro.CameraCapture.Webcam;

public class WebcamCapture : VisioForgeCameraCaptureBase
{
    public WebcamCaptureSettings WebcamSettings => (WebcamCaptureSettings)Settings;

    /// <summary>
    /// This field is static, so changing it affects device matching for every WebcamCapture
    /// instance.
    /// </summary>
    public static VideoCaptureDeviceAPI Api = VideoCaptureDeviceAPI.MediaFoundation;
    
    /// <summary>
    /// Initializes new instance of WebcamCapture
    /// </summary>
    public WebcamCapture(WebcamCaptureSettings settings)
    {
        Settings = settings;
    }

    internal override async Task<MediaBlock> BuildVideoSourceBlockAsync(CameraCaptureBase cameraCapture,
        MediaBlocksPipeline pipeline)
    {
        var webcamSettings = (WebcamCaptureSettings)Settings;
        _ = DeviceEnumerator.Shared;

        var devices = await SystemVideoSourceBlock.GetDevicesAsync();

        var device = devices
            .FirstOrDefault(a => a.Name == webcamSettings.Device && a.API == Api);

        // A device or format that cannot be found yields null rather than an exception.
        if (device == null)
        {
            return null;
        }

        var deviceSettings = new VideoCaptureDeviceSourceSettings(device);
        var format = device.VideoFormats.FirstOrDefault(a => a.Name == webcamSettings.Format);

        if (format == null)
        {
            return null;
        }

        deviceSettings.Format = format.ToFormat();

        // Sorting ascending and taking the last entry picks the highest rate, so 15, 30 and 60
        // give 60. An empty list gives the default value.
        deviceSettings.Format.FrameRate = format.FrameRateList.OrderBy(a => a.Value).LastOrDefault();
        cameraCapture.StreamFramerate = deviceSettings.Format.FrameRate;

        return new SystemVideoSourceBlock(deviceSettings);
    }

    public void OpenSettings()
    {
        var c = (SystemVideoSourceBlock)_videoSourceBlock;
    }
}

/*
 * Builds a VisioForge source block for an ONVIF camera by handing off to the H.264 or MJPEG camera
 * builders, chosen by the configured encoding type. The username, password and stream URL are
 * copied into a fresh settings object for the chosen builder, with its camera type set to Other.
 */
using evdaro.CameraCapture.Mjpeg;
using VisioForge.Core.MediaBlocks;

#pragma warning disable CA1416

namespace evdaro.CameraCapture.Onvif;

public class OnvifCamera : VisioForgeCameraCaptureBase
{
    public OnvifCameraSettings OnvifCameraSettings => (OnvifCameraSettings)Settings;

    /// <summary>
    /// Initializes new instance of OnvifCamera
    /// </summary>
    public OnvifCamera(OnvifCameraSettings settings)
    {
        Settings = settings;
    }

    internal override async Task<MediaBlock> BuildVideoSourceBlockAsync(CameraCaptureBase cameraCapture,
        MediaBlocksPipeline pipeline)
    {
        // Throws an InvalidCastException here if Settings holds anything other than
        // OnvifCameraSettings.
        _ = (OnvifCameraSettings)Settings;

        switch (OnvifCameraSettings.EncodingType)
        {
            case OnvifEncodingTypes.H264:
                return await H264.H264Camera.GetVideoSourceBlock(cameraCapture, pipeline, new H264.H264CameraSettings()
                {
                    Username = OnvifCameraSettings.Username,
                    Password = OnvifCameraSettings.Password,
                    Type = H264.H264CameraTypes.Other,
                    RequestUri = OnvifCameraSettings.StreamUrl
                });
            case OnvifEncodingTypes.Mjpeg:
                return await MjpegCamera_Visioforge.GetVideoSourceBlock(cameraCapture, pipeline, new MjpegCameraSettings()
                {
                    Username = OnvifCameraSettings.Username,
                    Password = OnvifCameraSettings.Password,
                    Type = MjpegCameraTypes.Other,
                    RequestUri = OnvifCameraSettings.StreamUrl
                });
            // Mpeg has no builder in this method, so the caller receives a null block for it.
            case OnvifEncodingTypes.Mpeg:
                return null;
            // Any encoding value not handled above ends here and throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}

using evdaro.Wpf.Extensions;
using System.Reflection;
using System.Windows;
using evdaro.CameraCapture.Mjpeg;
using evdaro.CameraCapture.File;
using evdaro.CameraCapture.Ndi;
using VisioForge.Core;

namespace evdaro.CameraCapture;

/// <summary>
/// Expose the camera capture settings.
/// </summary>
public interface ICameraCaptureSettings
{
}

/// <summary>
/// The settings types of the cameras (static members of ICameraCaptureSettings, which net48's
/// runtime cannot hold in an interface).
/// </summary>
public static class CameraCaptureSettingsTypes
{
    #region Static
    /// <summary>
    /// List of all existing camera settings types.
    /// </summary>
    public static List<Type> AllCameraSettingsTypes = CameraCaptureBase.LoadableTypes()
            .Where(x => !x.IsAbstract && typeof(ICameraCaptureSettings).IsAssignableFrom(x))
            .OrderBy(x => x.Namespace)
            .ThenBy(x => x.Name)
            .ToList();

    /// <summary>
    /// List of all visible camera setting types.
    /// </summary>
    public static List<Type> VisibleCameraSettingsTypes
    {
        // A new list is built on every read, so callers can change it without touching the static
        // list.
        get
        {
            // if VisioForge is initialized, return all camera settings types
            if (VisioForgeCameraCaptureBase.IsInitialized)
            {
                // Copies the cached list so the shared static cannot be changed through the
                // result.
                return [.. AllCameraSettingsTypes];
            }

            // otherwise, return only standard camera settings types
            return [typeof(MjpegCameraSettings), typeof(FileImageSettings), typeof(NdiCaptureSettings)];
        }
    }
    #endregion
}

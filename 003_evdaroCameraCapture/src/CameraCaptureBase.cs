using evdaro.Communication;
using evdaro.Wpf;
using evdaro.Wpf.Extensions;
using System.Reflection;
using System.Windows;
using ConnectionState = evdaro.Communication.enumConnectionState;

namespace evdaro.CameraCapture;

/// <summary>
/// Base class for camera capture.
/// </summary>
public abstract partial class CameraCaptureBase : NotifyPropertyChanged
{
    #region Properties

    /// <summary>
    /// Gets or sets the camera settings.
    /// </summary>
    public ICameraCaptureSettings Settings { get; protected set; }

    /// <summary>
    /// Occurs when a frame is received.
    /// </summary>
    public event EventHandler<FrameReceivedEventHandler> FrameReceived;

    /// <summary>
    /// Occurs when the connection state changes.
    /// </summary>
    public event EventHandler<CameraConnectionStateChangedEventArgs> ConnectionStateChanged;

    /// <summary>
    /// Gets the current connection state.
    /// </summary>
    public ConnectionState ConnectionState { get; private set; }

    /// <summary>
    /// Gets or sets the width of the stream.
    /// </summary>
    public int? StreamWidth { get; set; }

    /// <summary>
    /// Gets or sets the height of the stream.
    /// </summary>
    public int? StreamHeight { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Initializes the <see cref="CameraCaptureBase"/> class.
    /// </summary>
    static CameraCaptureBase()
    {
        // Every concrete subclass in this assembly is listed once at type load, ordered by
        // namespace and then name, so the list order is stable between runs.
        AllCameraTypes = LoadableTypes()
            .Where(x => !x.IsAbstract && typeof(CameraCaptureBase).IsAssignableFrom(x))
            .OrderBy(x => x.Namespace)
            .ThenBy(x => x.Name)
            .ToList();
    }

    /// <summary>
    /// The types of this assembly that load: where a camera's library or WPF is missing (Mono),
    /// the other cameras stay usable.
    /// </summary>
    internal static IEnumerable<Type> LoadableTypes()
    {
        try
        {
            return Assembly.GetExecutingAssembly().GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(t => t != null);
        }
    }

    /// <summary>
    /// Creates a new camera capture instance based on the specified camera settings.
    /// </summary>
    /// <param name="cameraSettings"></param>
    /// <returns></returns>
    public static CameraCaptureBase Create(ICameraCaptureSettings cameraSettings)
    {
        // The match uses the first parameter of the first constructor, so each capture type needs
        // a constructor whose first parameter is exactly its settings type. With no match,
        // FirstOrDefault yields null and CreateInstance throws.
        return (CameraCaptureBase)Activator.CreateInstance(
            AllCameraTypes.FirstOrDefault(
            x => x.GetConstructors()[0].GetParameters()[0].ParameterType == cameraSettings.GetType()), [cameraSettings]
        );
    }

    /// <summary>
    /// Gets all available camera types.
    /// </summary>
    public static List<Type> AllCameraTypes { get; }

    /// <summary>
    /// Shows the settings window for the camera.
    /// </summary>
    public void ShowSettingsWindow()
    {
        // The settings object opens its own window. The arguments pass a title, a flag and a null.
        Settings.ShowSettingsWindow("Settings", true, null);
    }

    /// <summary>
    /// Starts the camera capture asynchronously.
    /// </summary>
    /// <returns></returns>
    public virtual async Task StartAsync()
    {
        // The base only tracks the started flag. Overrides that call base keep IsStarted in step
        // with their own start.
        IsStarted = true;
    }

    /// <summary>
    /// Stops the camera capture asynchronously.
    /// </summary>
    /// <returns></returns>
    public virtual async Task StopAsync()
    {
        // IsStarted has a private setter, so overrides can only clear it through this base call.
        IsStarted = false;
    }

    /// <summary>
    /// Gets the serial number of the camera asynchronously.
    /// </summary>
    /// <returns></returns>
    public virtual async Task<string> GetSerialnumberAsync()
    {
        // Null means the source reports no serial number. Overrides supply one where the device
        // has it.
        return null;
    }

    #endregion Methods
}

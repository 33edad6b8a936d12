using evdaro.Communication;
using ConnectionState = evdaro.Communication.enumConnectionState;

namespace evdaro.CameraCapture;

/// <summary>
/// Event arguments for camera connection state changes.
/// </summary>
public class CameraConnectionStateChangedEventArgs : EventArgs
{
    #region Properties

    /// <summary>
    /// Gets or sets the capture device.
    /// </summary>
    public object Port { get; set; }

    /// <summary>
    /// Gets or sets the new connection state.
    /// </summary>
    public ConnectionState ConnectionState { get; set; }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CameraConnectionStateChangedEventArgs"/> class.
    /// </summary>
    public CameraConnectionStateChangedEventArgs()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CameraConnectionStateChangedEventArgs"/> class with the specified connection state.
    /// </summary>
    /// <param name="connectionState"></param>
    public CameraConnectionStateChangedEventArgs(ConnectionState connectionState)
    {
        // Port stays null here. Callers set it separately when they need to say which device
        // changed.
        ConnectionState = connectionState;
    }

    #endregion Constructors
}

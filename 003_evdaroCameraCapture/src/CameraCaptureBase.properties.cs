using evdaro.Communication;
using ConnectionState = evdaro.Communication.enumConnectionState;

namespace evdaro.CameraCapture;

public abstract partial class CameraCaptureBase
{
    #region Properties

    #region Private field

    /// <summary>
    /// MinValue makes the first frame close a rate window at once, so the first reported rate is 1.
    /// </summary>
    System.DateTime lastFpsUpdateTime = System.DateTime.MinValue;

    int framesSinceLastFpsUpdate;

    #endregion Private field

    /// <summary>
    /// Gets or sets the number of frames received per second.
    /// </summary>
    public int ReceivingFramesPerSecond
    {
        get;
        protected set
        {
            field = value;
            OnPropertyChanged();
        }
    } = 0;

    /// <summary>
    /// Gets or sets the total number of frames received.
    /// </summary>
    public int TotalReceivedFramesCounter
    {
        get;
        protected set
        {
            field = value;
            OnPropertyChanged();
        }
    } = 0;

    /// <summary>
    /// Gets or sets a value indicating whether the camera capture is started.
    /// </summary>
    public bool IsStarted { get; private set; } = false;

    #region Helper methods

    /// <summary>
    /// Called when a frame is received.
    /// </summary>
    protected void OnFrameReceived(CameraFrame frame)
    {
        // One timestamp is shared by the frame, LastFrameReceived and the rate window, so all
        // three agree.
        var receivedTime = DateTime.Now;

        if (frame != null)
        {
            frame.ReceivedAt = receivedTime;
        }

        LastFrameReceived = receivedTime;

        framesSinceLastFpsUpdate++;

        // The count is published about once a second, only when a frame arrives. With no frames
        // the last value stays.
        if (receivedTime.Subtract(lastFpsUpdateTime).TotalSeconds >= 1.0)
        {
            ReceivingFramesPerSecond = framesSinceLastFpsUpdate;
            lastFpsUpdateTime = receivedTime;
            framesSinceLastFpsUpdate = 0;
        }

        // A zero width means the source did not size the frame, so the decompressed size is used.
        // Null sizes give 0.
        if (frame != null && frame.Width == 0)
        {
            frame.Width = DecompressedWidth.GetValueOrDefault();
            frame.Height = DecompressedHeight.GetValueOrDefault();
        }

        // Handlers run on the thread that delivered the frame. A null frame is still passed on and
        // counted.
        FrameReceived?.Invoke(this, new FrameReceivedEventHandler() { Frame = frame });
    }

    /// <summary>
    /// Called when the connection state changes.
    /// </summary>
    /// <param name="connectionState"></param>
    protected void OnConnectionStateChanged(ConnectionState connectionState)
    {
        // Repeating the same state raises no event, so handlers see only real changes.
        if (ConnectionState == connectionState)
        {
            return;
        }

        ConnectionState = connectionState;
        ConnectionStateChanged?.Invoke(this, new CameraConnectionStateChangedEventArgs(connectionState));
    }

    #endregion

    /// <summary>
    /// Gets or sets the serial number of the camera.
    /// </summary>
    public string Serialnumber
    {
        get;
        set
        {
            // Setting the same string again raises no PropertyChanged.
            if (value == field)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the decompressed width of the stream.
    /// </summary>
    public int? DecompressedWidth { get; set; }

    /// <summary>
    /// Gets or sets the decompressed height of the stream.
    /// </summary>
    public int? DecompressedHeight { get; set; }

    /// <summary>
    /// The date and time value of the last received frame.
    /// </summary>
    public DateTime? LastFrameReceived;

    /// <summary>
    /// Gets the framerate of the stream.
    /// </summary>
    public VisioForge.Core.Types.VideoFrameRate? StreamFramerate { get; internal set; }
    #endregion

    #region Events

    /// <summary>
    /// Event handler for motion detection events.
    /// </summary>
    public event EventHandler<MotionDetectionEventArgs> MotionDetected;

    /// <summary>
    /// Called when motion detection occurs.
    /// </summary>
    /// <param name="isMotion"></param>
    protected void OnMotionDetected(bool isMotion)
    {
        // Raised on every call, even when the motion flag has not changed.
        MotionDetected?.Invoke(this, new MotionDetectionEventArgs(isMotion));
    }

    #endregion
}

namespace evdaro.CameraCapture;

/// <summary>
/// Event arguments for motion detection.
/// </summary>
public class MotionDetectionEventArgs : EventArgs
{
    #region Properties

    /// <summary>
    /// Gets or sets the capture device.
    /// </summary>
    public object Port { get; set; }

    /// <summary>
    /// Gets or sets the value indicating the state of motion.
    /// </summary>
    public bool IsMotion { get; set; }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MotionDetectionEventArgs"/> class.
    /// </summary>
    public MotionDetectionEventArgs()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MotionDetectionEventArgs"/> class with the specified value indicating the state of motion.
    /// </summary>
    /// <param name="isMotion"></param>
    public MotionDetectionEventArgs(bool isMotion)
    {
        // Port stays null here, as with the connection state arguments. Only the motion flag is
        // carried.
        IsMotion = isMotion;
    }

    #endregion Constructors
}

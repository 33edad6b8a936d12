namespace evdaro.CameraCapture;

/// <summary>
/// Event handler for frame received events.
/// </summary>
public class FrameReceivedEventHandler : EventArgs
{
    #region Properties

    /// <summary>
    /// Gets or sets the camera frame.
    /// </summary>
    public CameraFrame Frame { get; set; }

    #endregion
}

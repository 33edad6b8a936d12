namespace evdaro.Communication
{
    /// <summary>
    /// State of a port: Connecting while it waits for its peer or retries.
    /// </summary>
    public enum enumConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// How a port carries data: None for text lines, Binary for serialized objects.
    /// </summary>
    public enum StreamSerializationModes
    {
        None,
        Binary
    }
}

namespace evdaro.Communication.Serial
{
    /// <summary>
    /// The control lines of a serial port.
    /// </summary>
    public enum SerialPins
    {
        DataTerminalReady,
        RequestToSend,
        ClearToSend,
        DatasetReady,
        CarrierDetected
    }
}

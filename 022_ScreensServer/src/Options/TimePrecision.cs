namespace ScreensServer.Options
{
    /// <summary>
    /// The precision of a time shown on a layout; its values are those of evdaro's Precision, which
    /// a SetPropertyPacket may carry for it.
    /// </summary>
    public enum TimePrecision
    {
        Seconds = 0,
        Tenths = 1,
        Hundredths = 2,
        Thousandths = 3,
        TenThousandths = 4,
    }
}

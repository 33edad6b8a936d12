namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Why the host hands a heat to OptiExchange.ProcessHeatChanged.
    /// </summary>
    public enum ChangeReasons
    {
        UserChanged,
        RightClickInsertTime,
        DataChanged,
        UserChangedToAHeatWithNoResultsInIt,
        PushStartlistFromUser
    }

    /// <summary>
    /// What the display boards and the video wall show: the heat's running time, the time of day,
    /// the heat on track with its leader, or all of it.
    /// </summary>
    public enum DisplayOutputModes
    {
        Runtime,
        Daytime,
        HeatIsOnTrack,
        All
    }

    public enum DisplayDaytimeShiftModes
    {
        NoShift,
        ShiftTwoDigitsRight
    }

    public enum LogLevels
    {
        Information,
        Warning,
        Error,
        Exception
    }
}

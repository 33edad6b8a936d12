namespace evdaro.Logging
{
    /// <summary>
    /// Kind of a log entry, written by name into the log file. The values run from 0 without gaps
    /// (the background converter casts 0..n-1).
    /// </summary>
    public enum LogTypes
    {
        Information,
        Success,
        Warning,
        Error,
        Exception,
        Debug,
        Trace,
        Fatal,
        System,
        None,
        Info,
        Infomation,
        Fatal_Error,
    }
}

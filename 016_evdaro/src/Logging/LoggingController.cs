/*
 * Defines the method signature, a sender plus LogEventArgs, that log handlers must match.
 */
namespace evdaro.Logging
{
    public delegate void LogOccuredEventHandler(object sender, LogEventArgs e);
}

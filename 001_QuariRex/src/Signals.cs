/// <summary>
/// Horn output of the software countdown: a short conditional horn before the start, the start horn.
/// </summary>
internal enum THorn
{
    Off,
    OutputCond,
    Output
}

/// <summary>
/// Signal state of the software countdown, sent to the clock as its number.
/// </summary>
internal enum PStartState
{
    Idle,
    StartRunning,
    HornStartCond,
    HornStart
}

namespace QuariRex
{
    /// <summary>
    /// Light of a program step, stored on the clock as one digit.
    /// </summary>
    public enum Lights
    {
        Off,
        Red,
        Green
    }

    /// <summary>
    /// Horn of a program step, stored on the clock as one digit.
    /// </summary>
    public enum Horns
    {
        Off,
        Horn1,
        Horn2,
        Both
    }
}

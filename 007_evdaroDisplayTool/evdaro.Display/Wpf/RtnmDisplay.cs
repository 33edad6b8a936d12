using System;

namespace evdaro.Display.Wpf
{
    /// <summary>
    /// An RTNM board of a display group. The display tool declares the group's RTNM boards but
    /// drives its RTNMs from the profile, so neither class holds more.
    /// </summary>
    public class RtnmDisplay
    {
    }

    [Serializable]
    public class RtnmDisplaySettings
    {
    }
}

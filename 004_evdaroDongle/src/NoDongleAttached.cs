using System;

namespace evdaro.Dongle
{
    /// <summary>
    /// Thrown by Matrix.GetDongleData when no dongle is attached.
    /// </summary>
    public class NoDongleAttached : Exception
    {
    }
}

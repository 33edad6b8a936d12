using evdaro.Clients.Packets;
using evdaro.Communication;
using evdaro.RemoteManagement.Common;
using evdaro.Utils.Collections;

namespace evdaro.RemoteManagement.Services
{
    /// <summary>
    /// The power states.
    /// </summary>
    public enum UpsPowerStates
    {
        OnLine,
        OnBattery_BatteryGood,
        OnBattery_BatteryLow
    }
}

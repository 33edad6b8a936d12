using evdaro.Clients.Packets;
using evdaro.Communication;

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

namespace evdaro.RemoteManagement.Services
{
    internal static class UpsPowerStatesExtensions
    {
        /// <summary>
        /// Shows a UPS's answer on its service: alive, in good condition only on line.
        /// </summary>
        internal static void Show(this Service ups, UpsPowerStates state, int batteryCharge)
        {
            ups.IsAlive = true;
            ups.IsGoodCondition = state == UpsPowerStates.OnLine;
            ups.StatusText = state == UpsPowerStates.OnLine ? "On line" : state == UpsPowerStates.OnBattery_BatteryGood ? "On battery" : "On battery, battery low";
            ups.InfoText = "Battery " + batteryCharge + "%";
        }

        /// <summary>
        /// A UPS that does not answer.
        /// </summary>
        internal static void ShowError(this Service ups, string message)
        {
            ups.IsAlive = false;
            ups.IsGoodCondition = false;
            ups.StatusText = message;
        }
    }
}

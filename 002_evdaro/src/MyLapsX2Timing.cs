/*
 * Wraps an X2 timing connection for the additional-timing host, configured from the host's X2
 * settings. Each passing from its timing events goes to the host's passing handler, and each port
 * connection state change is logged through the host's log sink when one exists.
 */
using evdaro.AdditionalTimingLibrary;
using evdaro.Communication.Timing.MyLaps;

internal class MyLapsX2Timing : X2
{
    private readonly MyLapsX2AtlSettings m_Settings;
    private readonly global::evdaro.AdditionalTimingLibrary.AdditionalTiming at;

    public global::evdaro.AdditionalTimingLibrary.MyLapsX2AtlSettings Settings => m_Settings;

    public MyLapsX2Timing(AdditionalTiming additionalTiming) : base(additionalTiming.Settings.MyLapsX2)
    {
        at = additionalTiming;
        m_Settings = at.Settings.MyLapsX2;
        TimingEvents.Passing += (sender, e) => at.TimingEvents_Passing(sender, e);

        PortConnectionStateChanged += (sender, e) => at.OptiExchange?.RaiseLogEvent(
                global::evdaro.AdditionalTimingLibrary.OptiExchange.LogLevels.Information,
                string.Format(global::evdaro.AdditionalTimingLibrary.Properties.Resources.MyLapsConnectionstate, e.ConnectionState),
                null
            );
        // Called last, after both handlers are attached. The override below does nothing while the
        // settings are disabled.
        Connect();
    }
    public override void Connect()
    {
        if (Settings.Enabled)
            base.Connect();
    }
}

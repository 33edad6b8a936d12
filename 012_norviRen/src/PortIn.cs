using System;
using System.ComponentModel;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Usb;

namespace norviRen
{
    /// <summary>
    /// The clock input: a timing port, and the Timy on USB where it is enabled. Each time of day
    /// they send (the Timy PC timer's status lines) becomes a ClockTick.
    /// </summary>
    public class PortIn : Timing
    {
        public PortIn(ISynchronizeInvoke synchronizationObject, TimingSettings settings, AlgeTimyUsbSettings timyUsbSettings)
            : base(synchronizationObject, settings)
        {
            this.TimingEvents.ChannelStatesReceived += this.ChannelStatesReceived;
            if (timyUsbSettings.Enabled)
            {
                this.TimyUsb = new AlgeTimy(synchronizationObject, timyUsbSettings);
                this.TimyUsb.TimingEvents.ChannelStatesReceived += this.ChannelStatesReceived;
            }
        }

        /// <summary>
        /// Null while the Timy USB is disabled.
        /// </summary>
        public AlgeTimy TimyUsb { get; private set; }

        public event ClockTickEventHandler ClockTick;

        public void OnClockTick(DateTime time)
        {
            this.ClockTick?.Invoke(this, time);
        }

        private void ChannelStatesReceived(object sender, ChannelStatesEventArgs e)
        {
            this.OnClockTick(DateTime.Today + e.TimeOfDay.ToTimeSpan());
        }
    }
}

using System;
using System.Collections.Generic;
using HidSharp;
using HidSharp.Reports;

namespace evdaro.RemoteManagement.Services
{
    /// <summary>
    /// An APC UPS on USB, a HID power device (vendor id 0x051D), read every SleepDuration through
    /// HidSharp: of its feature reports, the battery-system usages ACPresent, Discharging,
    /// BelowRemainingCapacityLimit and RemainingCapacity give the power state.
    /// </summary>
    public class UpsUsb : UpsService
    {
        private const int ApcVendorId = 0x051D;
        private const uint RemainingCapacity = 0x850066, BelowRemainingCapacityLimit = 0x850042, Discharging = 0x850045, ACPresent = 0x8500D0;


        public UpsUsbSettings Settings
        {
            get { return (UpsUsbSettings)base.Settings; }
        }

        public UpsUsb(ServicesGroup parent, UpsUsbSettings settings)
            : base(parent, settings)
        {
        }

        protected override void Poll()
        {
            try
            {
                HidDevice device = DeviceList.Local.GetHidDeviceOrNull(ApcVendorId, null, null, string.IsNullOrEmpty(this.Settings.SerialNumber) ? null : this.Settings.SerialNumber);
                if (device == null)
                {
                    this.ShowError("No APC UPS on USB");
                    return;
                }

                Dictionary<uint, int> values = new Dictionary<uint, int>();
                using (HidStream stream = device.Open())
                {
                    foreach (Report report in device.GetReportDescriptor().FeatureReports)
                    {
                        byte[] buffer = new byte[report.Length];
                        buffer[0] = report.ReportID;
                        stream.GetFeature(buffer);
                        report.Read(buffer, 0, value =>
                        {
                            foreach (uint usage in value.Usages)
                                values[usage] = value.GetLogicalValue();
                        });
                    }
                }

                int flag;
                bool onBattery = (values.TryGetValue(Discharging, out flag) && flag != 0) || (values.TryGetValue(ACPresent, out flag) && flag == 0);
                bool low = values.TryGetValue(BelowRemainingCapacityLimit, out flag) && flag != 0;

                this.PowerState = !onBattery ? UpsPowerStates.OnLine : low ? UpsPowerStates.OnBattery_BatteryLow : UpsPowerStates.OnBattery_BatteryGood;

                int charge;
                values.TryGetValue(RemainingCapacity, out charge);
                this.Show(this.PowerState, charge);
            }
            catch (Exception e)
            {
                this.ShowError(e.Message);
            }
        }
    }
}

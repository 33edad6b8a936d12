using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using evdaro.Communication.Timing.Usb;
using evdaro.Settings;

namespace evdaro.Communication.Timing.Windspeed
{
    /// <summary>
    /// How long a wind meter measures after the start.
    /// </summary>
    public enum MeasurementModes
    {
        Seconds5,
        Seconds10,
        Seconds13,
        Seconds10With10SecondsDelay
    }

    /// <summary>
    /// A wind meter on a port. The meters' line layouts and commands are not known from the code:
    /// a line that starts with a signed decimal number (e.g. "+1.3 m/s", "-0,4") is a reading, "OK"
    /// answers a command and any other line is a failed answer; a measurement mode is set with the
    /// line "MODE" and the mode's name.
    /// </summary>
    public abstract class WindspeedMeter
    {
        public const string ModeCommand = "MODE ";
        public const string Acknowledge = "OK";

        public Communication Port { get; private set; }

        public event EventHandler<WindReceivedEventArgs> WindReceived;
        public event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

        protected WindspeedMeter(ISynchronizeInvoke synchronizeInvoke, CommunicationSettings portSettings)
        {
            Port = new Communication(synchronizeInvoke, portSettings);
            Port.LineReceived += (sender, e) => OnLineReceived(e.Line);
        }

        public virtual void Connect()
        {
            Port.Connect();
        }

        public virtual void Disconnect()
        {
            Port.Disconnect();
        }

        public virtual void SetMeasurementMode(MeasurementModes mode)
        {
            Port.SendEncapsulated(ModeCommand + mode);
        }

        protected void OnLineReceived(string line)
        {
            string text = (line ?? "").Trim();
            Match reading = Regex.Match(text, @"^[+-]?\d+([.,]\d+)?");
            if (reading.Success)
                WindReceived?.Invoke(this, new WindReceivedEventArgs(double.Parse(reading.Value.Replace(',', '.'), CultureInfo.InvariantCulture)));
            else if (text.Length > 0)
                ResponseReceived?.Invoke(this, new ResponseReceivedEventArgs(text == Acknowledge));
        }
    }

    /// <summary>
    /// An ALGE wind meter on a serial port or behind a Timy on USB.
    /// </summary>
    public class TimyWindspeed : WindspeedMeter
    {
        public AlgeTimy TimyUsb { get; private set; }

        public TimyWindspeed(ISynchronizeInvoke synchronizeInvoke, TimyWindspeedSettings settings)
            : base(synchronizeInvoke, settings.PortSettings)
        {
            TimyUsb = new AlgeTimy(synchronizeInvoke, settings.TimyUsb, false);
            TimyUsb.LineReceived += (sender, e) => OnLineReceived(e.Data);
        }

        public override void Connect()
        {
            base.Connect();
            TimyUsb.Start();
        }

        public override void Disconnect()
        {
            base.Disconnect();
            TimyUsb.Stop();
        }

        public override void SetMeasurementMode(MeasurementModes mode)
        {
            base.SetMeasurementMode(mode);
            TimyUsb.SendCommand(ModeCommand + mode);
        }
    }

    /// <summary>
    /// A Timetronic wind meter on a serial port.
    /// </summary>
    public class TimetronicWindspeed : WindspeedMeter
    {
        public TimetronicWindspeed(ISynchronizeInvoke synchronizeInvoke, TimetronicWindspeedSettings settings)
            : base(synchronizeInvoke, settings.PortSettings)
        {
        }
    }

    [TypeConverter(typeof(ExpandableConverter<TimyWindspeedSettings>))]
    public class TimyWindspeedSettings
    {
        /// <summary>
        /// The serial port starts disabled with a placeholder name.
        /// </summary>
        public CommunicationSettings PortSettings { get; set; } = new CommunicationSettings { Enabled = false, SerialSettings = { Port = "COMx", Baudrate = 9600 } };
        public AlgeTimyUsbSettings TimyUsb { get; set; } = new AlgeTimyUsbSettings { Enabled = false };
    }

    [TypeConverter(typeof(ExpandableConverter<TimetronicWindspeedSettings>))]
    public class TimetronicWindspeedSettings
    {
        public CommunicationSettings PortSettings { get; set; } = new CommunicationSettings { Enabled = false, SerialSettings = { Port = "COMx", Baudrate = 9600 } };
    }
}

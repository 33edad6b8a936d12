using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;

namespace evdaro.RemoteManagement.Services
{
    /// <summary>
    /// An APC UPS on a serial port (2400 baud, 8N1), asked every SleepDuration in APC's smart
    /// protocol: "Y" switches it to smart mode (answer "SM"), "Q" gives its status flags in hex
    /// (0x08 on line, 0x10 on battery, 0x40 battery low), "f" its battery charge in percent. Each
    /// answer ends with CR LF.
    /// </summary>
    public class UpsSerial : UpsService
    {
        private SerialPort port;

        public UpsSettings Settings
        {
            get { return (UpsSettings)base.Settings; }
        }

        public UpsSerial(ServicesGroup parent, UpsSettings settings)
            : base(parent, settings)
        {
        }

        protected override void OnPollStopped()
        {
            if (this.port != null)
                this.port.Close();
        }

        protected override void Poll()
        {
            try
            {
                if (this.port == null)
                {
                    this.port = new SerialPort(this.Settings.Port, 2400, Parity.None, 8, StopBits.One) { NewLine = "\r\n", ReadTimeout = 2000 };
                    this.port.Open();
                }

                if (Ask("Y") != "SM")
                    throw new IOException("The UPS does not answer in smart mode");

                int flags = int.Parse(Ask("Q"), NumberStyles.HexNumber);
                int charge = (int)double.Parse(Ask("f"), CultureInfo.InvariantCulture);

                if ((flags & 0x10) == 0)
                    this.PowerState = UpsPowerStates.OnLine;
                else if ((flags & 0x40) == 0)
                    this.PowerState = UpsPowerStates.OnBattery_BatteryGood;
                else
                    this.PowerState = UpsPowerStates.OnBattery_BatteryLow;

                this.Show(this.PowerState, charge);
            }
            catch (Exception e)
            {
                this.ShowError(e.Message);

                // Opened again on the next poll, so a UPS plugged in later is found.
                if (this.port != null)
                    this.port.Close();
                this.port = null;
            }
        }

        private string Ask(string command)
        {
            this.port.DiscardInBuffer();
            this.port.Write(command);
            return this.port.ReadLine().Trim();
        }
    }
}

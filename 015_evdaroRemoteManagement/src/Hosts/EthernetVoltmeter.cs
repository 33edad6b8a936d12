using System;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Xml;

namespace evdaro.RemoteManagement.Hosts
{
    /// <summary>
    /// A voltmeter on the network, watching a battery: every SleepDuration it reads the XML page
    /// http://RemoteHost/status.xml and its element "voltage", shows "12.6 V" and raises the alarm
    /// (IsGoodCondition false) below Settings.VoltageAlarm.
    /// </summary>
    public class EthernetVoltmeter : Host
    {
        private Thread statusThread;
        private bool isShutdown = false;

        public EthernetVoltmeterSettings Settings
        {
            get { return (EthernetVoltmeterSettings)base.Settings; }
        }

        /// <summary>
        /// The last voltage read; int.MinValue before the first reading or when it was unreadable.
        /// </summary>
        public float Voltage { get; private set; } = int.MinValue;

        public EthernetVoltmeter(HostsGroup parent, EthernetVoltmeterSettings settings)
            : base(parent, settings)
        {
        }

        internal override void Initialize()
        {
            base.Initialize();

            this.statusThread = new Thread(OnStatusThread);
            this.statusThread.IsBackground = true;
            this.statusThread.Priority = ThreadPriority.Lowest;
            this.statusThread.Start();
        }

        internal override void Shutdown()
        {
            base.Shutdown();

            this.isShutdown = true;
        }

        private void OnStatusThread()
        {
            while (!this.isShutdown)
            {
                ReadVoltage();

                Thread.Sleep(Program.Settings.SleepDuration);
            }
        }

        private void ReadVoltage()
        {
            try
            {
                XmlDocument document = new XmlDocument();
                using (WebClient web = new WebClient())
                    document.LoadXml(web.DownloadString("http://" + this.Settings.RemoteHost + "/status.xml"));

                this.Voltage = GetValue(document, "voltage");

                if (this.Voltage == int.MinValue)
                {
                    this.InfoText = "No voltage";
                    this.IsGoodCondition = false;
                    return;
                }

                this.InfoText = this.Voltage.ToString("0.0", CultureInfo.InvariantCulture) + " V";
                this.IsGoodCondition = this.Voltage >= Program.Settings.VoltageAlarm;
            }
            catch (Exception e)
            {
                this.InfoText = e.Message;
            }
        }

        /// <summary>
        /// Takes '.' and ',' as the decimal separator; a missing or unreadable value gives int.MinValue.
        /// </summary>
        private float GetValue(XmlDocument document, string key)
        {
            XmlNodeList elements = document.GetElementsByTagName(key);
            float value;

            if (elements.Count == 0 || !float.TryParse(elements[0].InnerText.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return int.MinValue;
            }

            return value;
        }
    }
}

using System;
using System.IO;
using System.Threading;
using evdaro.Clients.Packets;
using evdaro.Communication;

namespace evdaro.RemoteManagement.Hosts
{
    /// <summary>
    /// A PC that runs the remote-client agent: pinged like every host, and linked to the agent by an
    /// object port (Port) that brings its screen every SleepDuration and takes the commands.
    /// </summary>
    public class Client : Host
    {
        private Timer screenshotTimer;
        private byte[] screenshot;

        public ClientSettings Settings
        {
            get { return (ClientSettings)base.Settings; }
        }

        public Communication.Communication Port { get; private set; }

        /// <summary>
        /// The client's last screen, as a PNG file's bytes; null until the agent sent one.
        /// </summary>
        public byte[] Screenshot
        {
            get { return this.screenshot; }
            private set
            {
                this.screenshot = value;
                OnPropertyChanged("Screenshot");
            }
        }

        public Client(HostsGroup parent, ClientSettings settings)
            : base(parent, settings)
        {
        }

        internal override void Initialize()
        {
            base.Initialize();

            this.Port = new Communication.Communication(CommunicationSettings.CreateTcpClient(this.Settings.RemoteHost, this.Settings.Port, true));
            this.Port.ObjectReceived += Port_ObjectReceived;
            this.Port.Connect();

            this.screenshotTimer = new Timer(o => RequestScreenshot(), null, 0, Program.Settings.SleepDuration);
        }

        private void RequestScreenshot()
        {
            if (this.Port.ConnectionState == enumConnectionState.Connected)
                this.Port.Send(new RequestScreenshot());
        }

        private void Port_ObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            if (e.Object is ResponseScreenshot response)
                this.Screenshot = response.Image;
        }

        /// <summary>
        /// Public: the clients pane refreshes the client's bindings after editing it.
        /// </summary>
        public new void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Shows the infosystem page (Settings.InfosystemUrl) in Chrome on the client, full screen.
        /// </summary>
        public void StartInfosystemChrome()
        {
            this.Port.Send(new RequestProcessStart { FileName = "chrome.exe", Arguments = "--kiosk " + Program.Settings.InfosystemUrl });
        }

        public void StopInfosystem()
        {
            this.Port.Send(new RequestProcessStop { ProcessName = "chrome" });
        }

        public void Reboot()
        {
            this.Port.Send(new RequestShutdown { Reboot = true });
        }

        /// <summary>
        /// Shuts the client PC down; disposing the host is Host.Shutdown.
        /// </summary>
        public new void Shutdown()
        {
            this.Port.Send(new RequestShutdown { Reboot = false });
        }

        /// <summary>
        /// Sends the PowerShell script file to the client, which runs it.
        /// </summary>
        public void SendScript(string fileName)
        {
            this.Port.Send(new RequestScript { FileName = Path.GetFileName(fileName), Script = File.ReadAllText(fileName) });
        }

        public override void Dispose()
        {
            base.Dispose();

            this.screenshotTimer.Dispose();
            this.Port.Disconnect();
        }
    }
}

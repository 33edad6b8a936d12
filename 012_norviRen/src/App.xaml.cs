using System;
using System.Linq;
using System.Windows;
using evdaro.Communication.Timing.Usb;
using evdaro.Settings;
using evdaro.Wpf;
using H.NotifyIcon;

namespace norviRen
{
    /// <summary>
    /// The start: loads the settings and creates the clock input, the output ports (fed by the
    /// input's ticks) and the SNTP server and client; the main window connects the ports.
    /// </summary>
    public partial class App : Application
    {
        public Settings Settings { get; set; }
        public PortIn PortIn { get; set; }
        public PortsOut PortsOut { get; set; }
        public NtpServer NtpServer { get; set; }
        public NtpClient NtpClient { get; set; }
        public TaskbarIcon TaskbarIcon { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered before anything touches AlgeTimy, so the Timy driver can be found.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => AlgeTimy.ResolveAssembly(sender, args);

            this.Settings = XMLSettings.LoadFromMyDocuments<Settings>("norviRen", e.Args.FirstOrDefault());

            SynchronizeInvokeWrapper synchronizationObject = new SynchronizeInvokeWrapper(this.Dispatcher);
            this.PortIn = new PortIn(synchronizationObject, this.Settings.PortIn, this.Settings.TimyUsb);
            this.PortsOut = new PortsOut(synchronizationObject, this.Settings.PortsOut, this.PortIn);

            this.NtpServer = new NtpServer(this.Settings.SntpServerPort);
            this.NtpServer.Start();
            this.NtpClient = new NtpClient(this.Settings.SntpClientServer, this.Settings.SntpClientPort, this.Settings.SntpClientInterval);
            this.NtpClient.Start();

            base.OnStartup(e);
        }

        /// <summary>
        /// Settings changed in the settings dialog are saved on exit.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            this.Settings.Save();
            this.PortIn.Disconnect();
            this.PortIn.TimyUsb?.Stop();
            this.PortsOut.Disconnect();
            this.NtpServer.Stop();
            this.NtpClient.Stop();
            this.TaskbarIcon?.Dispose();
            base.OnExit(e);
        }
    }
}

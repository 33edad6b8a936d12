using System;
using evdaro.Communication;
using Screens.Exchange;
using Screens.Exchange.Packets;

namespace ScreensClient
{
    /// <summary>
    /// The main window's work with the servers, apart from the window (which cannot load where
    /// WPF is absent): it asks for the layout information, hands each packet from a server to the
    /// window's handler for it, and sends what the window's controls set.
    /// </summary>
    public class ServerConnection
    {
        public ServerConnection(ScreenClient screenClient, Settings settings)
        {
            ScreenClient = screenClient;
            Settings = settings;

            ScreenClient.ObjectReceived += new EventHandler<ObjectReceivedEventArgs>(Port_ObjectReceived);
            ScreenClient.PortConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(Port_ConnectionStateChanged);
        }

        public ScreenClient ScreenClient { get; private set; }

        public Settings Settings { get; private set; }

        public event Action<PreviewPacket> PreviewReceived;

        public event Action<RenderLayoutsOnDiskPacket> WorkingDirectoryReceived;

        public event Action<ServerLogPacket> ServerLogReceived;

        /// <summary>
        /// Layout information is requested only on a change to Connected, and only while the
        /// setting is on.
        /// </summary>
        private void Port_ConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            if (e.ConnectionState != evdaro.Communication.enumConnectionState.Connected)
                return;

            if (Settings.RequestLayoutInformationFromServer == false)
                return;

            ScreenClient.Send(new RequestLayoutInformationPacket());
        }

        /// <summary>
        /// Dispatches by packet type. The first match wins and other packets are ignored.
        /// </summary>
        private void Port_ObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            PreviewPacket pp = e.Object as PreviewPacket;

            if (pp != null)
            {
                PreviewReceived?.Invoke(e.Object as PreviewPacket);
                return;
            }

            RenderLayoutsOnDiskPacket rld = e.Object as RenderLayoutsOnDiskPacket;

            if (rld != null)
            {
                WorkingDirectoryReceived?.Invoke(e.Object as RenderLayoutsOnDiskPacket);
                return;
            }

            if (e.Object is ServerLogPacket)
            {
                ServerLogReceived?.Invoke(e.Object as ServerLogPacket);
                return;
            }

            // This request is sent whatever RequestLayoutInformationFromServer says.
            if (e.Object is RenderLayoutsOnDiskChangedPacket)
            {
                RequestLayoutInformation();
            }
        }

        private void RequestLayoutInformation()
        {
            ScreenClient.Send(new RequestLayoutInformationPacket());
        }

        public void SendCustom(string layoutName, string elementName, string propertyName, string value)
        {
            ScreenClient.SetProperty(layoutName, elementName, propertyName, value);
        }

        /// <summary>
        /// Sends a packet on every change, including each step of a drag. The cast truncates, so
        /// 57.8 becomes 57.
        /// </summary>
        public void ChangeBrightness(double value)
        {
            ChangeBrightnessPacket cbp = new ChangeBrightnessPacket();
            cbp.Brightness = (int)value;

            ScreenClient.Send(cbp);
        }

        /// <summary>
        /// Closed before the host changes so that the reopen uses the new name.
        /// </summary>
        public void Reconnect(string host)
        {
            ScreenClient.Disconnect();
            ScreenClient.Settings.Ports[0].TcpClientSettings.RemoteHost = host;

            ScreenClient.Connect();
        }

        public void Disconnect()
        {
            ScreenClient.Disconnect();
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using evdaro.Communication;
using evdaro.Logging;
using evdaroCommunication.Tests;
using Screens.Exchange;
using Screens.Exchange.Packets;
using ScreensServer.Communication;
using ScreensServer.Presentation;
using Xunit;

namespace ScreensClient.Tests
{
    /// <summary>
    /// A ScreensServer's render manager that keeps what the server's client port asks of it.
    /// </summary>
    internal sealed class RenderManagerStandIn : IRenderManager
    {
        public readonly BlockingCollection<object> Calls = new BlockingCollection<object>();
        public Logging Log { get; } = new Logging();
        public void Invoke(Action action) => action();
        public void LoadLayout(string xamlFilename, string uniqueName) => Calls.Add("Load " + uniqueName + " " + xamlFilename);
        public void ShowLayout(string uniqueName, bool shouldBeOnlyLayout) => Calls.Add("Show " + uniqueName);
        public bool UnloadLayout(string uniqueName) => true;
        public void UnloadAllLayouts() { }
        public void SetProperty(SetPropertyPacket packet) => Calls.Add(packet);
        public void OnSetProperty(string layoutName, string elementName, string propertyName, object value) { }
        public void CallMethod(CallMethodPacket packet) { }
        public void OnCallMethod(string layoutName, string elementName, string methodName, string[] values) { }
        public void OnSetDataContextProperty(SetDataContextPropertyPacket packet) { }
        public void ChangeBrightness(int brightness) => Calls.Add("Brightness " + brightness);
        public void RunSequence(string sequenceName, List<SequenceLayout> layouts) { }
        public void StopSequence() { }

        public RenderLayoutsOnDiskPacket GetAvailableRenderLayoutsOnDisk()
        {
            Calls.Add("LayoutsOnDisk");
            return new RenderLayoutsOnDiskPacket { WorkingDirectory = "Interface", Layouts = { new RenderLayoutOnDisk { Filename = "Live.xaml" } } };
        }

        public PreviewPacket GetScreenshotPacket() => new PreviewPacket { Screenshot = new Bitmap(4, 3) };
    }

    /// <summary>
    /// A ScreensServer's client port on 127.0.0.1 and the client's classes as App builds them from
    /// its settings, with the port pointed at that server.
    /// </summary>
    internal sealed class Client : IDisposable
    {
        public readonly RenderManagerStandIn RenderManager = new RenderManagerStandIn();
        public readonly ClientsCommunication Server;
        public readonly ThreadInvoker Invoker = new ThreadInvoker();
        public readonly Settings Settings = new Settings();
        public readonly ScreenClient ScreenClient;
        public readonly ServerConnection Connection;
        public readonly BlockingCollection<PreviewPacket> Previews = new BlockingCollection<PreviewPacket>();

        public Client(Action<Settings> change = null)
        {
            Server = new ClientsCommunication(RenderManager, null, CommunicationSettings.CreateTcpServer(Wait.FreeTcpPort(), true));
            Server.Connect();
            Settings.ScreensClientSettings.Ports[0].TcpClientSettings.RemoteHost = "127.0.0.1";
            Settings.ScreensClientSettings.Ports[0].TcpClientSettings.RemotePort = Server.Settings.TcpServerSettings.LocalPort;
            change?.Invoke(Settings);
            ScreenClient = new ScreenClient(Invoker, Settings.ScreensClientSettings);
            Connection = new ServerConnection(ScreenClient, Settings);
            Connection.PreviewReceived += p => Previews.Add(p);
        }

        /// <summary>
        /// Connects as the main window does, and waits for the preview the client asks for.
        /// </summary>
        public PreviewPacket Connect()
        {
            ScreenClient.Connect();
            return Wait.Next(Previews);
        }

        /// <summary>
        /// The next packet the render manager was given.
        /// </summary>
        public T Next<T>()
        {
            return Assert.IsType<T>(Wait.Next(RenderManager.Calls));
        }

        public void Dispose()
        {
            ScreenClient.Disconnect();
            Server.Disconnect();
            Invoker.Dispose();
        }
    }
}

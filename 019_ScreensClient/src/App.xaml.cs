/*
 * Builds the client's shared objects once at startup and keeps them as properties that the windows
 * read from Application.Current. The order of steps matters: the settings are loaded before the
 * log and the ports are created, and an empty port list is filled in before ScreenClient receives
 * it. ServerConnection and DisplayBoard are built last because they take the client, the
 * display-board port and the settings. Neither connection is opened here; MainWindow calls Connect
 * on both when it loads. The settings are written back on exit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using evdaro.Application;
using evdaro.Communication;
using evdaro.Logging;
using evdaro.Settings;
using evdaro.Wpf;
using Screens.Exchange;

namespace ScreensClient
{
    public partial class App : Application
    {
        private DocumentsPath _Path;
        public DocumentsPath Path
        {
            get { return _Path; }
            set { _Path = value; }
        }

        private Settings _Settings;
        public Settings Settings
        {
            get { return _Settings; }
            set { _Settings = value; }
        }

        private Logging _Log;
        public Logging Log
        {
            get { return _Log; }
            set { _Log = value; }
        }

        private ScreenClient _ScreenClient = null;
        public ScreenClient ScreenClient
        {
            get { return _ScreenClient; }
            set { _ScreenClient = value; }
        }

        private Communication _DisplayBoardPort = null;
        public Communication DisplayBoardPort
        {
            get { return _DisplayBoardPort; }
            set { _DisplayBoardPort = value; }
        }

        private ServerConnection _ServerConnection = null;
        public ServerConnection ServerConnection
        {
            get { return _ServerConnection; }
            set { _ServerConnection = value; }
        }

        private DisplayBoard _DisplayBoard = null;
        public DisplayBoard DisplayBoard
        {
            get { return _DisplayBoard; }
            set { _DisplayBoard = value; }
        }

        private bool _IsDaldemexVersion = false;
        public bool IsDaldemexVersion
        {
            get { return _IsDaldemexVersion; }
            set { _IsDaldemexVersion = value; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Path = new DocumentsPath("ScreensClient");

            // True only when the running assembly's file name contains the exact upper-case text
            // "DALDEMEX", since Contains compares case-sensitively; MainWindow uses it to choose
            // the title and the help page.
            IsDaldemexVersion = System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location).Contains("DALDEMEX");

            Settings = Settings.LoadFromFile<Settings>(Path.SettingsFile);

            Log = new Logging(GetType().Assembly, Path.Log, "Logfile.txt", true);
            
            // A settings file that lists no ports gets one TCP client to localhost port 6610, so
            // Ports[0], which MainWindow reads for the host box, exists.
            if (Settings.ScreensClientSettings.Ports.Length == 0)
            {
                Settings.ScreensClientSettings.Ports = new CommunicationSettings[] { CommunicationSettings.CreateTcpClient("localhost", 6610, true) };
            }

            ScreenClient = new ScreenClient(new SynchronizeInvokeWrapper(Dispatcher), Settings.ScreensClientSettings);

            DisplayBoardPort = new Communication(new SynchronizeInvokeWrapper(Dispatcher), Settings.DisplayBoardPort);

            // The packets from the servers and the display board's lines are handled from here on,
            // whichever windows show them.
            ServerConnection = new ServerConnection(ScreenClient, Settings);
            DisplayBoard = new DisplayBoard(ScreenClient, DisplayBoardPort, Settings);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // Also persists anything edited through the window bindings since the last press of
            // the save button.
            Settings.Save();
        }
    }
}

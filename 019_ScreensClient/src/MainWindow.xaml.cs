using System;
using System.Windows;
using System.Windows.Controls;
using Screens.Exchange.Packets;
using evdaro.Communication;
using Screens.Exchange;

namespace ScreensClient
{
    public partial class MainWindow : Window
    {
        App App;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set here, not in the constructor, so every handler below depends on Loaded having
            // run.
            App = Application.Current as App;

            if (App.IsDaldemexVersion == true)
            {
                Title = "Skærmstyring DALDEMEX-Aktiv";
                TitleItem.Content = Title;
            }
            
            App.Settings.WindowPosition.Attach(this);

            App.ScreenClient.Attach(ServerPortItem);
            App.ScreenClient.OpenAsync();
            App.DisplayBoardPort.Attach(DisplayBoardPortItem);
            App.DisplayBoardPort.OpenAsync();

            // Bindings in the window resolve against the settings object.
            DataContext = App.Settings;

            App.ScreenClient.ObjectReceived += new EventHandler<ObjectReceivedEventArgs>(Port_ObjectReceived);
            App.ScreenClient.ConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(Port_ConnectionStateChanged);

            // Startup ensures at least one port, so index 0 exists.
            ServerHostTextBox.Text = App.Settings.ScreensClientSettings.Ports[0].Connection.Name;
        }

        /// <summary>
        /// Layout information is requested only on a change to Connected, and only while the
        /// setting is on.
        /// </summary>
        private void Port_ConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            if (e.ConnectionState != evdaro.Communication.enumConnectionState.Connected)
                return;

            if (App.Settings.RequestLayoutInformationFromServer == false)
                return;

            App.ScreenClient.Send(new RequestLayoutInformationPacket());
        }

        /// <summary>
        /// Dispatches by packet type. The first match wins and other packets are ignored.
        /// </summary>
        private void Port_ObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            PreviewPacket pp = e.Obj as PreviewPacket;

            if (pp != null)
            {
                PreviewImageReceived(e.Obj as PreviewPacket);
                return;
            }

            RenderLayoutsOnDiskPacket rld = e.Obj as RenderLayoutsOnDiskPacket;

            if (rld != null)
            {
                WorkingDirectoryReceived(e.Obj as RenderLayoutsOnDiskPacket);
                return;
            }

            if (e.Obj is ServerLogPacket)
            {
                ServerLogReceived(e.Obj as ServerLogPacket);
                return;
            }

            // This request is sent whatever RequestLayoutInformationFromServer says.
            if (e.Obj is RenderLayoutsOnDiskChangedPacket)
            {
                RequestLayoutInformation();
            }
        }

        private void RequestLayoutInformation()
        {
            App.ScreenClient.Send(new RequestLayoutInformationPacket());
        }

        /// <summary>
        /// Newest entry goes on top. Once more than 500 entries exist the list is wiped, so it
        /// never holds more than 501.
        /// </summary>
        private void ServerLogReceived(ServerLogPacket e)
        {
            if (ServerLogListBox.Items.Count > 500)
                ServerLogListBox.Items.Clear();

            ServerLogListBox.Items.Insert(0, e.Time.ToString("hh:mm:ss") + ": " + e.Message);
        }

        private void WorkingDirectoryReceived(RenderLayoutsOnDiskPacket e)
        {
            ServerWorkingDirectoryTextBlock.Text = e.WorkingDirectory;
        }

        /// <summary>
        /// Any failure while sizing or converting drops this preview and keeps the previous image.
        /// </summary>
        private void PreviewImageReceived(PreviewPacket e)
        {
            try
            {
                PreviewImage.Height = App.Settings.PreviewImageHeight.HasValue ? App.Settings.PreviewImageHeight.Value : e.Screenshot.Height;
                PreviewImage.Source = e.Screenshot.ToBitmap();
            }
            catch
            {
            }
        }

        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            App.Settings.Save();
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            App.ScreenClient.SendCustomTokens(LayoutNameTextBox.Text, ElementNameTextBox.Text, PropertyNameTextBox.Text, ValueTextBox.Text);
        }

        /// <summary>
        /// Adds an empty layout to settings. It is written out on Save or on exit.
        /// </summary>
        private void AddLayout_Click(object sender, RoutedEventArgs e)
        {
            LayoutPacket lp = new LayoutPacket();

            App.Settings.Layouts.Add(lp);
        }

        /// <summary>
        /// Sends a packet on every change, including each step of a drag. The cast truncates, so
        /// 57.8 becomes 57.
        /// </summary>
        private void BrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ChangeBrightnessPacket cbp = new ChangeBrightnessPacket();
            cbp.Brightness = (int)e.NewValue;

            App.ScreenClient.Send(cbp);
        }

        private void AddSequence_Click(object sender, RoutedEventArgs e)
        {
            SequencePacket sp = new SequencePacket();
            
            App.Settings.Sequences.Add(sp);
        }

        /// <summary>
        /// Closed before the host changes so that the reopen uses the new name.
        /// </summary>
        private void TryReconnect_Click(object sender, RoutedEventArgs e)
        {
            App.ScreenClient.Close();
            App.ScreenClient.Settings.Ports[0].Connection.Name = ServerHostTextBox.Text;

            App.ScreenClient.OpenAsync();
        }

        private void DisconnectFromServer_Click(object sender, RoutedEventArgs e)
        {
            App.ScreenClient.Close();
        }

        private void HelpMenu_Click(object sender, RoutedEventArgs e)
        {
            if (App.IsDaldemexVersion == false)
                evdaro.WPF.ApplicationHelper.ShowHelp(new Uri("https://www.screens-help.example/Screens/Help/index.php"));
            else
                evdaro.WPF.ApplicationHelper.ShowHelp(new Uri("http://www.daldemex-timing.example/ScreensManualStart.htm"));

        }
    }
}

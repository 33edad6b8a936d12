/*
 * Main window that presents the App's shared objects. When it loads, it takes the App from
 * Application.Current, restores its position, binds status bar items to the server client and the
 * display-board port and connects both, binds the controls to the settings, and subscribes to the
 * preview, working directory and server log events of ServerConnection. The buttons and the
 * brightness slider pass their values to ServerConnection or add empty layouts and sequences to
 * the settings collections. Window_Loaded relies on App.OnStartup having created all of these
 * objects.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Screens.Exchange.Packets;
using evdaro.Communication;
using evdaro.Settings;
using Screens.Exchange;

namespace ScreensClient
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null until Window_Loaded sets it, so every handler here assumes the window has already
        /// loaded.
        /// </summary>
        App App;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App = Application.Current as App;

            if (App.IsDaldemexVersion == true)
            {
                Title = "Skærmstyring DALDEMEX-Aktiv";
                TitleItem.Content = Title;
            }
            
            // The WindowPosition object is not kept; it is created with the settings and the
            // window only.
            new WindowPosition(App.Settings.WindowPosition, this);

            new evdaro.Communication.Wpf.StatusBarItem(App.ScreenClient, ServerPortItem);
            App.ScreenClient.Connect();
            new evdaro.Communication.Wpf.StatusBarItem(App.DisplayBoardPort, DisplayBoardPortItem);
            App.DisplayBoardPort.Connect();

            DataContext = App.Settings;

            App.ServerConnection.PreviewReceived += PreviewImageReceived;
            App.ServerConnection.WorkingDirectoryReceived += WorkingDirectoryReceived;
            App.ServerConnection.ServerLogReceived += ServerLogReceived;

            // Reads the host of the first port, which App.OnStartup guarantees exists, and assumes
            // that port has TCP client settings.
            ServerHostTextBox.Text = App.Settings.ScreensClientSettings.Ports[0].TcpClientSettings.RemoteHost;
        }

        private void ServerLogReceived(ServerLogPacket e)
        {
            // The list is emptied once it holds more than 500 lines, so it grows to 501 and then
            // starts again from empty.
            if (ServerLogListBox.Items.Count > 500)
                ServerLogListBox.Items.Clear();

            // New lines go to the top; "hh" is the 12-hour clock with no AM/PM mark, so 14:05:09
            // shows as 02:05:09.
            ServerLogListBox.Items.Insert(0, e.Timestamp.ToString("hh:mm:ss") + ": " + e.Message);
        }

        private void WorkingDirectoryReceived(RenderLayoutsOnDiskPacket e)
        {
            ServerWorkingDirectoryTextBlock.Text = e.WorkingDirectory;
        }

        private void PreviewImageReceived(PreviewPacket e)
        {
            // Any exception while sizing or converting the screenshot is ignored, leaving the
            // previous image on screen.
            try
            {
                // Uses the configured height when set (120 by default) and the screenshot's own
                // height when the setting is null.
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
            App.ServerConnection.SendCustom(LayoutNameTextBox.Text, ElementNameTextBox.Text, PropertyNameTextBox.Text, ValueTextBox.Text);
        }

        private void AddLayout_Click(object sender, RoutedEventArgs e)
        {
            LayoutPacket lp = new LayoutPacket();

            // A new packet with default values; since Layouts is an ObservableCollection, bound
            // views show it at once.
            App.Settings.Layouts.Add(lp);
        }

        private void BrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Each change of the slider value is sent on, so dragging the slider sends many values
            // in a row.
            App.ServerConnection.ChangeBrightness(e.NewValue);
        }

        private void AddSequence_Click(object sender, RoutedEventArgs e)
        {
            SequencePacket sp = new SequencePacket();
            
            App.Settings.Sequences.Add(sp);
        }

        private void TryReconnect_Click(object sender, RoutedEventArgs e)
        {
            // Reconnects to whatever host is typed in the box at the moment of the click.
            App.ServerConnection.Reconnect(ServerHostTextBox.Text);
        }

        private void DisconnectFromServer_Click(object sender, RoutedEventArgs e)
        {
            App.ServerConnection.Disconnect();
        }

        private void HelpMenu_Click(object sender, RoutedEventArgs e)
        {
            // Opens one of two help pages depending on the build variant found at startup.
            if (App.IsDaldemexVersion == false)
                System.Diagnostics.Process.Start(new Uri("https://www.screens-help.example/Screens/Help/index.php").AbsoluteUri);
            else
                System.Diagnostics.Process.Start(new Uri("http://www.daldemex-timing.example/ScreensManualStart.htm").AbsoluteUri);

        }
    }
}

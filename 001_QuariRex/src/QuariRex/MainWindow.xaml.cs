/*
 * On load, the main window takes the running App, opens the clock port (Logging) and the Updates
 * port, binds the packet log to the list, and checks for software updates. The menu handlers then
 * act on those ports: they edit the port settings and reconnect, read the clock version, send a
 * reset, or queue a debug packet. The port handlers use the app field set during load.
 */
namespace QuariRex {
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window {
        private QuariRex.App app;
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MainWindow() {
            this.InitializeComponent();
        }
        private void _OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            this.app = (System.Windows.Application.Current as QuariRex.App);
            // Without the App there are no settings or ports, so nothing below runs.
            if (this.app == null) {
                return;
            }
            this.DebugMenuItem.Visibility = ((System.Diagnostics.Debugger.IsAttached ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed));
            evdaro.Settings.WindowPosition t = new evdaro.Settings.WindowPosition(this.app.Settings.WindowPosition, this);
            // Subscribed before opening: a serial port reports Connected while it opens.
            this.app.Logging.PortConnectionStateChanged += this.OnConnectionStateChanged;
            this.app.Logging.Connect();
            // Sets up the status bar item for the Updates port before that port is opened.
            new evdaro.Communication.Wpf.StatusBarItem(this.app.Updates, this.ExchangePortItem);
            this.app.Updates.Connect();
            this.LogListBox.ItemsSource = this.app.Logging.PacketLog;
            try {
                // A failed automatic update check is swallowed, so it doesn't propagate out of the
                // Loaded handler.
                new SoftwareUpdate.SoftwareUpdateService(new SoftwareUpdate.SoftwareUpdateServiceSettings(ResourceStrings.GetCachedString(19357))).AutomaticallyCheckForUpdates(true);
            } catch (System.Exception) {
            }
        }
        /// <summary>
        /// Drops the first two characters of the received line and shows the rest, so the reply
        /// must be at least two characters long.
        /// </summary>
        private void ShowClockReply(string reply) {
            System.Windows.MessageBox.Show(reply.Substring(2), AppLocalization.Localize(ResourceStrings.GetCachedString(19285)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }
        private void OnConnectionStateChanged(object sender, evdaro.Communication.PortConnectionStateChangedEventArgs e) {
            // Only the Connected state starts the write/read thread; any other state is ignored
            // here.
            if((e.ConnectionState == evdaro.Communication.enumConnectionState.Connected)) {
                this.app.Logging.StartWriteReadThread();
            }
        }
        private void OnOpenEditorClick(object sender, System.Windows.RoutedEventArgs e) {
            // The clock port takes edited settings when it opens again.
            if (evdaro.Settings.BaseSettings.ShowDialog(this.app.Settings.StartClockPort, "")) {
                // Reconnects only when the dialog returns true; a cancelled dialog leaves the
                // connection as it is.
                this.app.Logging.Reconnect();
            }
        }
        private void OnSettingsClick(object sender, System.Windows.RoutedEventArgs e) {
            new QuariRex.SettingsWindow().ShowDialog();
        }
        private void OnDwnldClick(object sender, System.Windows.RoutedEventArgs e) {
            // ReadVersion returns the packet at once, and its State is polled below until the
            // exchange ends.
            Packet packet = this.app.Logging.ReadVersion();
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                // Polls every 100 ms: a timeout or negative reply ends silently, an acknowledged
                // reply is shown, queued or sent states keep waiting, and any other state throws.
                while (true) {
                    switch(packet.State) {
                        case QuariRex.Communication.PacketStates.TimeoutEncounered:
                        case QuariRex.Communication.PacketStates.ResponseReceived_NotAcknowledged:
                        return;
                        case QuariRex.Communication.PacketStates.ResponseReceived_Acknowledged:
                        this.ShowClockReply(packet.LineReceived);
                        return;
                        case QuariRex.Communication.PacketStates.Queued_Unknown_If_Acknowledged:
                        case QuariRex.Communication.PacketStates.Sent_WaitingForResponse:
                        break;
                        default:
                        throw new System.ArgumentOutOfRangeException();
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }));
            // A background thread doesn't keep the process alive, so closing the app ends a poll
            // that is still waiting.
            t.IsBackground = true;
            t.Start();
        }
        private void OnResetClick(object sender, System.Windows.RoutedEventArgs e) {
            // The reset is sent only if the user confirms with OK.
            if((System.Windows.MessageBox.Show(AppLocalization.Localize(ResourceStrings.GetCachedString(19271)), AppLocalization.Localize(ResourceStrings.GetCachedString(19252)), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.OK)) {
                this.app.Logging.SendReset();
            }
        }
        private void OnAboutClick(object sender, System.Windows.RoutedEventArgs e) {
            new evdaro.Wpf.AboutDialog(ResourceStrings.GetCachedString(19260), ResourceStrings.GetCachedString(19245)).ShowDialog();
        }
        private void OnDebugClick(object sender, System.Windows.RoutedEventArgs e) {
            this.app.Logging.AddPacket(ResourceStrings.GetCachedString(19204));
        }
        private void OnCheckForUpdatesClick(object sender, System.Windows.RoutedEventArgs e) {
            // Uses the same service settings as the check at load time, but shows a dialog.
            new SoftwareUpdate.SoftwareUpdateService(new SoftwareUpdate.SoftwareUpdateServiceSettings(ResourceStrings.GetCachedString(19357))).CheckForUpdatesAndShowDialog();
        }
    }
}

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
        private void _OnLoaded(object e, System.Windows.RoutedEventArgs a) {
            this.app = (System.Windows.Application.Current as QuariRex.App);
            if((this.app == null)) {
                return;
            }
            this.DebugMenuItem.Visibility = ((System.Diagnostics.Debugger.IsAttached ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed));
            evdaro.Settings.WindowPosition t = new evdaro.Settings.WindowPosition(((QuariRex.App)(this.app)).Settings.WindowPosition, this);
            // Subscribed before opening: a serial port reports Connected while it opens.
            ((QuariRex.App)(this.app)).Logging.PortConnectionStateChanged += this.OnConnectionStateChanged;
            ((QuariRex.App)(this.app)).Logging.Connect();
            new evdaro.Communication.Wpf.StatusBarItem(((QuariRex.App)(this.app)).Updates, this.ExchangePortItem);
            ((QuariRex.App)(this.app)).Updates.Connect();
            this.LogListBox.ItemsSource = ((QuariRex.App)(this.app)).Logging.PacketLog;
            try {
                new SoftwareUpdate.SoftwareUpdateService(new SoftwareUpdate.SoftwareUpdateServiceSettings(ResourceStrings.GetCachedString(19357))).AutomaticallyCheckForUpdates(true);
            } catch (System.Exception) {
            }
        }
        private void OnClockError(string e) {
            System.Windows.MessageBox.Show(e.Substring(2), AppLocalization.Localize(ResourceStrings.GetCachedString(19285)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }
        private void OnConnectionStateChanged(object e, evdaro.Communication.PortConnectionStateChangedEventArgs a) {
            if((a.ConnectionState == evdaro.Communication.enumConnectionState.Connected)) {
                ((QuariRex.App)(this.app)).Logging.StartWriteReadThread();
            }
        }
        private void OnOpenEditorClick(object e, System.Windows.RoutedEventArgs a) {
            // The clock port takes edited settings when it opens again.
            if (evdaro.Settings.BaseSettings.ShowDialog(((QuariRex.App)(this.app)).Settings.StartClockPort, "")) {
                ((QuariRex.App)(this.app)).Logging.Reconnect();
            }
        }
        private void OnSettingsClick(object e, System.Windows.RoutedEventArgs a) {
            new QuariRex.SettingsWindow().ShowDialog();
        }
        private void OnDwnldClick(object e, System.Windows.RoutedEventArgs a) {
            Packet packet = ((QuariRex.App)(this.app)).Logging.ReadVersion();
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                for(;(true == true);) {
                    switch(packet.State) {
                        case QuariRex.Communication.PacketStates.TimeoutEncounered:
                        case QuariRex.Communication.PacketStates.ResponseReceived_NotAcknowledged:
                        return;
                        case QuariRex.Communication.PacketStates.ResponseReceived_Acknowledged:
                        this.OnClockError(packet.LineReceived);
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
            t.IsBackground = true;
            t.Start();
        }
        private void OnResetClick(object e, System.Windows.RoutedEventArgs a) {
            if((System.Windows.MessageBox.Show(AppLocalization.Localize(ResourceStrings.GetCachedString(19271)), AppLocalization.Localize(ResourceStrings.GetCachedString(19252)), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.OK)) {
                ((QuariRex.App)(this.app)).Logging.SendReset();
            }
        }
        private void OnAboutClick(object e, System.Windows.RoutedEventArgs a) {
            new evdaro.Wpf.AboutDialog(ResourceStrings.GetCachedString(19260), ResourceStrings.GetCachedString(19245)).ShowDialog();
        }
        private void OnDebugClick(object e, System.Windows.RoutedEventArgs a) {
            ((QuariRex.App)(this.app)).Logging.AddPacket(ResourceStrings.GetCachedString(19204));
        }
        private void OnCheckForUpdatesClick(object e, System.Windows.RoutedEventArgs a) {
            new SoftwareUpdate.SoftwareUpdateService(new SoftwareUpdate.SoftwareUpdateServiceSettings(ResourceStrings.GetCachedString(19357))).CheckForUpdatesAndShowDialog();
        }
    }
}

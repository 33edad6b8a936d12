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
            evdaro.Settings.WindowPosition t = ((QuariRex.App)(this.app)).Settings.GetPosition(this);
            ((QuariRex.App)(this.app)).Port.Open();
            ((QuariRex.App)(this.app)).ExchangePort.Initialize(this.ExchangePortItem);
            ((QuariRex.App)(this.app)).ExchangePort.Open();
            this.LogListBox.ItemsSource = ((QuariRex.App)(this.app)).Port.Log;
            ((QuariRex.App)(this.app)).Port.ConnectionStateChanged += this.OnConnectionStateChanged;
            try {
                new SoftwareUpdate.SoftwareUpdater(new System.Uri(ResourceStrings.GetCachedString(19357))).CheckForUpdates(true);
            } catch (System.Exception) {
            }
        }
        private void OnClockError(string e) {
            System.Windows.MessageBox.Show(e.Substring(2), AppLocalization.Localize(ResourceStrings.GetCachedString(19285)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }
        private void OnConnectionStateChanged(object e, evdaro.Communication.PortConnectionStateChangedEventArgs a) {
            if((a.état == evdaro.Communication.enumConnectionState.Opened)) {
                ((QuariRex.App)(this.app)).Port.StartWriteReadThread();
            }
        }
        private void OnOpenEditorClick(object e, System.Windows.RoutedEventArgs a) {
            ((QuariRex.App)(this.app)).Settings.OpenEditor("");
        }
        private void OnSettingsClick(object e, System.Windows.RoutedEventArgs a) {
            new QuariRex.SettingsWindow().ShowDialog();
        }
        private void OnDwnldClick(object e, System.Windows.RoutedEventArgs a) {
            Packet packet = ((QuariRex.App)(this.app)).Port.CmdGetVersion();
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                for(;(true == true);) {
                    switch(packet.État) {
                        case QuariRex.Communication.PacketStates.TimeoutEncounered:
                        case QuariRex.Communication.PacketStates.ResponseReceived_NotAcknowledged:
                        return;
                        case QuariRex.Communication.PacketStates.ResponseReceived_Acknowledged:
                        this.OnClockError(packet.Response);
                        return;
                        case QuariRex.Communication.PacketStates.Queued:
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
                ((QuariRex.App)(this.app)).Port.ResetClock();
            }
        }
        private void OnAboutClick(object e, System.Windows.RoutedEventArgs a) {
            new QuariRex.AboutWindow(ResourceStrings.GetCachedString(19260), ResourceStrings.GetCachedString(19245)).ShowDialog();
        }
        private void OnDebugClick(object e, System.Windows.RoutedEventArgs a) {
            ((QuariRex.App)(this.app)).Port.SendCommand(ResourceStrings.GetCachedString(19204));
        }
        private void OnCheckForUpdatesClick(object e, System.Windows.RoutedEventArgs a) {
            new SoftwareUpdate.SoftwareUpdater(new System.Uri(ResourceStrings.GetCachedString(19357))).CheckForUpdates();
        }
    }
}

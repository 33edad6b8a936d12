/*
 * Main window of an impulse collector. It loads a dispatcher config, connects that config's ports,
 * and lists incoming lines and log entries newest first. Menus and buttons resend, copy, clear and
 * separate timestamps per subgroup, and push sync times to the timing devices. Every handler works
 * through the shared `app`, whose `ImpulseDispatcher` is replaced each time `LoadConfig` runs.
 * `Window_Initialized` must set `app` and load a config before `Window_Loaded` or any menu handler
 * can use the dispatcher.
 */
using evdaro.Competition;
using evdaro.Wpf;
using SoftwareUpdate;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using evdaro.Settings;
using evdaro.Communication.Wpf;
using evdaro.Communication;
using System.Threading.Tasks;
using Microsoft.VisualBasic;
using System.Linq;
using System.Diagnostics;

namespace evdaro.ImpulseCollector {
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The running App, taken from Application.Current. It carries the settings, logs, current
        /// dispatcher and MT1 connector that all handlers use.
        /// </summary>
        App app;
        /// <summary>
        /// Assigned from a background task started in Window_Initialized.
        /// </summary>
        SoftwareUpdateService _updateService;
        /// <summary>
        /// Extension without its leading dot; both file dialogs build their filter as "Config|*."
        /// plus this value.
        /// </summary>
        const string configExtension = "impulseCollectorConfig";

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            app = System.Windows.Application.Current as App;
            if (app == null) return;

            // The WindowPosition object is built from the stored position and this window, and is
            // not kept in a field.
            WindowPosition windowPosition = new WindowPosition(app.Settings.WindowPosition, this);

            LoadConfig(app.Settings.DispatcherFilename);

            app.Log.LogOccured += Log_LogOccured;

            // Read once at startup; loading a different config later does not change the button's
            // visibility.
            CheckMt1Button.Visibility = app.ImpulseDispatcher.Settings.ConnectToAllMt1s ? Visibility.Visible : Visibility.Collapsed;

            // clock ticker
            DispatcherTimer tmr = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            // A DispatcherTimer raises Tick on the UI thread, so Tmr_Tick can write to
            // ClockTextBlock directly.
            tmr.Tick += Tmr_Tick;
            tmr.Start();

            // auto check for updates
            Task.Run(() => {
                try
                {
                    // If construction fails, the exception is swallowed and `_updateService` stays
                    // null. The same is true until this task has run.
                    // CheckForUpdatesMenuItem_Click then does nothing.
                    _updateService = new SoftwareUpdateService(SoftwareUpdateServiceSettings.ForEvdaroAppService("evdaro.Tools"));
                    _updateService.AutomaticallyCheckForUpdates();
                }
                catch (Exception)
                {

                }
            });
        }

        /// <summary>
        /// Shared by startup, New config and Load config. It records the path in the app settings,
        /// swaps the dispatcher and rebinds the window. For example, a path ending in
        /// "Race.impulseCollectorConfig" shows "Race" in the text block, with the full path as its
        /// tooltip.
        /// </summary>
        void LoadConfig(string dispatcherFilename)
        {
            app.Settings.DispatcherFilename = dispatcherFilename;
            LoadedConfigTextBlock.Text = Path.GetFileNameWithoutExtension(dispatcherFilename);
            LoadedConfigTextBlock.ToolTip = dispatcherFilename;

            // disconnect from any previous config and init new
            if (app.ImpulseDispatcher != null)
            {
                // Detaching before replacing the dispatcher keeps lines from the old ports out of
                // Ports_LineReceived, and the old ports are disconnected before the new ones
                // connect.
                app.ImpulseDispatcher.Ports.LineReceived -= Ports_LineReceived;
                app.ImpulseDispatcher.Ports.Disconnect();
            }
            // The collector is given the window's Dispatcher in a wrapper, together with the raw
            // and channel logs that app holds.
            app.ImpulseDispatcher = ImpulseCollector.Load(dispatcherFilename, new SynchronizeInvokeWrapper(Dispatcher), app.RawLog, app.ChannelLog);            
            app.ImpulseDispatcher.Ports.LineReceived += Ports_LineReceived;

            // The StatusBarItem is built from the new dispatcher's ports and the PortsItem
            // element, and is not stored.
            new StatusBarItem(app.ImpulseDispatcher.Ports.Ports.Cast<Communication.Communication>().ToList(), PortsItem);
            // Connect comes only after the LineReceived handler is attached, so lines arriving
            // right after connecting are already handled.
            app.ImpulseDispatcher.Ports.Connect();

            // Resetting DataContext rebinds the window's bindings to the newly loaded dispatcher.
            this.DataContext = app.ImpulseDispatcher;
        }

        private void Log_LogOccured(object sender, Logging.LogEventArgs e)
        {
            // Inserting at index 0 keeps the newest entry at the top of the list.
            LogListBox.Items.Insert(0, e.ToLongString());
        }

        /// <summary>
        /// Runs after the window has a native handle, which the MT1 hook needs. The connector is
        /// given a lambda rather than the dispatcher itself, so it reads whichever dispatcher is
        /// current after a config reload.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            app.AlgeMT1Connector = new AlgeMT1Connector(() => app.ImpulseDispatcher, app.Log);

            if (app.ImpulseDispatcher.Settings.ConnectToAllMt1s)
            {
                var windowSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                if (windowSource != null)
                {
                    // Window messages are routed to the connector's HwndHandler, and the handle is
                    // registered for USB device notifications. Both happen only when
                    // ConnectToAllMt1s is set.
                    windowSource.AddHook(new HwndSourceHook(app.AlgeMT1Connector.HwndHandler));
                    AlgeMT1Connector.RegisterUsbDeviceNotification(windowSource.Handle);
                }
            }
        }

        private void Tmr_Tick(object sender, EventArgs e)
        {
            // The current clock time is formatted to hundredths of a second.
            ClockTextBlock.Text = Clock.CurrentTime.ToString(Competition.Precision.Hundreds, true);
        }

        private void Ports_LineReceived(object sender, Communication.LineReceivedEventArgs ee)
        {
            string s = ee.Line;
            // Lines of 12 characters or fewer, and lines containing "@@", are not logged. A
            // 10-character line is dropped, while a 20-character line without "@@" is shown as the
            // sender's text, a tab, and the line.
            if (s.Length > 12 && !s.Contains("@@"))
                LogListBox.Items.Insert(0, sender.ToString() + "\t" + s);
        }

        private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BaseSettings.ShowDialog(app.Settings);
        }

        private void SettingsCollectorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BaseSettings.ShowDialog(app.ImpulseDispatcher.Settings);
        }

        private void GroupSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the group whose settings are opened; the same
            // pattern gives the subgroup in the handlers below.
            BaseSettings.ShowDialog(((sender as FrameworkElement).DataContext as ImpulseCollectorGroup).Settings);
        }

        private void SubGroupSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            BaseSettings.ShowDialog(((sender as FrameworkElement).DataContext as ImpulseCollectorSubGroup).Settings);
        }

        private void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Fills the context menu's second item (index 1) with one entry per other subgroup in the
        /// same group. The Count check builds the list only the first time the menu loads, so
        /// reopening the menu does not add duplicates.
        /// </summary>
        private void TimestampContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            ContextMenu item = sender as ContextMenu;
            ImpulseCollectorSubGroup subGroup = item.DataContext as ImpulseCollectorSubGroup;
            MenuItem mnu = item.Items[1] as MenuItem;

            if (mnu.Items.Count == 0)
            {
                foreach (var g in subGroup.Group.SubGroups)
                {
                    if (g != subGroup)
                    {
                        // Tag carries the target subgroup to SendAsMenuItem_Click.
                        var theMenu = new MenuItem { Tag = g, Header = g.Settings.Name };
                        theMenu.Click += SendAsMenuItem_Click;
                        mnu.Items.Add(theMenu);
                    }
                }
            }
        }

        private void SendAsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // A submenu entry's Parent is the "send as" MenuItem, not the ContextMenu, so the
            // visual tree is searched upward for the menu. Its PlacementTarget is the list box the
            // menu was opened on.
            ContextMenu contextMenu = menuItem.FindVisualParent<ContextMenu>();
            ListBox listBox = contextMenu.PlacementTarget as ListBox;
            ImpulseCollectorSubGroup subGroup = menuItem.Tag as ImpulseCollectorSubGroup;
            // Selected timestamps go out earliest first, whatever order they were selected in.
            // Only ProcessedTimestamps are sent, to the subgroup named in Tag, not the one they
            // are listed under.
            foreach (Timestamp ts in listBox.SelectedItems.Cast<Timestamp>().OrderBy(t => t.Time))
            {
                if (ts is ProcessedTimestamp)
                    subGroup.SendTimestamp(ts as ProcessedTimestamp, true);
            }
        }

        private void ResendTimestampMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // For top-level menu entries the Parent is the ContextMenu itself. Its DataContext is
            // the subgroup whose list was right-clicked, so the timestamps are resent to that same
            // subgroup.
            ContextMenu contextMenu = ((MenuItem)sender).Parent as ContextMenu;
            ListBox listBox = contextMenu.PlacementTarget as ListBox;
            ImpulseCollectorSubGroup subGroup = contextMenu.DataContext as ImpulseCollectorSubGroup;
            foreach (Timestamp ts in listBox.SelectedItems.Cast<Timestamp>().OrderBy(t => t.Time))
            {
                if (ts is ProcessedTimestamp)
                    subGroup.SendTimestamp(ts as ProcessedTimestamp, true);
            }
        }

        private void CopyTimestampToClipboardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ListBox listBox = ((ContextMenu)(((MenuItem)sender).Parent)).PlacementTarget as ListBox;
            CopyTimestampsToClipboard(listBox);
        }

        private void TimestampsListBox_KeyDown(object sender, KeyEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            // Only the left Ctrl key is checked; Ctrl+C with the right Ctrl does not copy.
            if (e.Key == Key.C && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                CopyTimestampsToClipboard(listBox);
            }
        }

        private void CopyTimestampsToClipboard(ListBox listBox)
        {
            // All ProcessedTimestamps are copied together, one per line, in time order. Other
            // timestamp kinds are skipped.
            var lines = new System.Collections.Generic.List<string>();
            foreach (Timestamp ts in listBox.SelectedItems.Cast<Timestamp>().OrderBy(t => t.Time))
            {
                if (ts is ProcessedTimestamp)
                    lines.Add(ts.Time.ToString());
            }
            if (lines.Count > 0)
                Assorted.Environment.CopyToClipboard(string.Join(System.Environment.NewLine, lines));
        }



        private void TimestampContextMenu_Initialized(object sender, EventArgs e)
        {

        }

        private void ClearImpulsesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ClearImpulses();
        }

        /// <summary>
        /// Empties the timestamp list of every subgroup in every group of the current dispatcher.
        /// </summary>
        private void ClearImpulses()
        {
            foreach (var group in app.ImpulseDispatcher.Groups)
            {
                foreach (var subGroup in group.SubGroups)
                    subGroup.Timestamps.Clear();
            }
        }

        private void AddSpaceMenuitem_Click(object sender, RoutedEventArgs e)
        {
            foreach (var group in app.ImpulseDispatcher.Groups)
            {
                foreach (var subGroup in group.SubGroups)
                    subGroup.Timestamps.Insert(0, new SpaceTimestamp());
            }
        }

        /// <summary>
        /// Asks every port's device to wait for a sync at a time the user types. It stops if
        /// sending is disabled in the settings, if either confirmation is cancelled, if the input
        /// is empty, or if the parsed time's Value is not above zero.
        /// </summary>
        private void SetSyncTimeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!app.Settings.AllowSendToTimingDevices)
            {
                MessageBox.Show("Sending to devices is disabled in the settings.", "Stop", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            if (MessageBox.Show("Do you really want to sync ALL devices?", "Attention", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK) return;
            if (MessageBox.Show("Are you sure? You will lose the sync on all devices!", "Attention", MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;

            string time = Interaction.InputBox("Enter sync time", "Sync time");
            if (string.IsNullOrEmpty(time)) return;

            Time t = new Time(time, true);
            if (t.Value <= 0) return;
            // The wait-for-sync string is used here; the manual-time variant below sends the
            // sync-now string instead.
            app.ImpulseDispatcher.SendToAllPorts(port => port.GetWaitForSyncTimeString(t));
        }

        private void SetSyncTimeToComputerClockMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!app.Settings.AllowSendToTimingDevices)
            {
                MessageBox.Show("Sending to devices is disabled in the settings.", "Stop", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            if (MessageBox.Show("Do you really want to sync ALL devices?", "Attention", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK) return;
            if (MessageBox.Show("Are you sure? You will lose the sync on all devices!", "Attention", MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;

            // The loop spins until the wall clock reaches the next second, so the sync starts on a
            // fresh second. If the click is at 10:15:07.400, sending begins at about 10:15:08.000.
            DateTime started = DateTime.Now;
            Task.Run(() => {
                DateTime now;
                do
                {
                    now = DateTime.Now;
                } while (now.Second == started.Second);

                // Ports are served in parallel, each with its own time read just before sending.
                // This keeps the devices close together. The message shows the value of now from
                // whichever port wrote it last.
                Parallel.ForEach(app.ImpulseDispatcher.Ports.Ports, (port) =>
                { 
                    now = DateTime.Now;
                    var t = Competition.Time.FromDateTime(now);
                    var s = port.GetSyncNowTimeString(t);
                    port.SendEncapsulated(s);
                });
                // The confirmation box is shown from the pool thread, not the UI thread.
                MessageBox.Show($"Synced all devices to {now:HH:mm:ss}");
            });
        }

        /// <summary>
        /// Like SetSyncTimeMenuItem_Click, but the devices are told to sync now to the typed time
        /// instead of waiting for it.
        /// </summary>
        private void SetSyncTimeToManualTimeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!app.Settings.AllowSendToTimingDevices)
            {
                MessageBox.Show("Sending to devices is disabled in the settings.", "Stop", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            if (MessageBox.Show("Do you really want to sync ALL devices to a specific time?", "Attention", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK) return;
            if (MessageBox.Show("Are you sure? You will lose the sync on all devices!", "Attention", MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;

            string time = Interaction.InputBox("Enter sync time", "Sync time");
            if (string.IsNullOrEmpty(time)) return;

            Time t = new Time(time, true);
            if (t.Value <= 0) return;
            app.ImpulseDispatcher.SendToAllPorts(port => port.GetSyncNowTimeString(t));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With ConfirmExit off the window closes at once. With it on, any answer other than OK
            // cancels the close.
            if (app.Settings.ConfirmExit && MessageBox.Show("Do you really want to quit the Impulse Collector?\nAttention: Impulses will not be forwarded anymore!", "Attention", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
            {
                e.Cancel = true;
            }
        }

        private void NewConfigMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = $"Config|*.{configExtension}",
                InitialDirectory = app.Path.MyDocumentsPath
            };
            // The chosen name goes straight to LoadConfig, which switches the app to that path.
            if (dlg.ShowDialog() == true)
                LoadConfig(dlg.FileName);
        }

        private void LoadConfigMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = $"Config|*.{configExtension}",
                InitialDirectory = app.Path.MyDocumentsPath
            };
            if (dlg.ShowDialog() == true)
                LoadConfig(dlg.FileName);
        }

        private void LoadSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        private void UpdateMt1sButton_Click(object sender, RoutedEventArgs e)
        {
            // The connector is created in Window_Loaded.
            app.AlgeMT1Connector.UpdateDevices();
        }

        private void AddSeparatorButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var group in app.ImpulseDispatcher.Groups)
            {
                foreach (var subGroup in group.SubGroups)
                    subGroup.Timestamps.Insert(0, new SpaceTimestamp());
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            ClearImpulses();
        }

        /// <summary>
        /// Syncs only this subgroup's source device. The typed time of day is sent as "SYNM"
        /// followed by the time in Alge ET format. An empty input or a Value that is not above zero
        /// sends nothing.
        /// </summary>
        private void SetManualSyncTimeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ImpulseCollectorSubGroup subGroup = (sender as FrameworkElement).DataContext as ImpulseCollectorSubGroup;

            var s = "";
            s = Microsoft.VisualBasic.Interaction.InputBox("Enter TOD", "Enter TOD");
            if (!string.IsNullOrEmpty(s))
            {
                Time t = new Time(s, true);            
                if (t.Value > 0)
                {
                    subGroup.SourcePort.SendEncapsulated($"SYNM{t.ToAlgeTime(Precision.EtFormat)}");
                }
            }     
        }

        /// <summary>
        /// Waits for the next full second, as the all-devices version does, then sends the sync-now
        /// string for that moment to this subgroup's source port only.
        /// </summary>
        private void SetManualSyncToComputerClockTimeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ImpulseCollectorSubGroup subGroup = (sender as FrameworkElement).DataContext as ImpulseCollectorSubGroup;

            DateTime started = DateTime.Now;
            Task.Run(() => {
                DateTime now;
                do { now = DateTime.Now; } while (now.Second == started.Second);
                
                Time t = Competition.Time.FromDateTime(now);
                var s = subGroup.SourcePort.GetSyncNowTimeString(t);
                subGroup.SourcePort.SendEncapsulated(s);
                
                MessageBox.Show($"Synced device to {now:HH:mm:ss}");
            });
        }

        private void ResendFromHereMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = ((MenuItem)sender).Parent as ContextMenu;
            ListBox listBox = contextMenu.PlacementTarget as ListBox;
            ImpulseCollectorSubGroup subGroup = contextMenu.DataContext as ImpulseCollectorSubGroup;
            Timestamp timestamp = listBox.SelectedItem as Timestamp;
            // A missing selection or a timestamp without a time cancels the resend.
            if (timestamp == null || timestamp.Time == null) return;

            subGroup.ResendFromTimestamp(timestamp);
        }

        private void ResendAllSubgroupsFromHereMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = ((MenuItem)sender).Parent as ContextMenu;
            ListBox listBox = contextMenu.PlacementTarget as ListBox;
            ImpulseCollectorSubGroup subGroup = contextMenu.DataContext as ImpulseCollectorSubGroup;
            Timestamp timestamp = listBox.SelectedItem as Timestamp;
            if (timestamp == null || timestamp.Time == null) return;

            // The same selected timestamp is used as the starting point for every subgroup of the
            // group, including the one it was picked from.
            foreach (var s in subGroup.Group.SubGroups)
            {
                s.ResendFromTimestamp(timestamp);
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shift plus left click sends a hand-made ProcessedTimestamp at the current clock
            // time. Its channel is DestinationPortChannel, or SourceChannel when that is empty.
            // The false argument differs from the true used when resending.
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                ImpulseCollectorSubGroup subGroup = (sender as FrameworkElement).DataContext as ImpulseCollectorSubGroup;
                subGroup.SendTimestamp(new ProcessedTimestamp { Time = Clock.CurrentTime, Channel = string.IsNullOrEmpty(subGroup.Settings.DestinationPortChannel) ? subGroup.Settings.SourceChannel : subGroup.Settings.DestinationPortChannel }, false);
                // Marking the event handled stops the click from being processed further.
                e.Handled = true;
            } 
        }

        private void PortsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Primitives.UniformGrid).Rows = app.ImpulseDispatcher.Ports.Ports.Count;
            (sender as System.Windows.Controls.Primitives.UniformGrid).Columns = 1;
        }

        private void PortSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ImpulseCollectorSubGroup subGroup = (sender as FrameworkElement).DataContext as ImpulseCollectorSubGroup;
            // A subgroup without a source port opens no dialog.
            var theSettings = subGroup.SourcePort?.Settings;
            if (theSettings == null) return;
            BaseSettings.ShowDialog(theSettings, subGroup.SourcePort?.Settings.Description);            
        }

        private void DestinationPortSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ImpulseCollectorSubGroup subGroup = (sender as FrameworkElement).DataContext as ImpulseCollectorSubGroup;
            // Unlike the source-port handler, this one does not check for a null port.
            BaseSettings.ShowDialog(subGroup.DestinationPort.Settings, subGroup.DestinationPort.Settings.Description);
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void PortAcivitiyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ImpulseCollectorSubGroup subGroup = (sender as FrameworkElement).DataContext as ImpulseCollectorSubGroup;
            var port = subGroup.SourcePort;
            if (port == null) return;
            // The activity window for the source port is opened non-modally, so several can be
            // open at once.
            CommunicationWindow window = new CommunicationWindow(port, "Activity");
            window.Show();
        }

        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens until the background startup task has created the service, or if
            // creating it failed.
            _updateService?.CheckForUpdatesAndShowDialog();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutDialog d = new AboutDialog("evdaro.ImpulseCollector", "info@vendor.example");
            d.ShowDialog();
        }        
    }  
}

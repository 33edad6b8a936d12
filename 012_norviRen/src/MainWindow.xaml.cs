/*
 * Shows a large clock in a normal or LCD style, with a status bar of connection states.
 * Window_Loaded wires handlers to the application's input port, output ports, USB timing device
 * and NTP client, connects the ports and starts a background polling loop. Ticks reach
 * in_ClockTick through the input port's ClockTick event, either from the port itself or, when the
 * computer clock setting is on, from OnClockThread calling app.PortIn.OnClockTick on the UI
 * thread. Status items turn green when connected, orange when connecting and salmon otherwise, and
 * clicking them opens check dialogs.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using evdaro.Communication;
using evdaro.Communication.Timing.Usb;
using evdaro.UserInterface;
using evdaro.UserInterfaces;

namespace norviRen
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fixed US English culture, so the date line uses English day and month abbreviations
        /// whatever the system locale is.
        /// </summary>
        private readonly CultureInfo ciUs = new CultureInfo("en-US");

        private App app;
        private Timer tmrComputerClock;

        public MainWindow()
        {
            InitializeComponent();
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Every handler below reads settings, ports and NTP objects through this field, which
            // is only set once the window has loaded.
            app = (System.Windows.Application.Current as App);

            // XAML bindings resolve against the App instance.
            DataContext = app;            
            
            new evdaro.Settings.WindowPosition(app.Settings.WindowPosition, this);

            if (!app.Settings.ShowInTaskbar)
            {
                this.ShowInTaskbar = false;
            }            

            //Status Bar: Timy USB device
            if (app.PortIn.TimyUsb != null)
            {
                app.PortIn.TimyUsb.DeviceConnectionStateChanged += new EventHandler<DeviceChangedEventArgs>(TimyUsb_DeviceConnectionStateChanged);
                // Called once directly with null arguments so the item shows the current device
                // count before any change event; the handler ignores its arguments.
                TimyUsb_DeviceConnectionStateChanged(null,null);
            }

            //Status Bar: Port Out
            app.PortsOut.PortConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(PortsOut_ConnectionStateChanged);
            // The handler is attached before Connect, so state changes raised while connecting
            // reach the status bar.
            app.PortsOut.Connect();

            //Status Bar: Port In
            app.PortIn.PortConnectionStateChanged += new EventHandler<PortConnectionStateChangedEventArgs>(PortIn_ConnectionStateChanged);
            // The tick subscription comes before Connect, so ticks from a freshly connected port
            // are shown.
            app.PortIn.ClockTick += new ClockTickEventHandler(in_ClockTick);
            app.PortIn.Connect();

            //Clock
            var color = (Color)ColorConverter.ConvertFromString(app.Settings.FontColor);
            // One brush is built from the configured colour string (a colour name or hex value)
            // and shared by every digit block of both styles.
            this.NormalHoursTextBlock.Foreground = new SolidColorBrush(color);
            this.NormalMinutesSeparatorTextBlock.Foreground = this.NormalHoursTextBlock.Foreground;
            this.NormalMinutesTextBlock.Foreground = this.NormalHoursTextBlock.Foreground;
            this.NormalSecondsSeparatorTextBlock.Foreground = this.NormalHoursTextBlock.Foreground;
            this.NormalSecondsTextBlock.Foreground = this.NormalHoursTextBlock.Foreground;

            this.LcdHoursTextBlock.Foreground = this.NormalHoursTextBlock.Foreground;
            this.LcdSeparatorTextBlock.Foreground = this.NormalHoursTextBlock.Foreground;
            this.LcdMinutesTextBlock.Foreground = this.NormalHoursTextBlock.Foreground;
            this.LcdSecondsTextBlock.Foreground = this.NormalHoursTextBlock.Foreground;

            // One container is shown for Normal and the other for LcdFont; any other Style value
            // hides both.
            this.NormalFontContainer.Visibility = app.Settings.Style == Settings.Styles.Normal ? Visibility.Visible : Visibility.Collapsed;
            this.LcdFontContainer.Visibility = app.Settings.Style == Settings.Styles.LcdFont ? Visibility.Visible : Visibility.Collapsed;

            //Status Bar: NTP
            SntpServerItem.Background = new SolidColorBrush(app.NtpServer.Listening ? System.Windows.Media.Colors.LightGreen : System.Windows.Media.Colors.Salmon);
            var tzi = TimeZoneInfo.Local;
            var dto = DateTimeOffset.Now;
            TimeZoneTextBlock.Text = tzi.DisplayName ?? "";
            app.NtpClient.Changed += NtpClient_Changed;

            //Start the clock thread
            _ = Task.Run(OnClockThread);

            //Software update
            _ = Task.Run(() =>
            {
                try
                {
                    // Runs off the UI thread; if construction throws, the exception is swallowed
                    // and _updateService stays null.
                    _updateService = new SoftwareUpdate.SoftwareUpdateService(SoftwareUpdate.SoftwareUpdateServiceSettings.ForEvdaroAppService("evdaro.Tools"));
                    _updateService.AutomaticallyCheckForUpdates();
                }
                catch (Exception)
                {
                }
            });
        }

        private void NtpClient_Changed(object sender, EventArgs e)
        {
            // Marshals onto the UI thread, since brushes and the window background can only be
            // changed there and the event may come from another thread.
            Dispatcher.Invoke(new Action(() =>
            {
                // A recorded unsuccessful attempt turns the client item salmon and the whole
                // window dark red; otherwise they become green and black.
                if (app.NtpClient.lastUnsucesful.HasValue)
                {
                    SntpClientItem.Background = new SolidColorBrush(System.Windows.Media.Colors.Salmon);
                    this.Background = new SolidColorBrush(Colors.DarkRed);
                }
                else
                {
                    SntpClientItem.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                    this.Background = new SolidColorBrush(Colors.Black);
                }
            }));
        }

        void TimyUsb_DeviceConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            // Zero connected devices shows salmon; one or more shows green.
            TimyUsbItem.Background = new SolidColorBrush(app.PortIn.TimyUsb.CountConnectedDevices == 0 ? System.Windows.Media.Colors.Salmon : System.Windows.Media.Colors.LightGreen);
        }

        void in_ClockTick(object sender, DateTime time)
        {
            // Only the input port or this window may send ticks; any other sender raises
            // NotSupportedException.
            if (sender != app.PortIn && sender != this)
            {
                throw new NotSupportedException();
            }

            this.NormalHoursTextBlock.Text = time.Hour.ToString("00");
            this.NormalMinutesTextBlock.Text = time.Minute.ToString("00");
            this.NormalSecondsTextBlock.Text = time.Second.ToString("00");
            if (app.Settings.ShowFractions)
            {
                // Hundredths come from integer division, e.g. 987 ms / 10 = 98, padded to two
                // digits.
                this.NormalFractionsTextBlock.Text = (time.Millisecond / 10).ToString("00");
                this.NormalFractionsTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                this.NormalFractionsTextBlock.Visibility = Visibility.Collapsed;
            }

            this.LcdHoursTextBlock.Text = time.Hour.ToString("00");
            this.LcdMinutesTextBlock.Text = time.Minute.ToString("00");
            this.LcdSecondsTextBlock.Text = time.Second.ToString("00");

            // The date comes from the local clock rather than the tick time and is upper-cased,
            // giving a three-letter day and month in capitals.
            this.DateTextBlock.Text = DateTime.Now.ToString("ddd dd MMM yyyy", ciUs).ToUpper();
        }

        void PortIn_ConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            // Any other state leaves the current colour unchanged.
            switch (e.ConnectionState)
            {
                case enumConnectionState.Connected:
                    PortInItem.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                    break;
                case enumConnectionState.Connecting:
                    PortInItem.Background = new SolidColorBrush(System.Windows.Media.Colors.Orange);
                    break;
                case enumConnectionState.Disconnected:
                    PortInItem.Background = new SolidColorBrush(System.Windows.Media.Colors.Salmon);
                    break;
            }
        }

        void PortsOut_ConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            // The ports are judged as a group: green only when all are connected, orange only when
            // all are connecting, salmon when all are disconnected or in any mix, e.g. two
            // connected and one disconnected.
            if (app.PortsOut.CountConnected == app.PortsOut.Ports.Count)
            {
                PortsOutItem.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
            }
            else if (app.PortsOut.CountConnecting == app.PortsOut.Ports.Count)
            {
                PortsOutItem.Background = new SolidColorBrush(System.Windows.Media.Colors.Orange);
            }
            else if (app.PortsOut.CountDisconnected == app.PortsOut.Ports.Count)
            {
                PortsOutItem.Background = new SolidColorBrush(System.Windows.Media.Colors.Salmon);
            }
            else
            {
                PortsOutItem.Background = new SolidColorBrush(System.Windows.Media.Colors.Salmon);
            }
        }

        void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var form = new EditSettings(app.Settings);
            form.ShowDialog();
        }

        void TimyUsbItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var form = new TestUi(app.PortIn.TimyUsb);
            form.ShowDialog();
        }

        void PortInItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var form = new PortCheck(app.PortIn);
            // Opened modeless with Show, unlike the other dialogs, so the clock window stays
            // usable while the input port check is open.
            form.Show();
        }

        void PortsOutItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var form = new PortCheck(app.PortsOut);
            form.ShowDialog();
        }

        /// <summary>
        /// Polls the system clock about every millisecond and raises a tick only when the displayed
        /// unit changes: hundredths when fractions are shown, seconds otherwise. t2 holds the time
        /// of the last raised tick. With fractions off, t2 at 12:00:05.990 and t1 at 12:00:06.001
        /// compare 5 with 6, so a tick is raised and t2 becomes t1.
        /// </summary>
        void OnClockThread()
        {
            var t2 = DateTime.Now;
            while (true)
            {
                try
                {
                    // When the setting is off, the loop just sleeps and leaves ticks to the input
                    // port.
                    if (app.Settings.ShowComputerClock)
                    {
                        var t1 = DateTime.Now;
                        var valueToCompare2 = app.Settings.ShowFractions ? t1.Millisecond / 10 : t1.Second;
                        var valueToCompare1 = app.Settings.ShowFractions ? t2.Millisecond / 10 : t2.Second;
                        if (valueToCompare2 != valueToCompare1)
                        {
                            // Invoke blocks this thread until the UI has handled the tick, and the
                            // tick carries a fresh DateTime.Now rather than t1.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                app.PortIn.OnClockTick(DateTime.Now);
                            }));
                            t2 = t1;
                        }
                    }
                    System.Threading.Thread.Sleep(1);
                }
                catch (TaskCanceledException)
                {
                    // Dispatcher.Invoke throws TaskCanceledException when the dispatcher shuts
                    // down, which ends the loop; other exceptions are ignored and polling
                    // continues.
                    break;
                }
                catch (Exception)
                {
                }
            }
        }

        void CloseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Restores a minimised window and brings it to the front; shared by the tray double click
        /// and balloon tip click handlers.
        /// </summary>
        void ShowWindow()
        {
            WindowState = WindowState.Normal;
            Activate();
        }

        void TaskbarIcon_OnTrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            ShowWindow();
        }

        void ToolTip_Loaded(object sender, RoutedEventArgs e)
        {
            // Stores the tray icon taken from the tooltip's sender in App; a sender of another
            // type stores null.
            app.TaskbarIcon = sender as H.NotifyIcon.TaskbarIcon;
        }

        void TaskbarIcon_OnTrayBalloonTipClicked(object sender, RoutedEventArgs e)
        {
            ShowWindow();
        }

        void SetTimeZoneMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        void MainWindow_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Menu and status bar appear on hover only while the window is active, and collapse
            // again when the mouse leaves.
            if (IsActive)
            {
                menu.Visibility = Visibility.Visible;
                statusBar.Visibility = Visibility.Visible;
            }
        }

        void MainWindow_OnMouseLeave(object sender, MouseEventArgs e)
        {
            menu.Visibility = Visibility.Collapsed;
            statusBar.Visibility = Visibility.Collapsed;
        }

        void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The field is assigned by the background task in Window_Loaded; until then, or if
            // construction threw, this click does nothing.
            _updateService?.CheckForUpdatesAndShowDialog();
        }

        SoftwareUpdate.SoftwareUpdateService _updateService;

        void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var form = new evdaro.Wpf.AboutDialog("evdaro.Clock", "info@timingvendor.example");
            form.ShowDialog();
        }
    }
}

/*
 * Text element that shows the time, taken either from the computer clock or from lines read off a
 * serial port. On Loaded it starts one source: a background thread that pushes a new string once
 * per second, or a serial connection whose lines are cut down to eight characters. If the port
 * does not connect at once, a second thread keeps retrying while it reports Connecting. All text
 * updates go through Dispatcher.Invoke onto the element's thread, and Unloaded aborts the threads
 * and disconnects the port.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;

namespace Screens.Exchange.UserControls
{
    public class ClockElement : TextElement2
    {
        private Thread thread;
        private Thread threadPortOpen;

        public ClockElement()
        {
            // Centered by default; a value set in XAML is applied after the constructor and
            // replaces it.
            TextAlignment = ClockElement.TextAlignments.Center;
            // The delegate is created once and reused by ParseLine for every received line.
            delString = RefreshString;
            this.Loaded += new RoutedEventHandler(Clock_Loaded);
            this.Unloaded += new RoutedEventHandler(Clock_Unloaded);
        }

        private void Clock_Loaded(object sender, RoutedEventArgs e)
        {
            if (UseInternalClock)
            {
                thread = new Thread(OnRefreshClockFromComputer);
                thread.IsBackground = true;
                thread.Start();
                // Sets the text right away so the element is not blank before the thread's first
                // tick.
                this.Text = GetCurrentString(DateTime.Now);
            }
            else
            {
                clockPort = new evdaro.Communication.Communication(evdaro.Communication.CommunicationSettings.CreateSerial(ComPort, Baudrate, false));
                clockPort.LineReceived += port_LineReceived;
                clockPort.Connect();
                // The retry thread starts only when the first Connect leaves the port unconnected,
                // and a warning is raised through the bubbling log event.
                if (clockPort.ConnectionState != evdaro.Communication.enumConnectionState.Connected)
                {
                    RaiseEvent(new LogOccuredRoutedEventArgs(ClockElement.LogOccuredEvent, this, "Unable to open " + ComPort + " for clock - keep retrying..."));
                    threadPortOpen = new Thread(OnTryConnect);
                    threadPortOpen.IsBackground = true;
                    threadPortOpen.Start();
                }
            }
        }

        void OnTryConnect()
        {
            // The loop runs only while the state reads Connecting, so it ends once the port
            // connects or reports any other state.
            while (clockPort.ConnectionState == evdaro.Communication.enumConnectionState.Connecting)
            {
                try
                {
                    Thread.Sleep(100);
                    clockPort.Connect();
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // worker thread is being shut down - bail out
                    break;
                }
                catch (Exception e)
                {
                    // log exceptions
                    RaiseEvent(new LogOccuredRoutedEventArgs(ClockElement.LogOccuredEvent, this, "Exception on clock port connect: " + e.Message));
                }
            }
        }

        void port_LineReceived(object sender, evdaro.Communication.LineReceivedEventArgs e)
        {
            ParseLine(e.Line);
        }

        private void Clock_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both threads are background threads, and aborting them raises ThreadAbortException
            // inside their loops, which the catches turn into a clean exit.
            if (threadPortOpen != null)
                threadPortOpen.Abort();
            if (thread != null)
                thread.Abort();
            if (this.clockPort != null)
                this.clockPort.Disconnect();
            if (thread != null)
                thread.Abort();
        }

        public const string catClock = "Clock";

        static ClockElement()
        {
            // Defaults are COM6 at 9600 baud, the internal clock turned on, and a 24-hour
            // "HH:mm:ss" format.
            ComPortProperty = DependencyProperty.Register("ComPort", typeof(string), typeof(ClockElement), new FrameworkPropertyMetadata("COM6"));
            BaudrateProperty = DependencyProperty.Register("Baudrate", typeof(int), typeof(ClockElement), new FrameworkPropertyMetadata(9600));
            EnabledProperty = DependencyProperty.Register("Enabled", typeof(bool), typeof(ClockElement), new FrameworkPropertyMetadata(true));
            FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(ClockElement), new FrameworkPropertyMetadata("HH:mm:ss"));
            LogOccuredEvent = BaseWindow.LogOccuredEvent.AddOwner(typeof(ClockElement));
        }

        [Category(catClock)]
        public int Baudrate
        {
            get { return (int)GetValue(BaudrateProperty); }
            set { SetValue(BaudrateProperty, value); }
        }

        [Category(catClock)]
        public string ComPort
        {
            get { return (string)GetValue(ComPortProperty); }
            set { SetValue(ComPortProperty, value); }
        }

        /// <summary>
        /// Backed by the dependency property registered under the name "Enabled"; its default of
        /// true means the serial port is used only when this is set false.
        /// </summary>
        [Category(catClock)]
        public bool UseInternalClock
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        [Category(catClock)]
        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        private delegate void SetClockFromComputerDelegate(DateTime now);
        private evdaro.Communication.Communication clockPort;

        public static DependencyProperty FormatProperty;
        public static DependencyProperty EnabledProperty;
        public static DependencyProperty ComPortProperty;
        public static DependencyProperty BaudrateProperty;
        public static readonly RoutedEvent LogOccuredEvent;

        private void OnRefreshClockFromComputer()
        {
            DateTime last = DateTime.MinValue;
            SetClockFromComputerDelegate SetClockFromComputer = this.SetClockFromComputer;
            while (true)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    // Only the seconds field is compared, polled every 10 ms: last 12:00:05 and
                    // now 12:00:05.5 do nothing, while 12:00:06 updates. Because DateTime.MinValue
                    // has second 0, the first pass updates unless the current second is 0.
                    if (now.Second != last.Second)
                    {
                        // Invoke waits until the UI thread has set the text, and the
                        // TaskCanceledException catch ends the loop if that call is cancelled.
                        Dispatcher.Invoke(SetClockFromComputer, now);
                        last = now;
                    }
                    Thread.Sleep(10);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
            }
        }

        private void SetClockFromComputer(DateTime now)
        {
            string text = GetCurrentString(now);
            this.Text = text;
        }

        private string GetCurrentString(DateTime now)
        {
            string text = now.ToString(Format);
            // Only these two exact formats make the colon blink: on even seconds "14:07" is shown
            // with a non-breaking space in place of the colon.
            if (Format == "HH:mm" || Format == "hh:mm tt")
            {
                if (now.Second % 2 == 0)
                    text = text.Replace(":", "\u00A0");
            }
            return text;
        }

        //
        // Extracts the 8 clock characters from a line of exactly 20 or 10 characters
        // Lines of any other length clear the clock text
        //
        public void ParseLine(string line)
        {
            String s = "";
            if (line.Length == 20)
            {
                s = line.Substring(8, 8);
            } else if (line.Length == 10)
            {
                s = line.Substring(0, 8);
            }
            // The text is set on the element's dispatcher thread whatever thread raised
            // LineReceived, and an unmatched length sends an empty string.
            Dispatcher.Invoke(delString, s);
        }

        private delegate void RefreshStringDelegate(string text);
        private RefreshStringDelegate delString;

        private void RefreshString(string text)
        {
            // Skips the assignment when the text has not changed.
            if (this.Text != text)
                this.Text = text;
        }
    }
}

/*
 * Represents one monitored host. A background thread pings Settings.RemoteHost at the configured
 * interval, keeps success and round-trip statistics, and publishes status through change-notified
 * properties. A host is alive from its first successful ping until three pings in a row fail, and
 * StateChanged fires only when that state flips. Subclasses hook in through the virtual
 * Initialize, OnPing, Shutdown, HostType and ChangeContextMenu. Initialize runs from the
 * constructor, so pinging starts as soon as the host exists. Remove, Dispose and Shutdown take the
 * host out of its group and stop its thread, and the remaining methods open a browser, VNC,
 * TeamViewer, a network share or a ping window for it.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Collections.Generic;
using evdaro.Assorted;
using evdaro.Application;
using evdaro.RemoteManagement.Windows;
using System.Diagnostics;
using System.Windows;

namespace evdaro.RemoteManagement.Hosts
{
    public class Host : BindableBase, IDisposable
    {
        #region Variables
        private Thread pingThread = null;
        /// <summary>
        /// A single Ping instance is reused for every send of this host.
        /// </summary>
        private Ping ping = new Ping();
        private string statusText = "";
        private bool isPinging = false;
        private bool isAlive = false;
        private bool isGoodCondition = true;
        private string infoText = "";
        public event EventHandler StateChanged;
        /// <summary>
        /// Counts consecutive failures. It starts at 3, the threshold in CheckIsAlive, so a new
        /// host counts as not alive until its first successful ping.
        /// </summary>
        int unableToPingCount = 3;
        #endregion

        #region Properties
        public HostsGroup Parent { get; set; }
        public HostSettings Settings { get; set; }
        public System.Net.NetworkInformation.PingReply LastReply { get; set; }

        public bool IsPinging
        {
            get
            {
                return this.isPinging;
            }
            set
            {
                this.isPinging = value;
                OnPropertyChanged("IsPinging");
            }
        }

        public bool IsAlive
        {
            get
            {
                return this.isAlive;
            }
            set
            {
                this.isAlive = value;
                OnPropertyChanged("IsAlive");
            }
        }

        public string StatusText
        {
            get
            {
                return this.statusText;
            }
            set
            {
                this.statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        public bool IsGoodCondition
        {
            get
            {
                return this.isGoodCondition;
            }
            set
            {
                this.isGoodCondition = value;
                OnPropertyChanged("IsGoodCondition");
            }
        }

        public string InfoText
        {
            get
            {
                return this.infoText;
            }
            set
            {
                this.infoText = value;
                OnPropertyChanged("InfoText");
            }
        }

        private object tooltipElement = null;

        public FrameworkElement TooltipElement
        {
            get
            {
                return (FrameworkElement)this.tooltipElement;
            }
            set
            {
                this.tooltipElement = value;
                OnPropertyChanged("TooltipElement");
            }
        }

        #endregion

        #region Properties (Statistics)
        public int TotalSent { get; set; }
        public int TotalSucceeded { get; set; }
        public long FastestRTT { get; set; }
        public long SlowestRTT { get; set; }
        #endregion

        /// <summary>
        /// Initialize is virtual and runs here, so a subclass's override, and any threads it
        /// starts, run before the subclass constructor body.
        /// </summary>
        public Host(HostsGroup parent, HostSettings settings)
        {
            this.Parent = parent;

            this.Settings = settings;

            Initialize();
        }

        /// <summary>
        /// Detaches the host from its group's saved settings and from its live collection, stops
        /// its thread through Dispose, and then notifies listeners. Parent must be set, or the
        /// first line throws NullReferenceException.
        /// </summary>
        public virtual void Remove()
        {
            this.Parent.Settings.Hosts.Remove(this.Settings);
            this.Parent.Hosts.Remove(this);

            Dispose();

            Program.HostsDispatcher.OnChanged();
        }

        internal virtual void Initialize()
        {
            this.pingThread = new Thread(OnPingThread);
            this.pingThread.IsBackground = true;
            this.pingThread.Priority = ThreadPriority.Lowest;
            this.pingThread.Start();
        }

        /// <summary>
        /// Waits a random 100 to 1999 ms first so that hosts created together do not all ping at
        /// once, then pings forever; only Thread.Abort in Shutdown ends the loop.
        /// </summary>
        private void OnPingThread()
        {
            Thread.Sleep(new System.Random().Next(100, 2000));

            while (true)
            {
                OnPing();

                Thread.Sleep(Program.Settings.SleepDuration);
            }
        }

        /// <summary>
        /// Compares IsAlive before and after one ping so that StateChanged fires only on a change.
        /// For example, it fires on the third failure in a row but not on the fourth.
        /// </summary>
        protected virtual void OnPing()
        {
            bool previousState = this.IsAlive;

            PingSync();

            if (this.IsAlive != previousState)
            {
                StateChanged.OnEvent(this, null);
            }
        }

        #region Methods
        /// <summary>
        /// Sends one synchronous ping and updates the counters, the status and the alive state.
        /// TotalSent grows even when RemoteHost is empty; in that case nothing is sent, and
        /// StatusText and the failure count stay as they were.
        /// </summary>
        public void PingSync()
        {
            this.TotalSent++;

            this.IsPinging = true;

            try
            {
                if (String.IsNullOrEmpty(this.Settings.RemoteHost))
                {
                    // The finally block also clears IsPinging, and this early return skips the
                    // statistics notifications at the end.
                    this.IsPinging = false;
                    return;
                }

                // Blocks for up to the configured PingTimeout in milliseconds.
                this.LastReply = this.ping.Send(this.Settings.RemoteHost, Program.Settings.PingTimeout);
            }
            catch (Exception e)
            {
                // An exception, such as an unresolvable host name, counts as one failed ping, the
                // same as a non-success reply.
                this.unableToPingCount++;
                CheckIsAlive();

                this.StatusText = e.Message;

                // Skips the statistics notifications; the finally block still clears IsPinging.
                return;
            }
            finally
            {
                this.IsPinging = false;
            }

            if (this.LastReply.Status == IPStatus.Success)
            {
                this.TotalSucceeded++;

                // The first success seeds FastestRTT, because it starts at 0 and no time would be
                // below it. SlowestRTT needs no seed, since any time above 0 replaces it.
                if (this.TotalSucceeded == 1 || this.LastReply.RoundtripTime < this.FastestRTT) this.FastestRTT = this.LastReply.RoundtripTime;
                if (this.LastReply.RoundtripTime > this.SlowestRTT) this.SlowestRTT = this.LastReply.RoundtripTime;

                // Any success clears the failure run. For example, two failures, a success and two
                // more failures leave the host alive.
                this.unableToPingCount = 0;
                CheckIsAlive();

                // For example, 12ms when the reply address matches the text in RemoteHost, or
                // 12ms/ followed by the replying address when RemoteHost is a name or a different
                // address.
                this.StatusText = this.LastReply.RoundtripTime + "ms" + (this.LastReply.Address.ToString() != this.Settings.RemoteHost ? "/" + this.LastReply.Address.ToString() : "");
            }
            else
            {
                this.unableToPingCount++;
                CheckIsAlive();

                // Shows the IPStatus name, for example TimedOut.
                this.StatusText = this.LastReply.Status.ToString();
            }

            // These two properties are computed, so they are announced here after the counters
            // change.
            OnPropertyChanged("StatisticsText");
            OnPropertyChanged("StatisticsDetailsText");
        }

        /// <summary>
        /// Assigns IsAlive on every ping, which raises its change notification even when the value
        /// stays the same; StateChanged depends on OnPing's own comparison instead.
        /// </summary>
        private void CheckIsAlive()
        {
            if (this.unableToPingCount >= 3)
            {
                this.IsAlive = false;
            }
            else
            {
                this.IsAlive = true;
            }
        }

        public void ConstantPing()
        {
            PingWindow ping = new PingWindow(this.Settings.RemoteHost, this.Settings.Name);
            ping.Show();
        }

        public virtual void OpenBrowser()
        {
            try
            {
                // Opens the host's root page over plain HTTP with whatever the system uses for
                // http URLs.
                Process.Start("http://" + this.Settings.RemoteHost);
            }
            catch (Exception e)
            {
                ShowError("Unable to open webbrowser on " + this.Settings.RemoteHost + ": " + e.Message);
            }
        }

        public void OpenVnc()
        {
            try
            {
                // The VNC parameter template receives the host under the key host.
                string parameters = Program.Settings.VncParameters.Format(new KeyValuePair<string, object>("host", this.Settings.RemoteHost));

                // Double quotes are stripped from the configured path, because the file name is
                // passed separately from the arguments.
                Process.Start(Program.Settings.VncPath.Replace("\"", ""), parameters);
            }
            catch (Exception e)
            {
                ShowError("Unable to open VNC on " + this.Settings.RemoteHost + ": " + e.Message);
            }
        }

        public void OpenTeamViewer()
        {
            try
            {
                string parameters = Program.Settings.TeamViewerParameters.Format(new KeyValuePair<string, object>("host", this.Settings.RemoteHost));

                Process.Start(Program.Settings.TeamViewerPath.Replace("\"", ""), parameters);
            }
            catch (Exception e)
            {
                ShowError("Unable to open TeamViewer on " + this.Settings.RemoteHost + ": " + e.Message);
            }
        }

        /// <summary>
        /// Opens the share on a separate background thread so the caller does not wait while the
        /// UNC path is opened; any error is shown from that thread.
        /// </summary>
        internal void OpenNetworkShare()
        {
            new Thread(() =>
            {
                try
                {
                    Process.Start(@"\\" + this.Settings.RemoteHost);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    MessageBox.Show("Unable to open network share on " + this.Settings.RemoteHost + ": " + e.Message, "Attention", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The message box is WPF, so it stays out of the launchers: they also run where WPF is absent.
        /// </summary>
        private static void ShowError(string message)
        {
            MessageBox.Show(message, "Attention", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        #endregion

        #region IDisposable implementation
        private bool isDisposed = false;

        /// <summary>
        /// The flag makes sure Shutdown runs only once, however often Dispose is called.
        /// </summary>
        public virtual void Dispose()
        {
            if (!isDisposed)
            {
                isDisposed = true;

                Shutdown();
            }
        }
        #endregion

        /// <summary>
        /// Aborts the ping thread; an override must call this, or the thread keeps running.
        /// </summary>
        internal virtual void Shutdown()
        {
            this.pingThread.Abort();
        }

        /// <summary>
        /// Resets the counts behind the percentage. The next success makes TotalSucceeded 1 again,
        /// which reseeds FastestRTT; SlowestRTT keeps its value.
        /// </summary>
        internal void ResetStatistics()
        {
            this.TotalSent = 0;
            this.TotalSucceeded = 0;

            OnPropertyChanged("StatisticsText");
            OnPropertyChanged("StatisticsDetailsText");
        }

        public string StatisticsText
        {
            get
            {
                if (this.TotalSent > 0)
                {
                    // The result is truncated: 2 of 3 gives 66.66 and shows 66%, and 3 of 4 shows
                    // 75%.
                    return ((int)(((float)this.TotalSucceeded / (float)this.TotalSent) * 100f)).ToString() + "%";
                }

                // Shown before the first ping, which also avoids dividing by zero.
                return "---";
            }
        }

        public string StatisticsDetailsText
        {
            get
            {
                return this.TotalSucceeded + " succeeded out of " + this.TotalSent + ", min. " + this.FastestRTT + "ms, max. " + this.SlowestRTT + "ms";
            }
        }

        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                // Builds a pack URI to an icon resource named after HostType, for example
                // Assets/AirCam.ico for an AirCam host.
                return (System.Windows.Media.ImageSource)new System.Windows.Media.ImageSourceConverter().ConvertFromString("pack://application:,,,/evdaro.NetworkOverview;component/Assets/" + HostType + ".ico");
            }
        }

        /// <summary>
        /// Defaults to the runtime class name, so each subclass gets its own icon unless it
        /// overrides this.
        /// </summary>
        public virtual string HostType
        {
            get
            {
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Takes the items of the host's context menu: an override with a WPF menu in its signature
        /// would keep the host types from loading where WPF is absent.
        /// </summary>
        internal virtual void ChangeContextMenu(System.Collections.IList contextMenuItems)
        {
        }
    }
}

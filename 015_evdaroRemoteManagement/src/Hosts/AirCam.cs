/*
 * Polls a camera at RemoteHost for JPEG snapshots over HTTP while the host's tooltip is open, and
 * shows each one in the tooltip's Image. Besides the inherited ping loop, Initialize starts a
 * second background thread whose async loop logs in when the settings require it and then fetches
 * snapshot.cgi. The tooltip's Loaded and Unloaded handlers set isTooltipVisible, and that flag
 * switches polling on and off. A snapshot is displayed only after CreateTooltipElement has run;
 * before that it is just kept in Snapshot. Shutdown stops both loops.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Xml;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using evdaro.Communication;
using evdaro.Settings;

namespace evdaro.RemoteManagement.Hosts
{
    class AirCam : Host
    {
        #region Variables
        private Thread statusThread = null;
        /// <summary>
        /// Checked at the top of each loop pass, and the only stop signal that still reaches the
        /// loop after it has resumed from an await.
        /// </summary>
        private bool isShutdown = false;
        /// <summary>
        /// The tooltip's Image, once the host's view has made it (CreateTooltipElement).
        /// </summary>
        private object tooltipElement = null;
        /// <summary>
        /// Set while the tooltip is shown; a test sets it where there is no tooltip.
        /// </summary>
        internal bool isTooltipVisible = false;
        #endregion

        #region Properties
        /// <summary>
        /// Typed view of Host.Settings. The cast throws InvalidCastException if Host.Settings is
        /// ever set to an object that is not an AirCamSettings.
        /// </summary>
        public AirCamSettings Settings
        {
            get
            {
                return (AirCamSettings)base.Settings;
            }
        }

        public Communication.Communication Port { get; set; }

        /// <summary>
        /// The last snapshot as the camera sent it (JPEG).
        /// </summary>
        public byte[] Snapshot { get; private set; }
        #endregion

        /// <summary>
        /// Host's constructor calls the virtual Initialize, so both background threads are already
        /// running by the time this empty body executes.
        /// </summary>
        public AirCam(HostsGroup parent, AirCamSettings settings)
            : base(parent, settings)
        {
        }

        internal override void Initialize()
        {
            // Starts the inherited ping thread, so reachability keeps being tracked next to the
            // snapshot polling.
            base.Initialize();

            this.statusThread = new Thread(OnPingThread);
            this.statusThread.IsBackground = true;
            // Like the ping thread, it is a background thread, so it does not keep the process
            // alive on exit.
            this.statusThread.Priority = ThreadPriority.Lowest;
            this.statusThread.Start();
        }

        /// <summary>
        /// Called by the host's view: the tooltip's Image is WPF, so it is not made in Initialize,
        /// which also runs where WPF is absent. 640 by 368 is the fixed tooltip size.
        /// </summary>
        internal void CreateTooltipElement()
        {
            Image tooltipElement = new Image();
            tooltipElement.Width = 640;
            tooltipElement.Height = 368;
            tooltipElement.Loaded += new RoutedEventHandler(tooltipElement_Loaded);
            tooltipElement.Unloaded += new RoutedEventHandler(tooltipElement_Unloaded);

            // Kept in two places: the polling loop and the Loaded handler use the private field,
            // and TooltipElement publishes the Image to bindings through Host's change
            // notification.
            this.tooltipElement = tooltipElement;
            this.TooltipElement = tooltipElement;
        }

        /// <summary>
        /// Runs when the tooltip closes. The loop stops fetching on its next pass, but a fetch
        /// already in flight still completes and is shown.
        /// </summary>
        void tooltipElement_Unloaded(object sender, RoutedEventArgs e)
        {
            this.isTooltipVisible = false;
        }

        /// <summary>
        /// Runs when the tooltip opens. It clears the previous snapshot so no stale image shows
        /// until the next fetch arrives, and then enables polling.
        /// </summary>
        void tooltipElement_Loaded(object sender, RoutedEventArgs e)
        {
            ((Image)this.tooltipElement).Source = null;
            this.isTooltipVisible = true;
        }

        internal override void Shutdown()
        {
            base.Shutdown();

            this.statusThread.Abort();
            // The loop goes on after its first await on other threads, which Abort does not reach.
            this.isShutdown = true;
        }

        /// <summary>
        /// One HttpClient and handler serve every request of the loop, so any cookies the login
        /// responses set are kept by the handler's default cookie handling and sent with the
        /// snapshot request. While the tooltip is shown, each pass waits about 600 ms (100 + 500);
        /// otherwise each pass waits about 500 ms.
        /// </summary>
        protected async void OnPingThread()
        {
            // Turns off the Expect: 100-continue handshake for the whole process, so the login
            // POST sends its body at once and does not wait for an interim reply.
            ServicePointManager.Expect100Continue = false;
            
            HttpClientHandler handler = new HttpClientHandler();
            // Redirects come back as responses instead of being followed, so a redirect from
            // login.cgi ends that step without fetching its target.
            handler.AllowAutoRedirect = false;
            HttpClient client = new HttpClient(handler);

            while (!this.isShutdown)
            {
                if (this.isTooltipVisible)
                {
                    try
                    {
                        if (this.Settings.RequiresAuthentication)
                        {
                            // Login //

                            var response = await client.GetAsync("http://" + this.Settings.RemoteHost + "/login.cgi");

                            // The boundary is AB followed by the decimal digits of the current
                            // local time's binary form, which differs on each login.
                            string boundary = "AB" + Math.Abs(DateTime.Now.ToBinary());

                            // GenerateLoginPostData must get the same boundary that the
                            // Content-Type header below names, or the server cannot split the
                            // parts.
                            var content = new ByteArrayContent(GenerateLoginPostData(boundary));

                            content.Headers.Add("Content-Type", "multipart/form-data; boundary=" + boundary);

                            await client.PostAsync("http://" + this.Settings.RemoteHost + "/login.cgi", content);
                        }

                        // Runs on every pass, after the login when there is one.
                        var result = await client.GetAsync("http://" + this.Settings.RemoteHost + "/snapshot.cgi");

                        this.Snapshot = await result.Content.ReadAsByteArrayAsync();

                        if (this.tooltipElement != null)
                            ShowSnapshot();
                    }
                    catch (Exception e)
                    {
                        // A failure in the login, the fetch or the display ends this pass and
                        // shows its message as InfoText; the loop then carries on.
                        this.InfoText = e.Message;
                    }
                    Thread.Sleep(100);
                }

                Thread.Sleep(500);

                continue;
            }
        }

        /// <summary>
        /// Decodes Snapshot on the polling thread and hands only the assignment to the UI thread.
        /// CacheOption OnLoad makes EndInit read the whole stream. Freeze lets the UI thread use a
        /// bitmap that was created on this thread.
        /// </summary>
        private void ShowSnapshot()
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new System.IO.MemoryStream(this.Snapshot);
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();

            // Invoke blocks until the UI thread has set the Source, so the next pass cannot start
            // before the image is in place.
            App.Current.Dispatcher.Invoke(delegate
            {
                ((Image)this.tooltipElement).Source = bitmap;
            });
        }

        /// <summary>
        /// Builds a multipart/form-data body with four fields in this order: uri set to
        /// /snapshot.cgi, username, password, and Submit set to Login. Each part starts with CRLF,
        /// two dashes and the boundary, and the closing boundary gets two extra dashes. ASCII
        /// encoding turns any non-ASCII characters in the username or password into question marks.
        /// </summary>
        private byte[] GenerateLoginPostData(string boundary)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("--");
            sb.Append(boundary);
            sb.Append("\r\nContent-Disposition: form-data; name=\"uri\"\r\n\r\n/snapshot.cgi\r\n--");
            sb.Append(boundary);
            sb.Append("\r\nContent-Disposition: form-data; name=\"username\"\r\n\r\n");
            sb.Append(this.Settings.Username);
            sb.Append("\r\n--");
            sb.Append(boundary);
            sb.Append("\r\nContent-Disposition: form-data; name=\"password\"\r\n\r\n");
            sb.Append(this.Settings.Password);
            sb.Append("\r\n--");
            sb.Append(boundary);
            sb.Append("\r\nContent-Disposition: form-data; name=\"Submit\"\r\n\r\nLogin\r\n--");
            sb.Append(boundary);
            sb.Append("--");

            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        private float GetValue(XmlDocument document, string key)
        {
            string text = document.GetElementsByTagName(key)[0].InnerText.Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            float voltage = 0;

            if (!float.TryParse(text, out voltage))
            {
                return int.MinValue;
            }

            return voltage;
        }

        /// <summary>
        /// Keeps the base items, then appends a separator and a Test item whose click shows a
        /// message box.
        /// </summary>
        internal override void ChangeContextMenu(System.Collections.IList contextMenuItems)
        {
            base.ChangeContextMenu(contextMenuItems);

            contextMenuItems.Add(new Separator());

            MenuItem item = new MenuItem() { Header = "Test" };
            item.Click += new RoutedEventHandler(item_Click);

            contextMenuItems.Add(item);
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Hallo");
        }
    }
}

/*
 * Polls a wireless device's web interface in the background and turns its JSON status into a
 * one-line summary and a good/bad flag on the host. Initialize starts a low-priority background
 * thread that runs OnPingThread. On each pass the loop builds a new HttpClient, logs in with a
 * hand-built multipart POST, reads status.cgi, and then sets InfoText and IsGoodCondition, or puts
 * any exception's message in InfoText. It then waits five seconds and checks isShutdown, which
 * Shutdown sets. The host's context menu also gets an extra entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Xml;
using evdaro.Settings;
using evdaro.RemoteManagement.Services;
using System.Net.Http;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Policy;
using System.Linq;
using evdaro.Communication;
using evdaro.Clients.Packets;

namespace evdaro.RemoteManagement.Hosts
{
    internal class Nanostation : Host
    {
        public NanostationSettings Settings
        {
            // The cast holds because the only constructor takes a NanostationSettings and passes
            // it to the base.
            get { return (NanostationSettings)base.Settings; }
        }

        public Nanostation(HostsGroup parent, NanostationSettings settings)
            : base(parent, settings)
        {

        }

        internal override void Initialize()
        {
            base.Initialize();

            this.statusThread = new Thread(new ThreadStart(OnPingThread));
            statusThread.IsBackground = true;
            // Background and lowest priority, so polling neither keeps the process alive nor
            // competes with the UI.
            statusThread.Priority = ThreadPriority.Lowest;
            this.statusThread.Start();
        }

        internal override void Shutdown()
        {
            base.Shutdown();

            this.statusThread.Abort();
            // The loop goes on after its first await on other threads, which Abort does not reach.
            this.isShutdown = true;
        }

        /// <summary>
        /// The try block catches every failure in a pass, so exceptions do not escape this async
        /// void method and the loop keeps running.
        /// </summary>
        protected async void OnPingThread()
        {
            while (!this.isShutdown)
            {
                try
                {
                    // This is a process-wide setting, so the login POST is sent without first
                    // waiting for a 100-continue reply.
                    ServicePointManager.Expect100Continue = false;

                    // A new handler on every pass also means a new cookie store, so each poll logs
                    // in again from scratch.
                    HttpClientHandler httpClientHandler = new HttpClientHandler();
                    httpClientHandler.AllowAutoRedirect = false; // Must be false! Otherwise we will loose session cookies
                    // The device uses a self-signed certificate; accept it for this client only.
                    httpClientHandler.ServerCertificateCustomValidationCallback =
                        (message, certificate, chain, errors) =>
                    {
                        return true;
                    };
                    var httpClient = new HttpClient(handler: httpClientHandler);

                    // Try to receive PHPSESSION
                    HttpResponseMessage tryLogin = await httpClient.GetAsync("https://" + this.Settings.RemoteHost + "/login.cgi");
                    // The boundary comes from the current time, so each login body gets a
                    // different separator string.
                    string boundary = "AB" + Math.Abs(DateTime.Now.ToBinary());
                    var loginContent = new ByteArrayContent(this.GenerateLoginPostData(boundary));
                    // The header is added by hand because ByteArrayContent carries no content type
                    // of its own.
                    loginContent.Headers.Add("Content-Type", "multipart/form-data; boundary=" + boundary);
                    HttpResponseMessage doLogin = await httpClient.PostAsync("https://" + this.Settings.RemoteHost + "/login.cgi", loginContent);
                    if (doLogin != null)
                    {
                        HttpResponseMessage result = await httpClient.GetAsync("https://" + this.Settings.RemoteHost + "/status.cgi");
                        string json = await result.Content.ReadAsStringAsync();
                        JObject o = (JObject)JsonConvert.DeserializeObject(json);
                        if (o != null)
                        {
                            // See for further details http://dl.ubnt.com/qsg/XW_qsg.pdf page 20.
                            string wirelessMode = o["wireless"]["mode"].ToString(); // ap, sta
                            string wirelessEssId = o["wireless"]["essid"].ToString();
                            int wirelessChannel = (int)o["wireless"]["channel"];
                            string wirelessFrequency = o["wireless"]["frequency"].ToString();
                            int wirelessStationsCount = (int)o["wireless"]["count"];
                            // The device reports these flags as integers, and only the value 1
                            // counts as true.
                            bool wirelessPollingEnabled = (int)o["wireless"]["polling"]["enabled"] == 1;
                            bool wirelessWarpDistribushionSystem = (int)o["wireless"]["wds"] == 1;
                            int wirelessPollingQuality = (int)o["wireless"]["polling"]["quality"];

                            int signalStrentgh = (int)o["wireless"]["signal"];
                            // Strength on a scale from 0 (none) to 100 (exelent)
                            // -27db signal = excellet, -90db very limited.
                            int signalStrenghtPercentage = Math.Min(Math.Max((int)((signalStrentgh - -90) / 63F * 100f), 0), 100);

                            List<string> statusParts = new List<string>();

                            // Optional parts are left null and removed by the filter in the Join
                            // below.
                            string pollingEnabled = wirelessPollingEnabled ? ("AirMax @ " + wirelessPollingQuality + "%") : null;
                            string channelInfo = wirelessChannel + "/" + wirelessFrequency;
                            string warpDistributionSystem = wirelessWarpDistribushionSystem ? "WDS" : null;

                            // Any mode other than "ap" or "sta" leaves statusParts empty, so
                            // InfoText becomes an empty string and IsGoodCondition keeps its
                            // previous value.
                            if (wirelessMode == "ap")
                            {
                                statusParts.Add("AP");
                                statusParts.Add(wirelessStationsCount + " stations");
                                statusParts.Add(channelInfo);
                                statusParts.Add(warpDistributionSystem);
                                statusParts.Add(pollingEnabled);

                                // An access point counts as healthy once at least one station is
                                // associated.
                                this.IsGoodCondition = wirelessStationsCount > 0;
                            }
                            else if (wirelessMode == "sta")
                            {
                                // A station counts as linked only when the count is exactly 1.
                                bool connected = wirelessStationsCount == 1;

                                if (connected)
                                {
                                    statusParts.Add("Station @ " + signalStrenghtPercentage + "% (" + signalStrentgh + "db)");
                                }
                                else
                                {
                                    statusParts.Add("Station");
                                    statusParts.Add("not connected");
                                }

                                statusParts.Add(channelInfo);
                                statusParts.Add(warpDistributionSystem);
                                statusParts.Add(pollingEnabled);

                                this.IsGoodCondition = connected;
                            }

                            this.InfoText = string.Join(", ", statusParts.Where(l => !string.IsNullOrEmpty(l)));
                        }
                        else
                        {
                            this.InfoText = "No status available (maybe wrong credentials)";
                        }

                        httpClient = null;
                    }
                }
                catch (Exception ex)
                {

                    this.InfoText = ex.Message;
                }
                // This runs after the awaits, so it may block whichever thread ran the
                // continuation rather than statusThread.
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Builds a multipart/form-data body with four fields: uri, username, password and Submit.
        /// Each part starts with "--" plus the boundary and CRLF, and the body ends with the
        /// closing "--boundary--". Because the body is encoded as ASCII, any non-ASCII characters
        /// in the credentials become '?'.
        /// </summary>
        private byte[] GenerateLoginPostData(string boundary)
        {
            // reverse engineered thanks to Fiddler
            StringBuilder sb = new StringBuilder();

            sb.Append("--");
            sb.Append(boundary);
            sb.Append("\r\nContent-Disposition: form-data; name=\"uri\"");
            sb.Append("\r\n\r\n");
            sb.Append("/snapshot.cgi");
            sb.Append("\r\n--");
            sb.Append(boundary);
            sb.Append("\r\nContent-Disposition: form-data; name=\"username\"");
            sb.Append("\r\n\r\n");
            sb.Append(this.Settings.Username);
            sb.Append("\r\n--");
            sb.Append(boundary);
            sb.Append("\r\nContent-Disposition: form-data; name=\"password\"");
            sb.Append("\r\n\r\n");
            sb.Append(this.Settings.Password);
            sb.Append("\r\n--");
            sb.Append(boundary);
            sb.Append("\r\nContent-Disposition: form-data; name=\"Submit\"");
            sb.Append("\r\n\r\n");
            sb.Append("Login");
            sb.Append("\r\n--");
            sb.Append(boundary); sb.Append("--");

            return System.Text.Encoding.ASCII.GetBytes(sb.ToString());
        }

        private float GetValue(XmlDocument document, string key)
        {
            // Both '.' and ',' are turned into the current culture's decimal separator before
            // parsing. A value such as "1,234.5" therefore ends up with two separators and fails
            // to parse. This line reads the first element with that tag.
            string value = document.GetElementsByTagName(key)[0].InnerText
                .Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                .Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            float result = 0.0f;

            // On a parse failure the method returns int.MinValue converted to float as a sentinel
            // instead of throwing.
            if (!float.TryParse(value, out result))
            {
                return int.MinValue;
            }

            return result;
        }

        internal override void ChangeContextMenu(System.Collections.IList contextMenuItems)
        {
            // The base entries come first, and a separator and a "Test" item are appended after
            // them.
            base.ChangeContextMenu(contextMenuItems);

            contextMenuItems.Add(new Separator());
            MenuItem trainingItem = new MenuItem() { Header = "Test" };
            trainingItem.Click += new RoutedEventHandler(item_Click);
            contextMenuItems.Add(trainingItem);
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Hallo");
        }

        /// <summary>
        /// Created and started in Initialize; Shutdown calls Abort on it, so Shutdown assumes
        /// Initialize has already run.
        /// </summary>
        private Thread statusThread;
        /// <summary>
        /// The polling loop reads this flag before each pass.
        /// </summary>
        private bool isShutdown = false;

        public Communication.Communication Port
        {
            get;
            set;
        }


    }
}

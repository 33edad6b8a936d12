// Stand-in for the ManagedUPnP library, written from what evdaroCameraCapture calls: a search
// sends one SSDP M-SEARCH, collects the answers for a few seconds, reads each answering device's
// description and reports it, then reports that the search is complete.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ManagedUPnP
{
    [Flags]
    public enum AddressFamilyFlags { IPv4 = 1, IPv6 = 2, IPvBoth = 3 }

    public class Device
    {
        public string FriendlyName { get; internal set; }
        public string ManufacturerName { get; internal set; }
        public string ModelName { get; internal set; }
        public string SerialNumber { get; internal set; }
        public IPAddress[] RootHostAddresses { get; internal set; }
    }

    public class DeviceAddedEventArgs : EventArgs
    {
        public Device Device { get; internal set; }
    }

    public class SearchCompleteEventArgs : EventArgs
    {
    }

    public delegate void DeviceAddedEventHandler(object sender, DeviceAddedEventArgs a);
    public delegate void SearchCompleteEventHandler(object sender, SearchCompleteEventArgs a);

    public class Discovery
    {
        private static readonly IPEndPoint SsdpGroup = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
        private readonly string searchUri;

        public event DeviceAddedEventHandler DeviceAdded;
        public event SearchCompleteEventHandler SearchComplete;

        /// <summary>Seconds the answers are collected.</summary>
        public int SearchSeconds { get; set; } = 3;

        /// <param name="searchURI">The search target; null searches for all devices.</param>
        public Discovery(string searchURI, AddressFamilyFlags addressFamily, bool autoStart)
        {
            searchUri = searchURI ?? "ssdp:all";
            if (autoStart)
                Start();
        }

        public void Start()
        {
            new Thread(Search) { IsBackground = true, Name = "UPnP discovery" }.Start();
        }

        private void Search()
        {
            var locations = new HashSet<string>();
            try
            {
                using (var udp = new UdpClient(AddressFamily.InterNetwork))
                {
                    var request = "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 2\r\nST: " + searchUri + "\r\n\r\n";
                    var bytes = Encoding.ASCII.GetBytes(request);
                    udp.Send(bytes, bytes.Length, SsdpGroup);
                    var until = DateTime.UtcNow.AddSeconds(SearchSeconds);
                    while (DateTime.UtcNow < until)
                    {
                        udp.Client.ReceiveTimeout = Math.Max(1, (int)(until - DateTime.UtcNow).TotalMilliseconds);
                        var remote = new IPEndPoint(IPAddress.Any, 0);
                        string answer;
                        try { answer = Encoding.ASCII.GetString(udp.Receive(ref remote)); }
                        catch (SocketException) { break; }
                        var location = answer.Split('\n').Select(l => l.Trim())
                            .FirstOrDefault(l => l.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase));
                        if (location != null && locations.Add(location.Substring(9).Trim()))
                            ReadDescription(location.Substring(9).Trim());
                    }
                }
            }
            catch (SocketException)
            {
                // No network to search on: the search ends with what was found.
            }
            SearchComplete?.Invoke(this, new SearchCompleteEventArgs());
        }

        private void ReadDescription(string location)
        {
            try
            {
                string xml;
                using (var client = new WebClient())
                    xml = client.DownloadString(location);
                var device = XDocument.Parse(xml).Descendants().First(e => e.Name.LocalName == "device");
                Func<string, string> value = name => device.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? "";
                var uri = new Uri(location);
                DeviceAdded?.Invoke(this, new DeviceAddedEventArgs
                {
                    Device = new Device
                    {
                        FriendlyName = value("friendlyName"),
                        ManufacturerName = value("manufacturer"),
                        ModelName = value("modelName"),
                        SerialNumber = value("serialNumber"),
                        RootHostAddresses = Dns.GetHostAddresses(uri.DnsSafeHost),
                    }
                });
            }
            catch (Exception)
            {
                // A device whose description cannot be read is left out.
            }
        }
    }
}

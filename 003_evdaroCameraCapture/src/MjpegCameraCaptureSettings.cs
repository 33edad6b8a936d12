/*
 * Serializable settings for an HTTP MJPEG camera. The stream URL is built from the host plus a
 * custom path, with IPv6 literals bracketed. Defaults are a loopback host, a 5-second timeout and
 * a browser-style user agent.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace evdaro.CameraCapture
{
    [Serializable]
    public class MjpegCameraCaptureSettings : CameraCaptureSettings
    {
        public enum MjpegCameraTypes
        {
            Custom
        }
        public MjpegCameraTypes CameraType { get; set; }

        public string CustomPath { get; set; }

        public string Url
        {
            get
            {
                var hostString = Host;

                IPAddress ip;
                var parsed = IPAddress.TryParse(hostString, out ip);
                if (parsed && ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    hostString = @"[" + hostString + @"]";
                }

                var uri = new Uri(@"http://" + hostString);

                if (CameraType == MjpegCameraTypes.Custom)
                {
                    uri = new Uri(uri, CustomPath);
                }
                else
                {
                    // Custom is the only declared type, so any other value, such as one produced
                    // by a cast, is rejected here.
                    throw new NotSupportedException();
                }

                return uri.ToString();
            }
        }

        public string Host { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string UserAgent { get; set; }

        public int TimeoutMilliseconds { get; set; }

        public MjpegCameraCaptureSettings()
        {
            Host = "127.0.0.1";
            CameraType = MjpegCameraTypes.Custom;
            TimeoutMilliseconds = 5000;
            UserAgent = @"Mozilla/5.0";
        }

        public override string ToString()
        {
            return CameraType + ", " + Host;
        }

        /// <summary>
        /// Name reads Url, so it can throw whatever Url throws.
        /// </summary>
        public string Name { get { return Url; } }

        /// <summary>
        /// Uses the same IPv6 bracketing as Url but adds no path, giving only the host root.
        /// </summary>
        public string SettingsUrl
        {
            get
            {
                var url = @"http://";

                var hostString = Host;

                IPAddress ip;
                var parsed = IPAddress.TryParse(hostString, out ip);
                if (parsed && ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    hostString = @"[" + hostString + @"]";
                }

                url += hostString;

                return url;
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using evdaro.Competition;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// A camera that serves single JPEG pictures over HTTP: the picture is fetched again every
    /// interval, and each one becomes a frame.
    /// </summary>
    [Serializable]
    public class StaticJpegCameraCaptureSettings : CameraCaptureSettings
    {
        public string Host { get; set; }

        /// <summary>Path of the picture on the camera, e.g. "/jpg/image.jpg".</summary>
        public string Path { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public int IntervalMilliseconds { get; set; }

        public int TimeoutMilliseconds { get; set; }

        public string Url
        {
            get { return new Uri(new Uri("http://" + Host), Path).ToString(); }
        }

        public StaticJpegCameraCaptureSettings()
        {
            Host = "127.0.0.1";
            Path = "/jpg/image.jpg";
            IntervalMilliseconds = 200;
            TimeoutMilliseconds = 5000;
        }

        public override string ToString()
        {
            return Host;
        }
    }

    public class StaticJpegCameraCapture : CameraCapture
    {
        private Thread captureThread;

        public StaticJpegCameraCaptureSettings Settings { get; set; }

        public StaticJpegCameraCapture(ISynchronizeInvoke dispatcher, StaticJpegCameraCaptureSettings settings)
            : base(dispatcher, settings)
        {
            Settings = settings;
        }

        public override string ToString()
        {
            return "Static JPEG " + Settings.ToString();
        }

        public override void Start()
        {
            if (IsRunning)
                Stop();
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });
            captureThread = new Thread(CaptureLoop) { IsBackground = true, Name = "Static JPEG capture" };
            captureThread.Start();
        }

        public override void Stop()
        {
            if (!IsRunning)
                return;
            captureThread.Abort();
            captureThread.Join(TimeSpan.FromSeconds(3));
            captureThread = null;
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected });
        }

        public override bool IsRunning
        {
            get { return captureThread != null; }
        }

        /// <summary>
        /// Fetches the picture every interval; after a failure it waits three seconds and tries
        /// again. Only a thread abort leaves the loop.
        /// </summary>
        private void CaptureLoop()
        {
            while (true)
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(Settings.Url);
                    request.Timeout = Settings.TimeoutMilliseconds;
                    if (!String.IsNullOrEmpty(Settings.Username))
                        request.Credentials = new NetworkCredential(Settings.Username, Settings.Password);

                    using (var response = request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    using (var picture = new MemoryStream())
                    {
                        stream.CopyTo(picture);
                        Time time = Clock.CurrentTime;
                        OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });
                        UpdateFramerate();
                        OnBytesForFrameReceived(picture, time);
                    }
                    Thread.Sleep(Settings.IntervalMilliseconds);
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex });
                    Thread.Sleep(3000);
                }
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using evdaro.CameraCapture;
using evdaroCommunication.Tests;
using Xunit;

namespace IDCam.Tests
{
    /// <summary>
    /// A camera on 127.0.0.1: "/jpg/image.jpg" answers one JPEG, "/local/ting/CgiWrapper?request=get…"
    /// answers the camera's settings, "/axis-cgi/param.cgi…" and "/axis-cgi/date.cgi…" answer OK, and
    /// every other path streams JPEGs as multipart/x-mixed-replace until the client leaves.
    /// Each request line is kept.
    /// </summary>
    internal sealed class LoopbackCamera : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
        public int FramesPerSecond = 20;
        public string Settings = "whiteBalanceMode=2.indoor\nexpoMaxTime=40000\nexpoMinTime=1000\n";
        public bool Unauthorized;

        public LoopbackCamera()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public string Host
        {
            get { return "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public static byte[] Jpeg(int shade)
        {
            using (var bitmap = new Bitmap(32, 24))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(shade, shade, shade));
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string request = reader.ReadLine();
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    Requests.Add(request);
                    string path = request.Split(' ')[1];
                    if (Unauthorized)
                        Write(stream, "HTTP/1.0 401 Unauthorized\r\nContent-Length: 0\r\n\r\n");
                    else if (path == "/jpg/image.jpg")
                        Answer(stream, "image/jpeg", Jpeg(128));
                    else if (path.StartsWith("/local/ting/CgiWrapper?request=get"))
                        Answer(stream, "text/plain", Encoding.ASCII.GetBytes(Settings));
                    else if (path.StartsWith("/axis-cgi/param.cgi") || path.StartsWith("/axis-cgi/date.cgi") || path.StartsWith("/local/"))
                        Answer(stream, "text/plain", Encoding.ASCII.GetBytes("OK"));
                    else
                        Stream(stream);
                }
                catch (IOException) { }
            }
        }

        private static void Answer(Stream stream, string type, byte[] body)
        {
            Write(stream, "HTTP/1.0 200 OK\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\n\r\n");
            stream.Write(body, 0, body.Length);
        }

        private void Stream(Stream stream)
        {
            Write(stream, "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n");
            for (int i = 0; ; i++)
            {
                var jpeg = Jpeg(i * 40 % 256);
                Write(stream, "--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                stream.Write(jpeg, 0, jpeg.Length);
                Write(stream, "\r\n");
                Thread.Sleep(1000 / FramesPerSecond);
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    public class CameraTests
    {
        /// <summary>
        /// Each kind of camera IDCam reads over HTTP turns what the camera serves into frames: the
        /// JPEG bytes as sent, a decoded bitmap, a sequence number and the time of arrival.
        /// </summary>
        [Theory]
        [InlineData("Mjpeg")]
        [InlineData("AxisMjpeg")]
        [InlineData("StaticJpeg")]
        public void CameraCapturesFramesFromLoopbackServer(string kind)
        {
            using (var camera = new LoopbackCamera())
            using (var invoker = new ThreadInvoker())
            {
                CameraCapture capture;
                switch (kind)
                {
                    case "Mjpeg":
                        capture = new MjpegCameraCapture(invoker, new MjpegCameraCaptureSettings { Host = camera.Host, CustomPath = "/video", GenerateBitmapSource = false, GenerateBitmap = true });
                        break;
                    case "AxisMjpeg":
                        capture = new AxisMjpegCameraCapture(invoker, new AxisMjpegCameraCaptureSettings { Host = camera.Host, GenerateBitmapSource = false, GenerateBitmap = true });
                        break;
                    default:
                        capture = new StaticJpegCameraCapture(invoker, new StaticJpegCameraCaptureSettings { Host = camera.Host, IntervalMilliseconds = 20, GenerateBitmapSource = false, GenerateBitmap = true });
                        break;
                }
                var frames = new BlockingCollection<FrameCapturedEventArgs>();
                capture.FrameCaptured += (s, e) => frames.Add(e);
                capture.Start();
                try
                {
                    var first = Wait.Next(frames);
                    var second = Wait.Next(frames);
                    Assert.Equal(new Size(32, 24), first.Bitmap.Size);
                    Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, first.Bytes.Take(3));
                    Assert.Equal(first.SequenceNr + 1, second.SequenceNr);
                    Assert.NotNull(first.TimeReceived);
                    Assert.Equal(ConnectionStateChangedEventArgs.ConnectionStates.Connected, capture.LastConnectionStateChanged.ConnectionState);
                }
                finally
                {
                    capture.Stop();
                }
                string path = Wait.Next(camera.Requests).Split(' ')[1];
                Assert.Equal(kind == "Mjpeg" ? "/video" : kind == "AxisMjpeg" ? "/axis-cgi/mjpg/video.cgi" : "/jpg/image.jpg", path);
            }
        }

        /// <summary>
        /// The settings window's Read takes white balance and exposure limits from the camera's
        /// reply; Set writes them back; Restart asks the camera to restart.
        /// </summary>
        [Fact]
        public void AxisControlCallsReachTheCamera()
        {
            using (var camera = new LoopbackCamera())
            {
                var axis = new AxisMjpegCameraCapture(null, new AxisMjpegCameraCaptureSettings { Host = "http://" + camera.Host + "/" });
                axis.Read();
                Assert.Equal("2.indoor", axis.CurrentWhiteBalance.Value);
                Assert.Equal("1/25", axis.CurrentMaxExposureTime.Description);
                Assert.Equal("1/1.000", axis.CurrentMinExposureTime.Description);

                axis.Set();
                axis.Restart();
                var requests = camera.Requests.Take(5).Select(r => r.Split(' ')[1]).ToList();
                Assert.Equal(new[]
                {
                    "/local/ting/CgiWrapper?request=get&group=WhiteBalance",
                    "/local/ting/CgiWrapper?request=set&whiteBalanceMode=2.indoor",
                    "/local/ting/CgiWrapper?request=set&expoMaxTime=40000",
                    "/local/ting/CgiWrapper?request=set&expoMinTime=1000",
                    "/axis-cgi/param.cgi?action=update&restart.Restart=yes",
                }, requests);

                camera.Unauthorized = true;
                Assert.Throws<WebException>(() => axis.Restart());
            }
        }

        /// <summary>
        /// A camera that refuses the credentials is reported disconnected with a message that asks
        /// for them.
        /// </summary>
        [Fact]
        public void RefusedCredentialsAreReported()
        {
            using (var camera = new LoopbackCamera { Unauthorized = true })
            using (var invoker = new ThreadInvoker())
            {
                var capture = new MjpegCameraCapture(invoker, new MjpegCameraCaptureSettings { Host = camera.Host, CustomPath = "/video", GenerateBitmapSource = false });
                var states = new BlockingCollection<ConnectionStateChangedEventArgs>();
                capture.ConnectionStateChanged += (s, e) => states.Add(e);
                capture.Start();
                try
                {
                    ConnectionStateChangedEventArgs state;
                    do state = Wait.Next(states);
                    while (state.ConnectionState != ConnectionStateChangedEventArgs.ConnectionStates.Disconnected);
                    Assert.Contains("Username/Password", state.Exception.Message);
                }
                finally
                {
                    capture.Stop();
                }
            }
        }

        /// <summary>
        /// An answer that is no MJPEG stream is closed before the capture asks again, so it keeps
        /// asking.
        /// </summary>
        [Fact]
        public void AnAnswerThatIsNoStreamIsAskedForAgain()
        {
            using (var camera = new LoopbackCamera())
            using (var invoker = new ThreadInvoker())
            {
                var capture = new MjpegCameraCapture(invoker, new MjpegCameraCaptureSettings { Host = camera.Host, CustomPath = "/local/page", GenerateBitmapSource = false });
                capture.Start();
                try
                {
                    for (int i = 0; i < 3; i++)
                        Assert.Equal("/local/page", Wait.Next(camera.Requests).Split(' ')[1]);
                }
                finally
                {
                    capture.Stop();
                }
            }
        }
    }
}

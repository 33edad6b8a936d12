/*
 * Turns an HTTP MJPEG stream into separate JPEG frames. StartAsync stops any earlier run, creates
 * a new cancellation source and starts Capturing on a background thread. StopAsync cancels that
 * source and joins the thread. Capturing connects, scans the response body for JPEG start and end
 * markers, and raises OnFrameReceived for each image. When the stream ends or fails, it pauses two
 * seconds and reconnects.
 */
using evdaro.Communication;
using evdaro.Extensions;
using evdaro.Assorted;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using ConnectionState = evdaro.Communication.enumConnectionState;

namespace evdaro.CameraCapture.Mjpeg
{
    public class MjpegCamera : CameraCaptureBase
    {
        Thread _thread = null;
        CancellationTokenSource cts = null;

        /// <summary>
        /// These are the JPEG start (FF D8) and end (FF D9) pairs; the multipart headers are never
        /// parsed, only these markers.
        /// </summary>
        const byte JpegMarker = 0xff;
        const byte StartOfImage = 0xd8;
        const byte EndOfImage = 0xd9;

        public MjpegCameraSettings MjpegCameraSettings => (MjpegCameraSettings)this.Settings;
        public MjpegCamera(MjpegCameraSettings settings)
        {
            this.Settings = settings;
            cts = new CancellationTokenSource();
        }

       
        public override async Task StartAsync()
        {
            await StopAsync();
            OnConnectionStateChanged(ConnectionState.Connecting);

            // A cancelled source cannot be reused, so each run gets its own.
            cts = new CancellationTokenSource();
            _thread = new Thread(Capturing);
            _thread.IsBackground = true;
            _thread.Name = "MjpegCameraCaptureThread";
            _thread.Start();
            await base.StartAsync();
        }

        /// <summary>
        /// Raises Disconnected even when idle, then cancels the run and waits for its thread.
        /// </summary>
        public override async Task StopAsync()
        {
            OnConnectionStateChanged(ConnectionState.Disconnected);
            if (_thread != null)
            {
                cts.Cancel();
                _thread.Join();
            }
            _thread = null;

            await base.StopAsync();
        }

        private async void Capturing(object obj)
        {
            // Keeps this run's source, so a later StartAsync that replaces the field does not
            // change the token watched here.
            var cts = this.cts;
            while (true)
            {
                if (cts.Token.IsCancellationRequested) break;
                try
                {
                    var handler = new HttpClientHandler();
                    handler.Credentials = new NetworkCredential(this.MjpegCameraSettings.Username, this.MjpegCameraSettings.Password);
                    var httpClient = new HttpClient(handler);
                    
                    byte[] _buffer = new byte[4 * 1024 * 1024];
                    byte[] _bufferFrame = new byte[4 * 1024 * 1024];
                    bool _isFrameStarted = false;
                    int _indexFrame = 0;

                    // These persist across reads, so a marker split between two reads is still
                    // found.
                    byte byteLast = 0;
                    byte byteCurrent = 0;

                    int indexFrame = 0;
                    var uri = new Uri(this.MjpegCameraSettings.AbsoluteUri);

                    // The URI user info is used only when no username is configured, and the text
                    // after the first colon is the password, so "a:b:c" gives user "a" and
                    // password "b:c".
                    if (this.MjpegCameraSettings.Username.IsNullOrEmpty() && uri.UserInfo.IsNotNullOrEmpty() && uri.UserInfo.Contains(":"))
                    {
                        handler.Credentials = new NetworkCredential(uri.UserInfo.Substring(0, uri.UserInfo.IndexOf(":")), uri.UserInfo.Substring(uri.UserInfo.IndexOf(":") + 1));
                    }

                    // ResponseHeadersRead lets the endless body be read as it arrives; a failure
                    // status throws into the retry path.
                    using (var stream = await (await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cts.Token)).EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
                    {
                        while (true)
                        {
                            var count = await stream!.ReadAsync(_buffer, 0, _buffer.Length, cts.Token).ConfigureAwait(false);
                            // Zero bytes means the server closed the stream, so control falls
                            // through to the pause and a reconnect.
                            if (count == 0) break;
                            if (cts.Token.IsCancellationRequested) return;
                            // Raised after every non-empty read.
                            OnConnectionStateChanged(ConnectionState.Connected);
                            for (int i = 0; i < count; i++)
                            {
                                byteLast = byteCurrent;
                                byteCurrent = _buffer[i];

                                if (!_isFrameStarted)
                                {
                                    // Bytes before a start marker are dropped.
                                    if (byteLast == JpegMarker && byteCurrent == StartOfImage)
                                    {
                                        indexFrame++;
                                        _bufferFrame[0] = JpegMarker;
                                        _bufferFrame[1] = StartOfImage;

                                        _indexFrame = 2;
                                        _isFrameStarted = true;
                                    }
                                }
                                else
                                {
                                    // The byte is stored before the end check, so the closing D9
                                    // is part of the frame.
                                    _bufferFrame[_indexFrame++] = byteCurrent;

                                    if (byteLast == JpegMarker && byteCurrent == EndOfImage)
                                    {
                                        // For FF D8 01 FF D9, _indexFrame reaches 5 and a 5-byte
                                        // copy is raised, which frees _bufferFrame for the next
                                        // frame.
                                        byte[] imageFrame = new byte[_indexFrame];
                                        Array.Copy(_bufferFrame, 0, imageFrame, 0, _indexFrame);
                                        var frame = new ByteArrayCameraFrame(imageFrame);
                                        OnFrameReceived(frame);

                                        _isFrameStarted = false;
                                        _indexFrame = 0;
                                    }
                                }
                            }
                        }
                    }

                 _buffer = null;
         _bufferFrame = null;
         
      }
      catch (Exception ex)
      {
         // Only cancellation or an OperationCanceledException ends the loop; other errors fall
         // through to the pause and retry.
         if (cts.Token.IsCancellationRequested)
         {
            break;
         }
         else if (ex is OperationCanceledException)
         {
            break;
         }
      }
      Thread.Sleep(2000);
   }

  }

        public void OpenBrowser()
        {
            ProcessExtensions.StartProcess("http://" + MjpegCameraSettings.Host);
        }

        /// <summary>
        /// Only Axis cameras are asked, using the same host and credentials; other types give null.
        /// </summary>
        public override async Task<string?> GetSerialnumberAsync()
        {
            if (MjpegCameraSettings.Type == MjpegCameraTypes.Axis)
            {
                var axisDeviceCommunication = new Axis.AxisDeviceCommunication(this.MjpegCameraSettings.Host, this.MjpegCameraSettings.Username, this.MjpegCameraSettings.Password);
                return await axisDeviceCommunication.GetSerialnumberAsync();
            }
            return null;
        }
    }
}

/*
 * Reads a multipart MJPEG stream over HTTP on a background thread and passes each JPEG frame's
 * bytes to the base class. Start spawns ThreadProc, which connects and takes the multipart
 * boundary from the Content-Type. It then reads into a fixed 4 MiB buffer, finds the JPEG header
 * after each boundary and the next boundary after it, and hands on the bytes between. Leftover
 * bytes are shifted to the front of the buffer. Any error is reported as Disconnected and retried
 * after 3 s, and Stop aborts the thread.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace evdaro.CameraCapture
{
    public class MjpegCameraCapture : CameraCapture
    {
        private MjpegCameraCaptureSettings mSettings;

        /// <summary>
        /// The settings for this camera capture instance.
        /// </summary>
        /// <remarks>Must exist when calling Start()</remarks>
        public MjpegCameraCaptureSettings Settings
        {
            get { return mSettings; }
            set { mSettings = value; }
        }

        private Thread captureThread;

        public MjpegCameraCapture(System.ComponentModel.ISynchronizeInvoke dispatcher, MjpegCameraCaptureSettings settings) 
            : base(dispatcher, settings)
        {
            this.Settings = settings;
        }

        public override string ToString()
        {
            return "MjpegCameraCapture: " + Settings.ToString();
        }

        public override void Start()
        {
            if (IsRunning) Stop();

            this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });
            captureThread = new Thread(ThreadProc);
            captureThread.CurrentUICulture = captureThread.CurrentCulture;
            captureThread.IsBackground = true;
            captureThread.Name = "MjpegCameraCapture";
            captureThread.Start();
        }

        public override void Stop()
        {
            if (!IsRunning) return;
            captureThread.Abort();
            // The abort makes ThreadProc leave its retry loop; the join waits at most 3 s.
            captureThread.Join(TimeSpan.FromSeconds(3));
            captureThread = null;
            
            this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected });
        }

        public override bool IsRunning => captureThread != null;

        /// <summary>
        /// Upper bound for data held at once: 4,194,304 bytes.
        /// </summary>
        const int MaxFrameBufferLength = 4 * 1024 * 1024;
        
        private void ThreadProc()
        {
            // Allocated once per thread and reused across reconnects.
            var frameBuffer = new byte[MaxFrameBufferLength];
            // Each Read asks for at most 1 KiB, so the room check below keeps at least 1 KiB free.
            const int readBufferMaxLength = 1024;
            // Frames are located by searching for this JPEG header sequence after each boundary.
            var JpegFileHeader = new byte[] { 0xFF, 0xD8, 0xFF };

            while (true)
            {
                try
                {
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });

                    var mHttpUrl = Settings.Url;

                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(mHttpUrl);
                    if (Settings.UserAgent != null)
                    {
                        httpWebRequest.UserAgent = Settings.UserAgent;
                    }
                    // The same value also becomes the stream's read timeout below, so a stalled
                    // camera raises an exception that leads to a reconnect.
                    if (Settings.TimeoutMilliseconds > 0)
                    {
                        httpWebRequest.Timeout = Settings.TimeoutMilliseconds;
                    }
                    // Credentials are sent only when both the username and the password are
                    // non-empty.
                    if (!string.IsNullOrEmpty(Settings.Username) && !string.IsNullOrEmpty(Settings.Password))
                    {
                        httpWebRequest.Credentials = new NetworkCredential(Settings.Username, Settings.Password);
                    }

                    using var httpWebResponse = httpWebRequest.GetResponse();
                    var mContentType = httpWebResponse.ContentType;
                    var contentTypeParts = mContentType.Split(new char[] { '/' });
                    // For example, multipart/x-mixed-replace passes: the major type must be
                    // multipart and the whole string must contain mixed.
                    if (contentTypeParts[0] != "multipart" || !mContentType.Contains("mixed"))
                    {
                        throw new Exception("The MJPEG webcam resource has an incorrect content-type. All MJPEG-style webcams must return a content-type of \"multipart/x-mixed-replace; boundary=--myboundary\"");
                    }

                    // Finds the = that follows the word boundary (8 characters); for
                    // boundary="--myboundary", the text after = trimmed of spaces and quotes is
                    // --myboundary.
                    var mBoundaryIdx = mContentType.IndexOf("boundary", 0);
                    if (mBoundaryIdx != -1)
                    {
                        mBoundaryIdx = mContentType.IndexOf("=", mBoundaryIdx + 8);
                    }

                    if (mBoundaryIdx == -1) throw new Exception("Invalid Mime Header");

                    var mBoundary = mContentType.Substring(mBoundaryIdx + 1);
                    mBoundary = mBoundary.Trim(new char[] { ' ', '"' });

                    var boundaryAsASCII = new System.Text.ASCIIEncoding().GetBytes(mBoundary);

                    // Scan state: readBufferIndex counts the bytes held, nextBoundaryIndex is
                    // where the next search starts, currentFrameLength is how many bytes from
                    // there are searched, and searchState switches between finding a frame start
                    // and finding its end.
                    int currentFrameLength = 0;
                    int nextBoundaryIndex = 0;
                    int nextFrameStartIndex = 0;
                    int frameEndIndex = 0;
                    int searchState = 1; // 1 = looking for the start of a frame, 2 = looking for the end of a frame
                    var readBufferIndex = 0;
                    var boundaryComplete = false;
                    using var stream = httpWebResponse.GetResponseStream();
                    if (Settings.TimeoutMilliseconds > 0)
                    {
                        stream.ReadTimeout = Settings.TimeoutMilliseconds;
                        stream.WriteTimeout = Settings.TimeoutMilliseconds;
                    }
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });

                    while (true)
                    {
                        // When less than 1 KiB of room remains, everything held is dropped and
                        // filling restarts at index 0.
                        if (readBufferIndex > frameBuffer.Length - readBufferMaxLength)
                        {
                            currentFrameLength = nextBoundaryIndex = readBufferIndex = 0;
                        }
                        var bytesRead = stream.Read(frameBuffer, readBufferIndex, readBufferMaxLength); // Read from the stream

                        // A read of 0 bytes means the server closed the stream; throwing leads to
                        // the reconnect path.
                        if (bytesRead == 0)
                        {
                            throw new Exception("No data read from stream"); // Connection closed
                        }

                        readBufferIndex += bytesRead;
                        currentFrameLength += bytesRead;

                        // Done once per connection: the characters in front of the first boundary
                        // found, back to the line break, are prepended to the pattern. For
                        // example, a header boundary=myboundary and a body line --myboundary give
                        // --myboundary.
                        if (!boundaryComplete) // Looking to complete the boundary phase
                        {
                            nextBoundaryIndex = ByteArrayHelper.Find(frameBuffer, boundaryAsASCII, 0, currentFrameLength);
                            if (nextBoundaryIndex == -1)
                                continue;

                            for (int i = nextBoundaryIndex - 1; i >= 0; --i)
                            {
                                var b = frameBuffer[i];
                                if (b == (byte)'\n' || b == (byte)'\r')
                                    break;
                                mBoundary = ((char)b).ToString() + mBoundary;
                            }
                            boundaryAsASCII = new System.Text.ASCIIEncoding().GetBytes(mBoundary);

                            boundaryComplete = true;
                        }

                        // When the header is not found, the last 2 bytes (header length minus one)
                        // become the next search start, so a header split across two reads is
                        // still found.
                        if (searchState == 1)
                        {
                            nextFrameStartIndex =
                                ByteArrayHelper.Find(frameBuffer, JpegFileHeader, nextBoundaryIndex, currentFrameLength);
                            if (nextFrameStartIndex != -1)
                            {
                                nextBoundaryIndex = nextFrameStartIndex;
                                currentFrameLength = readBufferIndex - nextBoundaryIndex;
                                searchState = 2;
                            }
                            else
                            {
                                currentFrameLength = JpegFileHeader.Length - 1;
                                nextBoundaryIndex = readBufferIndex - currentFrameLength;
                            }
                        }

                        // The end search waits until at least a boundary's length of bytes follows
                        // the search start.
                        if (searchState != 2 || currentFrameLength < boundaryAsASCII.Length)
                            continue;

                        // When the boundary is missing, boundary length minus one bytes stay in
                        // the window so a boundary split between reads is caught on the next pass.
                        frameEndIndex = ByteArrayHelper.Find(frameBuffer, boundaryAsASCII, nextBoundaryIndex, currentFrameLength);
                        if (frameEndIndex == -1)
                        {
                            currentFrameLength = boundaryAsASCII.Length - 1;
                            nextBoundaryIndex = readBufferIndex - currentFrameLength;
                            continue;
                        }

                        // Full frame and boundary was found

                        UpdateFramerate();

                        // Timestamp taken when the frame is complete, before its bytes are passed
                        // on.
                        var time = evdaro.Competition.Clock.CurrentTime;
                        // The MemoryStream wraps frameBuffer without copying, so its bytes are
                        // valid only until the buffer is shifted below.
                        using (var frameStream = new System.IO.MemoryStream(frameBuffer, nextFrameStartIndex, frameEndIndex - nextFrameStartIndex))
                        {
                            OnBytesForFrameReceived(frameStream, time);
                        }

                        // Prepare for the next boundary
                        nextBoundaryIndex = frameEndIndex + boundaryAsASCII.Length;
                        currentFrameLength = readBufferIndex - nextBoundaryIndex;

                        // Scroll the buffer to the left
                        Array.Copy(frameBuffer, nextBoundaryIndex, frameBuffer, 0, currentFrameLength);
                        readBufferIndex = currentFrameLength;

                        nextBoundaryIndex = 0;
                        searchState = 1;
                    }
                }
                catch (ThreadAbortException)
                {
                    // The abort from Stop ends the retry loop and with it the thread.
                    break;
                }
                catch (WebException e)
                {
                    // A 401 reply is reported with a localized Unauthorized message instead of the
                    // raw web error; the loop still retries.
                    if ((e.Response is HttpWebResponse) && 
                        ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        OnConnectionStateChanged(new ConnectionStateChangedEventArgs()
                        {
                            ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected,
                            Exception = new Exception(Localization.Localization.GetText("Unauthorized"))
                        });
                    }
                    else
                    {
                        this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs()
                        {
                            ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected,
                            Exception = e
                        });
                    }
                }
                catch (Exception e)
                {
                    this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs()
                    {
                        ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected,
                        Exception = e
                    });
                }
                // Reconnect
                Thread.Sleep(3000);
            }
        }
    }
}

/*
 * Turns encoded frame bytes from a subclass into FrameCapturedEventArgs and raises frame,
 * connection, time and sync events to subscribers. Subclasses implement Start, Stop and IsRunning
 * and feed each frame through OnBytesForFrameReceived. That method copies the bytes and decodes a
 * throttled WPF preview and, if needed, a Bitmap. It then hands the frame to OnFrameCaptured,
 * which numbers it, stamps the framerate, runs motion detection and dispatches it. Connection
 * state comes from decode success or failure, and a repeat of the last state is dropped. Framerate
 * only changes when UpdateFramerate is called for each frame.
 */
using AForge.Vision.Motion;
using evdaro.Assorted;
using evdaro.Competition;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace evdaro.CameraCapture
{
    public abstract class CameraCapture
    {
        /// <summary>
        /// Read through InvokeRequired on every frame and connection event, so it must be set for
        /// those events to be raised.
        /// </summary>
        protected ISynchronizeInvoke dispatcher = null;

        public CameraCapture(ISynchronizeInvoke dispatcher, CameraCaptureSettings settings)
        {
            this.dispatcher = dispatcher;
            this.BaseSettings = settings;
        }

        private CameraCaptureSettings baseSettings = null;
        public CameraCaptureSettings BaseSettings
        {
            get
            {
                return this.baseSettings;
            }
            set
            {
                this.baseSettings = value;
            }
        }

        private FrameCapturedEventArgs lastFrameCaptured = null;
        public FrameCapturedEventArgs LastCapturedFrame
        {
            get
            {
                return this.lastFrameCaptured;
            }
            set
            {
                this.lastFrameCaptured = value;
            }
        }

        public event EventHandler<FrameCapturedEventArgs> FrameCaptured = null;
        public void OnFrameCaptured(FrameCapturedEventArgs e)
        {
            // A SequenceNr of 0 means unassigned, so such a frame takes the next counter value
            // (counter at 41 gives 42). A frame that already carries a number keeps it and leaves
            // the counter untouched.
            e.SequenceNr = e.SequenceNr == 0 ? ++this.SequenceNr % Int32.MaxValue : e.SequenceNr;

            e.Framerate = this.Framerate;
            // Stored before the subscriber check, so LastCapturedFrame updates even when no
            // handler is attached.
            this.LastCapturedFrame = e;

            if (this.FrameCaptured == null)
                return;

            // Runs only when someone subscribes, so without handlers the detector sees no frames.
            // The level is written into the args before the handlers read them.
            e.MotionLevel = this.ProcessMotionDetection(e);

            // ISynchronizeInvoke.Invoke is synchronous, so the capture thread waits until the
            // handlers finish on the dispatcher's thread.
            if (this.dispatcher.InvokeRequired == true)
                this.dispatcher.Invoke(this.FrameCaptured, new object[] { this, e });
            else
                this.FrameCaptured(this, e);
        }

        private ConnectionStateChangedEventArgs lastConnectionStateChanged = null;
        public ConnectionStateChangedEventArgs LastConnectionStateChanged
        {
            get
            {
                return this.lastConnectionStateChanged;
            }
            set
            {
                this.lastConnectionStateChanged = value;
            }
        }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged = null;
        protected void OnConnectionStateChanged(ConnectionStateChangedEventArgs e)
        {
            // Drops an event whose state and Exception match the last one. Exception is compared
            // by reference, so repeated Connected events collapse to one, but each failure with a
            // new exception object is raised again.
            if (this.LastConnectionStateChanged != null)
                if (this.LastConnectionStateChanged.ConnectionState == e.ConnectionState)
                    if (this.LastConnectionStateChanged.Exception == e.Exception)
                        return;

            // Recorded even without subscribers, so duplicate filtering works before any handler
            // is attached.
            this.LastConnectionStateChanged = e;

            if (this.ConnectionStateChanged == null)
                return;

            if (this.dispatcher.InvokeRequired == true)
                this.dispatcher.Invoke(this.ConnectionStateChanged, new object[]{ this, e});
            else
                this.ConnectionStateChanged(this, e);
        }

        public abstract void Start();

        public abstract void Stop();

        public abstract bool IsRunning { get; }

        private int sequenceNr = 0;
        public int SequenceNr
        {
            get
            {
                return this.sequenceNr;
            }
            set
            {
                this.sequenceNr = value;
            }
        }

        /// <summary>
        /// Starts at MinValue so the first frame always passes the preview interval check.
        /// </summary>
        DateTime lastBitmapSourceUpdate = DateTime.MinValue;

        // Held as object, with the WPF work in CreatePreview and AttachPreview, so the capture
        // classes also load where WPF is missing (Mono) and run there without a preview.
        private object bitmapSource = null;

        protected void OnBytesForFrameReceived(MemoryStream memoryStream, Time timeReceived = null)
        {
            System.Drawing.Bitmap tmp = null;

            // ToArray copies the whole buffer whatever the Position, so the frame owns its bytes
            // even if the caller reuses the stream.
            byte[] tmpBytes = memoryStream.ToArray();
            // With the default interval of 100 ms and frames every 40 ms, previews are built at 0,
            // 120, 240 ms and so on, about every third frame. Math.Abs lets a clock set backwards
            // still pass once the gap exceeds the interval.
            DateTime now = DateTime.Now;

            //Prüfung, ob Erzeugung der BitmapSource möglich ist
            if (Math.Abs(now.Subtract(this.lastBitmapSourceUpdate).TotalMilliseconds) > this.BaseSettings.PreviewImageIntervalMilliseconds)
            {
                if (this.BaseSettings.GenerateBitmapSource == true)
                {
                    // Rewinds because the caller may leave Position at the end after writing, and
                    // the decoder reads from the current position.
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    //BitmapSource erzeugen
                    try
                    {
                        // A successful preview is what reports Connected. On failure the previous
                        // bitmapSource stays and later frames keep getting it.
                        this.bitmapSource = CreatePreview(memoryStream);
                        this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected });
                    }
                    catch (Exception ex)
                    {
                        this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex, ExceptionOnParsingBytes = true });
                    }
                }

                // Reset even when previews are disabled or decoding failed, so the next attempt
                // waits a full interval.
                this.lastBitmapSourceUpdate = DateTime.Now;
            }

            // Motion detection needs a Bitmap, so enabling it decodes every frame even when
            // GenerateBitmap is false.
            if (this.BaseSettings.GenerateBitmap == true || this.BaseSettings.EnableMotionDetection == true)
            {
                try
                {
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    // Copying into a new Bitmap lets the decoded Image, which GDI+ ties to its
                    // source stream, be disposed at once.
                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(memoryStream))
                        tmp = new Bitmap(img);
                }
                catch (Exception ex)
                {
                    // tmp stays null and the frame is still raised, carrying only its bytes.
                    this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = ex, ExceptionOnParsingBytes = true });
                }
            }

            var frame = new FrameCapturedEventArgs() { Bitmap = tmp, Bytes = tmpBytes, TimeReceived = timeReceived };
            // bitmapSource persists across calls, so frames between preview updates carry the
            // latest preview rather than one of their own.
            if (this.bitmapSource != null)
                this.AttachPreview(frame);
            this.OnFrameCaptured(frame);
        }

        /// <summary>
        /// OnLoad makes EndInit read the whole stream at once, so the image no longer depends on
        /// it. Freeze lets threads other than the creating one read the image.
        /// </summary>
        private static object CreatePreview(MemoryStream memoryStream)
        {
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.StreamSource = memoryStream;
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.EndInit();
            src.Freeze();
            return src;
        }

        private void AttachPreview(FrameCapturedEventArgs frame)
        {
            frame.BitmapSource = (BitmapSource)this.bitmapSource;
        }

        /// <summary>
        /// Total frames counted by UpdateFramerate and never reset here. Framerate is the count of
        /// the last finished window.
        /// </summary>
        public int FramesReceived = 0;
        public int Framerate = 0;
        private int LastSeconFramerate = 0;

        private System.Diagnostics.Stopwatch framerateStopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Publishes the window count when the stopwatch has not started or the Seconds component
        /// of Elapsed reaches 1. The frame being counted is included, so 24 calls inside the window
        /// plus one just after it publish 25. The very first call publishes 1.
        /// </summary>
        protected void UpdateFramerate()
        {
            this.FramesReceived++;
            this.LastSeconFramerate++;

            if (this.framerateStopwatch.IsRunning == false || this.framerateStopwatch.Elapsed.Seconds >= 1)
            {
                this.Framerate = this.LastSeconFramerate;
                this.LastSeconFramerate = 0;
                this.framerateStopwatch.Restart();
            }
        }

        /// <summary>
        /// Gibt den Motion-Detection-Level zurück (0-1)
        /// </summary>
        private MotionDetector motionDetector = new MotionDetector(new SimpleBackgroundModelingDetector());
        /// <summary>
        /// Returns 0 when detection is off or the Bitmap is null because of a decode failure. The
        /// detector gets its own copy, which is disposed afterwards, and it models the background
        /// from earlier frames, so the order of frames matters.
        /// </summary>
        private float ProcessMotionDetection(FrameCapturedEventArgs e)
        {
            if (this.BaseSettings.EnableMotionDetection == true)
                if(e.Bitmap != null)
                    using (Bitmap copy = new Bitmap(e.Bitmap))
                        return this.motionDetector.ProcessFrame(copy);

            return 0;
        }

        public event EventHandler<TimeReceivedEventArgs> TimeReceived = null;
        internal void OnTimeReceived(string channel, Time time, bool flanke)
        {
            // The dispatcher is passed on to the shared Events helper.
            Events.OnEvent(this.TimeReceived, this, new TimeReceivedEventArgs() { Channel = channel, Timestamp = time, Flanke = flanke }, this.dispatcher);
        }

        /// <summary>
        /// Synchronisationsevent, der ausgelöst wird, wenn eine Synchronisation des Kameratimers mit der Zeiterfassung stattgefunden hat
        /// </summary>
        public event EventHandler<CameraSyncChangedEventArgs> SyncChanged = null;
        internal void OnSyncChanged(CameraSyncChangedEventArgs e)
        {
            // Unlike OnTimeReceived, no dispatcher is passed here.
            Events.OnEvent(this.SyncChanged, this, e);
        }
    }
}

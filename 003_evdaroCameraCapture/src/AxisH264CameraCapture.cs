using System;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;


namespace evdaro.CameraCapture
{
    /// <summary>
    /// Captures h.264 video streams from Axis cameras. Warning: The Axis ActiveX controls need to be installed for this class to work! <br/>
    /// It is recommended to use the AxisHelper.exe installer to install the control, since the AxisMediaParser component that is required is not contained in the axis control installer.
    /// </summary>
    public partial class AxisH264CameraCapture : CameraCapture
    {
        /// <summary>
        /// The thread that is responsible for reading the frames.
        /// </summary>
        private Thread captureThread;


        /// <summary>
        /// The axis object that receives the frames.
        /// </summary>
        private AxisMediaParserLib.AxisMediaParser axisParser;

        /// <summary>
        /// The axis object that decodes the frames.
        /// </summary>
        private AxisMediaViewerLib.AxisMediaViewer axisViewer;



        /// <summary>
        /// The width of the target capturing area in pixels.
        /// </summary>
        private int width;

        /// <summary>
        /// The height of the target capturing area in pixels.
        /// </summary>
        private int height;

        public AxisH264CameraCaptureSettings Settings { get; set; }

        /// <summary>
        /// Creates a new AxisH264CameraCapture
        /// </summary>
        /// <param name="dispatcher">The object for synchronization, typically a MainWindow</param>
        /// <param name="settings">The capture settings.</param>
        public AxisH264CameraCapture(ISynchronizeInvoke dispatcher, AxisH264CameraCaptureSettings settings)
            : base(dispatcher, settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Gets all settings as a string for display.
        /// </summary>
        /// <returns>A string containing all relevant settings, e.g. the host name.</returns>
        public override string ToString()
        {
            return "Axis H.264, " + Settings.ToString();
        }

        /// <summary>
        /// Starts the capturing of the video device.
        /// </summary>
        public override void Start()
        {
            // Calling Start while running restarts the capture, so only one capture thread exists
            // at a time.
            if (IsRunning)
            {
                Stop();
            }

            // Connecting is reported before the thread starts; the thread itself reports later
            // states.
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs
            {
                ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting
            });

            captureThread = new Thread(OnCaptureThread);
            // A background thread does not keep the process alive when the application exits.
            captureThread.IsBackground = true;
            captureThread.Priority = ThreadPriority.Lowest;
            captureThread.Name = "Axis H.264 capture thread";
            captureThread.Start();
        }

        /// <summary>
        /// Stops the capture.
        /// </summary>
        public override void Stop()
        {
            if(!IsRunning)
            {
                return;
            }

            // Abort then Join waits until the thread has actually ended before the state is
            // cleared.
            captureThread.Abort();
            captureThread.Join();
            // Clearing the field is what makes IsRunning false, so Start can run again afterwards.
            captureThread = null;

            OnConnectionStateChanged(new ConnectionStateChangedEventArgs
            {
                ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Disconnected
            });
        }
        
        /// <summary>
        /// Gets whether the capture is active.
        /// </summary>
        public override bool IsRunning
        {
            get
            {
                // Running means only that a capture thread exists, not that the camera is
                // connected.
                return captureThread != null;
            }
        }   

        /// <summary>
        /// A new frame arrived.
        /// </summary>
        private void axisViewer_OnDecodedImage(UInt64 startTime, short colorSpace, object sampleArray)
        {
            UpdateFramerate();

            Bitmap bitmap = null;
            BitmapSource source = null;

            // The sample array carries a header followed by bottom-up 24-bit pixel rows, as the
            // offsets below read it.
            byte[] b = (byte[])sampleArray;
            // The array is pinned so the address stays valid until the handle is freed at the end
            // of this method.
            GCHandle handle = GCHandle.Alloc(b, GCHandleType.Pinned);
            try
            {
            IntPtr samplePointer = handle.AddrOfPinnedObject();

            if (Settings.GenerateBitmap)
            {
                BitmapData data = new BitmapData();
                // Width and height are read from the header at offsets 4 and 8.
                data.Height = Marshal.ReadInt32(samplePointer, 8);
                data.Width = Marshal.ReadInt32(samplePointer, 4);
                // A negative stride makes the Bitmap walk rows upwards, turning the bottom-up rows
                // the right way up.
                data.Stride = -1 * (data.Width * 3); // stride needs to be negated to properly construct bitmap
                // Scan0 points at the first byte of the last row in the buffer. For example, with
                // a 10000-byte array and width 100, stride is -300 and Scan0 is the start plus
                // 9700.
                data.Scan0 = (IntPtr)(samplePointer + b.Length + data.Stride); // Scan0 can be retrieved by calculating the position of the last scanline and adding the negated stride value
                data.PixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb; // can be hardcoded as Axis Media Parser only supports 3-channel RGB colorspace
                // The wrapping Bitmap reads the pinned sample memory; a clone copies the pixels so
                // the result outlives the array.
                using (Bitmap wrapped = new Bitmap(data.Width, data.Height, data.Stride, data.PixelFormat, data.Scan0))
                {
                    bitmap = wrapped.Clone(new Rectangle(0, 0, data.Width, data.Height), data.PixelFormat);
                }
            }

            if (Settings.GenerateBitmapSource)
            {
                // Invoke blocks until the delegate has run, so source is set before the event
                // below is raised.
                dispatcher.Invoke(
                new Action(
            delegate
            {
                // Uses the width and height fields, not the header values read above.
                int stride = this.width * 3;    // extrapolate width since bitmap buffers get cut at multiples of 4
                IntPtr scan0 = (IntPtr)(samplePointer + 40);
                // Rows start after a 40-byte header, and the buffer length passed excludes that
                // header.
                source = BitmapSource.Create(this.width, this.height, 96, 96, PixelFormats.Bgr24, null, scan0, b.Length - 40, stride);  // pass the whole bitmap byte array minus the 40 first bytes of the header
                // The rows are stored bottom-up, so a -1 vertical scale shows the image the right
                // way up.
                source = new TransformedBitmap(source, new ScaleTransform(1, -1));    // apply vertical flipping
            }), null);
            }

            OnFrameCaptured(new FrameCapturedEventArgs()
            {
                BitmapSource = source,
                Bitmap = bitmap,
                Framerate = this.Framerate
            });
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// An error ocurred.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        private void axis_OnError(int errorCode)
        {
            AxisMediaParserLib.AMP_ERROR error = (AxisMediaParserLib.AMP_ERROR)errorCode;

            // Only network loss and end of stream stop the parser; other error codes are ignored
            // here.
            if (error == AxisMediaParserLib.AMP_ERROR.AMP_E_NET_PROBLEMS || error == AxisMediaParserLib.AMP_ERROR.AMP_E_NO_MORE_STREAM)
            {
                try
                {
                    axisParser.Stop();
                }
                catch (Exception)
                {
                    // stop method may throw exceptions since it may no longer be active, ignore and begin reconnect procedure
                }
            }
        }

        /// <summary>
        /// A new video sample has arrived.
        /// </summary>
        /// <param name="cookieID">The cooke ID.</param>
        /// <param name="sampleType">The sample type.</param>
        /// <param name="sampleFlags">The sample flags.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="stopTime">The stop time.</param>
        /// <param name="sampleArray">The sample array.</param>
        private void axis_OnVideoSample(int cookieID, int sampleType, int sampleFlags, UInt64 startTime, UInt64 stopTime, object sampleArray)
		{
            // A failure to decode one sample is swallowed, so that frame is dropped and capture
            // goes on.
            try
            {
                // pass frame to viewer object so the frame gets decoded
                axisViewer.RenderVideoSample(sampleFlags, startTime, stopTime, sampleArray);
            }
            catch (Exception)
            {
                // workaround for random COMExceptions that occasionally occur on connectiongs with high packet loss rate    
            }
        }      
    }
}

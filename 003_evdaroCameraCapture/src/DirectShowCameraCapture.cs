/*
 * Captures frames from a local video input device through a DirectShow graph that links the
 * device's first output pin to a sample grabber limited to RGB32 video, and runs it on a
 * background thread that rebuilds the graph after failures. Start spawns the thread, and DoCapture
 * builds the graph with setupGraph and reports connection states. It then polls for property-page
 * requests raised from other threads, and endGraph releases the COM objects whenever that loop
 * exits. Each frame reaches BufferCB on the graph's streaming thread. BufferCB copies the pixels
 * into a shared memory section behind a WPF InteropBitmap that is created and redrawn through the
 * dispatcher, optionally builds a System.Drawing bitmap, then raises the frame event. Width and
 * Height come from the connected media type and size both images, so they must match the frames
 * the grabber delivers.
 */
using DirectShowLib;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace evdaro.CameraCapture
{
    // http://stackoverflow.com/questions/6368061/directshow-net-begin-to-end-visualization-so-camera-can-be-used-by-other-progra
    // http://msdn.microsoft.com/en-us/library/windows/desktop/dd407296(v=vs.85).aspx
    // http://msdn.microsoft.com/en-us/library/windows/desktop/dd390984(v=vs.85).aspx
    // http://msdn.microsoft.com/en-us/library/windows/desktop/dd375471(v=vs.85).aspx
    // http://msdn.microsoft.com/en-us/library/windows/desktop/dd375476(v=vs.85).aspx

    public class DirectShowCameraCapture : CameraCapture, ISampleGrabberCB
    {
        DirectShowCameraCaptureSettings settings;
        /// <summary>
        /// Hides the base Settings with the DirectShow-specific type; the constructor passes the
        /// same object to the base constructor as well.
        /// </summary>
        public new DirectShowCameraCaptureSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Owner window for the pin property page opened from the capture thread; the filter
        /// property page is opened with a zero owner instead.
        /// </summary>
        public IntPtr windowHandle = IntPtr.Zero;

        /// <summary>
        /// Set from any thread by the Request methods and consumed by the capture loop, which opens
        /// the page on its own thread within about 100 ms and clears the flag.
        /// </summary>
        bool showPropertyPage = false;
        bool showPinPropertyPage = false;

        System.Threading.Thread captureThread;
        IGraphBuilder graphBuilder;
        IBaseFilter filter;
        ISampleGrabber sampleGrabber;
        IMediaControl mediaControl;
        IPin outPin;

        /// <summary>
        /// Frame size and bits per pixel of the format agreed with the grabber; Width and Height
        /// size the shared section and the System.Drawing bitmap built for every frame.
        /// </summary>
        public int Width;
        public int Height;
        public int BitCount;

        public DirectShowCameraCapture(System.ComponentModel.ISynchronizeInvoke dispatcher, DirectShowCameraCaptureSettings settings, IntPtr windowHandle)
            :base(dispatcher, settings)
        {
            this.windowHandle = windowHandle;
            Settings = settings;
        }

        public override string ToString()
        {
            return "DirectShowCameraCapture: " + Settings.ToString();
        }

        /// <summary>
        /// Raw byte copy that moves each sample into the shared section and into the locked bitmap
        /// bits.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);
        /// <summary>
        /// Called with a file handle of -1, so the section is backed by the paging file rather than
        /// a file on disk; see createSharedMemory.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "CreateFileMapping", SetLastError = true)]
        private static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes, uint flprotect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);
        [DllImport("Kernel32.dll", EntryPoint = "MapViewOfFile", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

        /// <summary>
        /// Only raises a flag; if no graph is running yet, the flag stays set and the page opens
        /// once the next setup succeeds.
        /// </summary>
        public void RequestShowPropertyPage()
        {
            showPropertyPage = true;
        }

        public void RequestShowPinPropertyPage()
        {
            showPinPropertyPage = true;
        }

        /// <summary>
        /// Uses the WPF window's Win32 handle as the owner of the property frame.
        /// </summary>
        void ShowPropertyPage(System.Windows.Window w)
        {
            ShowPropertyPage(new System.Windows.Interop.WindowInteropHelper(w).Handle);
        }
        /// <summary>
        /// Shows the capture filter's own pages, as opposed to the output pin's format pages below.
        /// </summary>
        private void ShowPropertyPage(IntPtr handle)
        {
            PropertyPage.Show(filter, handle);
        }

        void ShowPinPropertyPage(System.Windows.Window w)
        {
            ShowPinPropertyPage(new System.Windows.Interop.WindowInteropHelper(w).Handle);
        }

        /// <summary>
        /// Shows the output pin's pages, where the capture format can be changed; DoCapture stops
        /// the graph before this and reads the connected format again afterwards.
        /// </summary>
        void ShowPinPropertyPage(IntPtr windowHandle)
        {
            PropertyPage.Show(outPin, windowHandle);
        }

        /// <summary>
        /// Stops any previous thread first, so a second Start restarts capture; Connecting is
        /// reported here and again by DoCapture on every attempt.
        /// </summary>
        public override void Start()
        {
            if (IsRunning) Stop();
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting });

            captureThread = new System.Threading.Thread(DoCapture);
            captureThread.IsBackground = true;
            captureThread.Name = "DirectShowCameraCapture";
            captureThread.Start();
        }

        /// <summary>
        /// The abort makes DoCapture's finally run endGraph, and the join waits at most one second
        /// before Disconnected is reported.
        /// </summary>
        public override void Stop()
        {
            if (!IsRunning) return;
            captureThread.Abort();
            captureThread.Join(TimeSpan.FromSeconds(1));
            captureThread = null;
            
            OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState =  ConnectionStateChangedEventArgs.ConnectionStates.Disconnected });
        }

        /// <summary>
        /// Counts as running while a capture thread exists, including while it waits to connect or
        /// to retry.
        /// </summary>
        public override bool IsRunning => captureThread != null;

        /// <summary>
        /// Each pass waits 2 s, builds the graph and stays in the polling loop until something
        /// throws. A failure other than an abort is reported as Disconnected with its exception,
        /// the graph is torn down, and the next attempt follows. On an abort the finally still
        /// runs, and the exception is rethrown after its catch, so the thread ends.
        /// </summary>
        private void DoCapture()
        {
            while (true)
            {
                var connectingEventArgs = new ConnectionStateChangedEventArgs();
                connectingEventArgs.ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connecting;
                OnConnectionStateChanged(connectingEventArgs);

                System.Threading.Thread.Sleep(2000);

                try
                {
                    setupGraph();

                    var connectedEventArgs = new ConnectionStateChangedEventArgs();
                    connectedEventArgs.ConnectionState = ConnectionStateChangedEventArgs.ConnectionStates.Connected;
                    OnConnectionStateChanged(connectedEventArgs);

                    while (true)
                    {
                        // Frames arrive through callbacks on DirectShow's thread; this loop only
                        // serves property-page requests.
                        System.Threading.Thread.Sleep(100);

                        if (showPropertyPage)
                        {
                            ShowPropertyPage(System.IntPtr.Zero);
                            // The property frame blocks this thread until it is closed, while the
                            // graph keeps running, unlike for the pin page below.
                            showPropertyPage = false;
                        }
                        if (showPinPropertyPage)
                        {
                            // Cleared before the page opens, and the graph is stopped so the pin's
                            // format can change while no samples flow.
                            showPinPropertyPage = false;
                            mediaControl.StopWhenReady();

                            ShowPinPropertyPage(windowHandle);

                            // A new frame size on the page sizes the bitmaps and, made anew on the
                            // next frame, the shared section.
                            AMMediaType media = new AMMediaType();
                            // 0 is S_OK; if the query fails, the old Width and Height stay in use.
                            if (sampleGrabber.GetConnectedMediaType(media) == 0)
                            {
                                VideoInfoHeader vih = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
                                if (vih.BmiHeader.Width != Width || vih.BmiHeader.Height != Height)
                                {
                                    Width = vih.BmiHeader.Width;
                                    Height = vih.BmiHeader.Height;
                                    fileMappingIntPtr = IntPtr.Zero;
                                }
                            }

                            mediaControl.Run(); // Restarts the camera
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception e)
                {
                    // The finally then releases the graph, so the next pass starts from a new one.
                    OnConnectionStateChanged(new ConnectionStateChangedEventArgs() { ConnectionState =  ConnectionStateChangedEventArgs.ConnectionStates.Disconnected, Exception = e });
                }
                finally
                {
                    endGraph();
                }
                // Together with the 2 s wait at the top, attempts are about 7 s apart.
                System.Threading.Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Copes with a partly built graph left by a setupGraph that threw midway. mediaControl is
        /// obtained by casting graphBuilder, so it is set to null rather than released separately.
        /// </summary>
        private void endGraph()
        {
            if (mediaControl != null)
            {
                var hr = mediaControl.Stop();
            }

            if (sampleGrabber != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(sampleGrabber);
                sampleGrabber = null;
            }
            if (filter != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(filter);
                filter = null;
            }
            if (graphBuilder != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(graphBuilder);
            }
            graphBuilder = null;
            mediaControl = null;
        }

        /// <summary>
        /// Each step depends on the one before: the device filter is added, then a sample grabber
        /// restricted to RGB32 video. The device's first output pin is connected to the grabber's
        /// first input, the agreed format is read, this object is registered for callbacks, and the
        /// graph runs. Fields are set as soon as each object exists, so endGraph can release
        /// whatever was created before a failure.
        /// </summary>
        void setupGraph()
        {
            IGraphBuilder _graphBuilder = (IGraphBuilder)new FilterGraph();
            graphBuilder = _graphBuilder;

            try
            {
                // The device is looked up by its configured name; any failure in the lookup or in
                // adding the filter becomes the readable not-found message.
                filter = FindDirectShowFilterByIncompleteName(Settings.Device);
                graphBuilder.AddFilter(filter, Settings.Device);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to find the DirectShow device: " + Settings.Device + ". Please use the device manager to check the device is installed.");
            }

            sampleGrabber = (ISampleGrabber)new SampleGrabber();
            graphBuilder.AddFilter(sampleGrabber as IBaseFilter, "Sample Grabber");

            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            // RGB32 gives 4 bytes per pixel, matching the Bgr32 section and the Format32bppRgb
            // bitmap built per frame.
            media.subType = MediaSubType.RGB32;
            sampleGrabber.SetMediaType(media);

            outPin = GetPin(filter, PinDirection.Output, 0);
            int hr = graphBuilder.Connect(outPin, GetPin(sampleGrabber as IBaseFilter, PinDirection.Input, 0));
            // Any non-negative HRESULT counts as success here.
            if (hr >= 0)
            {
                hr = sampleGrabber.GetConnectedMediaType(media);
                if (hr == 0)
                {
                    VideoInfoHeader vih = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
                    // A graph of another frame size gets a new shared section on its first frame.
                    if (vih.BmiHeader.Width != Width || vih.BmiHeader.Height != Height) fileMappingIntPtr = IntPtr.Zero;
                    this.Width = vih.BmiHeader.Width;
                    this.Height = vih.BmiHeader.Height;
                    this.BitCount = vih.BmiHeader.BitCount;
                }
            }
            else
            {
                throw new Exception("Unable to find a supported video source at " + Settings.Device + ". Please use the device manager to check the device is installed.");
            }

            // With no internal buffering and no one-shot mode, every sample goes straight to the
            // callback; mode 1 selects BufferCB, where 0 would select SampleCB.
            sampleGrabber.SetBufferSamples(false);
            sampleGrabber.SetOneShot(false);
            sampleGrabber.SetCallback(this, 1);

            mediaControl = graphBuilder as IMediaControl;

            mediaControl.Run();
        }

        private FilterState CamState
        {
            get
            {
                FilterState state = 0;
                try
                {
                    mediaControl.GetState(100, out state);
                }
                catch { }
                return state;
            }
        }

        /// <summary>
        /// Enumerates pins one at a time and returns the num-th pin, counting from 0, whose
        /// direction matches; for example, num 0 gives the first output pin. Pins that are skipped
        /// are released, and null is returned if enumeration fails or runs out first.
        /// </summary>
        private IPin GetPin(IBaseFilter filter, PinDirection dir, int num)
        {
            IEnumPins pinEnum = null;
            IPin[] pins = new IPin[1];
            int r = filter.EnumPins(out pinEnum);
            if (r != 0) return null;
            while (true)
            {
                var fetchedPins = System.IntPtr.Zero;
                r = pinEnum.Next(1, pins, fetchedPins);
                if (r != 0) return null;
                PinDirection dir2;
                pins[0].QueryDirection(out dir2);
                if (dir2 == dir)
                {
                    if (num == 0)
                    {
                        // found
                        return pins[0];
                    }
                    num--;
                }
                Marshal.ReleaseComObject(pins[0]);
                pins[0] = null;
            }
        }

        /// <summary>
        /// Compares each video input device's friendly name for exact equality with the given
        /// value. If none matches, device is null and the next line throws, which setupGraph turns
        /// into its not-found message. Binding the moniker creates the capture filter.
        /// </summary>
        private IBaseFilter FindDirectShowFilterByIncompleteName(string devicePath)
        {
            var device = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).FirstOrDefault(d => d.Name == devicePath);

            object source;
            var iid = typeof(IBaseFilter).GUID;
            device.Mon.BindToObject(null, null, ref iid, out source);

            return (IBaseFilter)source;
        }

        /// <summary>
        /// Latest frame as a System.Drawing bitmap, replaced every frame, and null while
        /// GenerateBitmap is off.
        /// </summary>
        private System.Drawing.Bitmap mBitmap;
        private System.Drawing.Bitmap bitmap
        {
            get { return mBitmap; }
            set { mBitmap = value; }
        }

        // The WPF images are held as object, so the class loads without WPF (Mono).
        private object mBitmapSource;
        private System.Windows.Media.Imaging.BitmapSource bitmapSource
        {
            get { return (System.Windows.Media.Imaging.BitmapSource)mBitmapSource; }
            set { mBitmapSource = value; }
        }

        /// <summary>
        /// Called by the sample grabber on its streaming thread for every sample, so both images
        /// are filled from buffer before it returns; 0 is S_OK.
        /// </summary>
        public int BufferCB(double sampleTime, System.IntPtr buffer, int bufferLength)
        {
            generateBitmapSource(buffer, bufferLength);
            generateBitmap(buffer, bufferLength);

            UpdateFramerate();
            OnFrameCaptured(new FrameCapturedEventArgs() { Bitmap = bitmap, BitmapSource = bitmapSource });

            return 0;
        }

        

        void generateBitmap(System.IntPtr buffer, int bufferLength)
        {
            // Can't reuse the bitmap.. why?
            // One possibility is the scheduling I use, every frame - will run on the GUI thread,
            // and the previous frame might not be finished painting due to the lower priority
            // http://www.codeguru.com/forum/showthread.php?t=493889

            if (!Settings.GenerateBitmap)
            {
                bitmap = null;
                return;
            }

            // Format32bppRgb matches RGB32, so a row is Width * 4 bytes and the sample copies
            // straight into Scan0.
            bitmap = new System.Drawing.Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Imaging.BitmapData bmData = bitmap.LockBits(
                new System.Drawing.Rectangle(0, 0, Width, Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            CopyMemory(bmData.Scan0, buffer, bufferLength);

            bitmap.UnlockBits(bmData);

            // DirectShow RGB frames are stored bottom-up, so without FlipY the image is turned
            // upright; Rotate180 followed by FlipX amounts to a vertical flip.
            if (!Settings.FlipY)
            {
                bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
            }
        }
        
        /// <summary>
        /// Runs on the streaming thread, but creates and redraws the WPF bitmap through the
        /// dispatcher. Invoke waits for each call, so the section exists before the copy and the
        /// redraw finishes before the next frame.
        /// </summary>
        void generateBitmapSource(IntPtr buffer, int bufferLength)
        {
            // Drawing from memory section is from here:
            // http://www.l3harrisgeospatial.com/Support/Self-Help-Tools/Help-Articles/Help-Articles-Detail/ArtMID/10220/ArticleID/15888/How-to-share-RAW-bitmaps-between-processes-through-Shared-Memory
            if (fileMappingIntPtr == IntPtr.Zero)
            {
                dispatcher.Invoke((Action)createSharedMemory, null);
            }

            // Writes into the section backing the InteropBitmap, which is sized for the current
            // Width and Height.
            CopyMemory(fileMappingIntPtr, buffer, bufferLength); // Update memory section image

            dispatcher.Invoke((Action)drawSharedMemory, null);
        }

        /// <summary>
        /// Required by ISampleGrabberCB; callback mode 1 in setupGraph sends samples to BufferCB
        /// instead.
        /// </summary>
        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            return 0;
        }

        // SHARED MEMORY
        IntPtr fileMappingIntPtr = IntPtr.Zero;
        /// <summary>
        /// InteropBitmap over the current section, stored as object and replaced each time
        /// createSharedMemory runs.
        /// </summary>
        object newBitmap;

        /// <summary>
        /// The size is Width * Height * 32 / 8 bytes; for example, 640x480 gives 1,228,800. The
        /// view is mapped for the per-frame copies, and the same section handle is given to WPF
        /// with a stride of Width * 4 bytes to build the InteropBitmap.
        /// </summary>
        void createSharedMemory()
        {
            int memorySectionSize = (Width * Height * System.Windows.Media.PixelFormats.Bgr32.BitsPerPixel) / 8;
            uint PAGE_READWRITE = 0x4;
            IntPtr hMapFile = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, PAGE_READWRITE, 0U, (uint)memorySectionSize, null);
            fileMappingIntPtr = MapViewOfFile(hMapFile, 0x000F001F, 0, 0, (uint)memorySectionSize);

            newBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromMemorySection(hMapFile, Width, Height, System.Windows.Media.PixelFormats.Bgr32, (Width * System.Windows.Media.PixelFormats.Bgr32.BitsPerPixel) / 8, 0) as InteropBitmap;
        }

        /// <summary>
        /// Invalidate makes WPF read the section again. The flip is applied as a ScaleTransform(1,
        /// -1) view rather than by moving pixels, following the same FlipY rule as generateBitmap.
        /// </summary>
        void drawSharedMemory()
        {
            InteropBitmap bitmap = (InteropBitmap)newBitmap;
            bitmap.Invalidate();
            if (!Settings.FlipY)
            {
                bitmapSource = new TransformedBitmap(bitmap, new System.Windows.Media.ScaleTransform(1, -1));
            }
            else
            {
                bitmapSource = bitmap;
            }
        }
    }
}

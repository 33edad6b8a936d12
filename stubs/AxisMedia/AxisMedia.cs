// Stand-in for the AXIS Media Parser and AXIS Media Viewer ActiveX components behind the interop
// declarations of evdaroCameraCapture (AxisMediaParserLib, AxisMediaViewerLib), written from what
// AxisH264CameraCapture calls. No Axis camera streams here: Connect reaches no source and returns
// false, so the capture reports the camera disconnected and retries. The event interfaces are
// the ones the interop's delegates are declared for; a viewer hands each sample it renders to
// OnDecodedImage as it is.
using System;

namespace AxisMediaParserLib
{
    public interface _IAxisMediaParserEvents_Event
    {
        event IAxisMediaParserEvents_OnVideoSampleEventHandler OnVideoSample;
        event IAxisMediaParserEvents_OnErrorEventHandler OnError;
    }

    public partial class AxisMediaParserClass : AxisMediaParser, _IAxisMediaParserEvents_Event
    {
        private IAxisMediaParserEvents_OnVideoSampleEventHandler videoSample;
        private IAxisMediaParserEvents_OnErrorEventHandler error;
        private bool connected;

        event IAxisMediaParserEvents_OnVideoSampleEventHandler _IAxisMediaParserEvents_Event.OnVideoSample { add { videoSample += value; } remove { videoSample -= value; } }
        event IAxisMediaParserEvents_OnErrorEventHandler _IAxisMediaParserEvents_Event.OnError { add { error += value; } remove { error -= value; } }

        void _IAxisMediaParserEvents.OnVideoSample(int CookieID, int SampleType, int SampleFlags, ulong StartTime, ulong StopTime, object SampleArray)
        {
            videoSample?.Invoke(CookieID, SampleType, SampleFlags, StartTime, StopTime, SampleArray);
        }

        void _IAxisMediaParserEvents.OnError(int ErrorCode)
        {
            error?.Invoke(ErrorCode);
        }

        /// <summary>No camera streams to this machine: the connection is never made.</summary>
        public bool Connect(object Url)
        {
            connected = false;
            return connected;
        }

        public void Disconnect() { connected = false; }

        public void Start()
        {
            if (!connected)
                throw new System.Runtime.InteropServices.COMException("Not connected", (int)AMP_ERROR.AMP_E_NOT_CONNECTED);
        }

        public void Stop() { }
        public void Pause() { }
        public void TakeConfigChanged() { }
        public void SetBufferSize(int iMilliSec) { }
        public void SetConnectTimeOut(ulong TimeInMilliseconds) { }
        public void SetSendTimeOut(ulong TimeInMilliseconds) { }
        public void SetRecvTimeOut(ulong TimeInMilliseconds) { }
        public void SetProbingTime(int iMilliSec) { }

        public void AddCallback(object In, out object CookieID)
        {
            CookieID = In;
        }

        public void RemoveCallback(object In) { }

        public bool LicenseError() { return false; }
    }
}

namespace AxisMediaViewerLib
{
    public interface _IAxisMediaViewerEvents_Event
    {
        event IAxisMediaViewerEvents_OnDecodedImageEventHandler OnDecodedImage;
    }

    public partial class AxisMediaViewerClass : AxisMediaViewer, _IAxisMediaViewerEvents_Event
    {
        private IAxisMediaViewerEvents_OnDecodedImageEventHandler decodedImage;
        private int width, height, streamCount, streamIndex;

        event IAxisMediaViewerEvents_OnDecodedImageEventHandler _IAxisMediaViewerEvents_Event.OnDecodedImage { add { decodedImage += value; } remove { decodedImage -= value; } }

        void _IAxisMediaViewerEvents.OnDecodedImage(ulong StartTime, short ColorSpace, object SampleArray)
        {
            decodedImage?.Invoke(StartTime, ColorSpace, SampleArray);
        }

        public int get_DecodedWidth() { return width; }
        public void put_DecodedWidth(int pRetVal) { width = pRetVal; }
        public int get_DecodedHeight() { return height; }
        public void put_DecodedHeight(int pRetVal) { height = pRetVal; }
        public void SaveCurrentFrame(string FileName) { throw new NotSupportedException(); }
        public void SaveCurrentFrameToMemBitmap() { throw new NotSupportedException(); }
        public void SaveCurrentFrameToMemBuffer() { throw new NotSupportedException(); }

        public void RenderVideoSample(int SampleFlags, ulong StartTime, ulong StopTime, object SampleArray)
        {
            ((_IAxisMediaViewerEvents)this).OnDecodedImage(StartTime, 0, SampleArray);
        }

        public void PasteBMPFile(string FileName) { throw new NotSupportedException(); }
        public int get_MediaStreamCount() { return streamCount; }
        public void put_MediaStreamCount(int pRetVal) { streamCount = pRetVal; }
        public int get_MediaStreamIndex() { return streamIndex; }
        public void put_MediaStreamIndex(int pRetVal) { streamIndex = pRetVal; }
    }
}

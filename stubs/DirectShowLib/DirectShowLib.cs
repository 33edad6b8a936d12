// Stand-in for DirectShowLib (the managed DirectShow interfaces), written from what
// evdaroCameraCapture calls. No video capture device is attached here: DsDevice lists none, so a
// DirectShow camera reports that its device is missing and retries. The filter graph and sample
// grabber keep what they are given; a graph without devices has nothing to connect or run.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public enum PinDirection { Input, Output }

    public enum FilterState { Stopped, Paused, Running }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB32 = new Guid("e436eb7e-524f-11ce-9f53-0020af0ba770");
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public BitmapInfoHeader BmiHeader;
    }

    public struct FilterInfo
    {
        public string achName;
    }

    public struct DsCAUUID
    {
        public int cElems;
        public IntPtr pElems;
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
        }
    }

    public interface IMediaSample { }

    public interface IPin
    {
        int QueryDirection(out PinDirection pPinDir);
    }

    public interface IEnumPins
    {
        int Next(int cPins, IPin[] ppPins, IntPtr pcFetched);
    }

    public interface IBaseFilter
    {
        int EnumPins(out IEnumPins ppEnum);
        int QueryFilterInfo(out FilterInfo pInfo);
    }

    public interface ISpecifyPropertyPages
    {
        int GetPages(out DsCAUUID pPages);
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int Connect(IPin ppinOut, IPin ppinIn);
    }

    public interface IMediaControl
    {
        int Run();
        int Stop();
        int StopWhenReady();
        int GetState(int msTimeout, out FilterState pfs);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface ISampleGrabber
    {
        int SetOneShot(bool OneShot);
        int SetMediaType(AMMediaType pmt);
        int GetConnectedMediaType(AMMediaType pmt);
        int SetBufferSamples(bool BufferThem);
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    /// <summary>
    /// A graph of the filters added to it. Pins of two filters connect only when a device
    /// supplies them; with no device here, Connect fails with VFW_E_CANNOT_CONNECT.
    /// </summary>
    public class FilterGraph : IGraphBuilder, IMediaControl
    {
        private const int VFW_E_CANNOT_CONNECT = unchecked((int)0x80040217);
        private readonly Dictionary<string, IBaseFilter> filters = new Dictionary<string, IBaseFilter>();
        private FilterState state = FilterState.Stopped;

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            if (pFilter == null) return unchecked((int)0x80004003); // E_POINTER
            filters[pName] = pFilter;
            return 0;
        }

        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            return VFW_E_CANNOT_CONNECT;
        }

        public int Run() { state = FilterState.Running; return 0; }
        public int Stop() { state = FilterState.Stopped; return 0; }
        public int StopWhenReady() { return Stop(); }

        public int GetState(int msTimeout, out FilterState pfs)
        {
            pfs = state;
            return 0;
        }
    }

    /// <summary>
    /// Keeps the requested media type and callback; it hands on only what a connected source
    /// delivers.
    /// </summary>
    public class SampleGrabber : ISampleGrabber, IBaseFilter
    {
        private AMMediaType mediaType;
        private ISampleGrabberCB callback;
        private const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);

        public int SetOneShot(bool OneShot) { return 0; }
        public int SetMediaType(AMMediaType pmt) { mediaType = pmt; return 0; }
        public int GetConnectedMediaType(AMMediaType pmt) { return VFW_E_NOT_CONNECTED; }
        public int SetBufferSamples(bool BufferThem) { return 0; }
        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback) { callback = pCallback; return 0; }

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = null;
            return VFW_E_NOT_CONNECTED;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = "Sample Grabber" };
            return 0;
        }
    }

    public class DsDevice
    {
        public string Name { get; private set; }
        public string DevicePath { get; private set; }
        public IMoniker Mon { get; private set; }

        /// <summary>
        /// The devices of a category. No capture device is attached on this machine.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            return new DsDevice[0];
        }
    }
}

/*
 * Declares the COM interop surface of a media parser component, so managed code can create it,
 * call its methods through IDispatch and receive its events. AxisH264CameraCapture keeps an
 * AxisMediaParser and hands each OnVideoSample it raises on unchanged to the viewer for decoding.
 * It casts each OnError code to AMP_ERROR, and on network problems or end of stream it stops the
 * parser. The interfaces carry only signatures, so the component itself supplies all behaviour.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security;

namespace AxisMediaParserLib
{   
    /// <summary>
    /// Error codes reported by the Axis media parser.
    /// </summary>
    public enum AMP_ERROR : int
    {
        /// <summary>
        /// Code compares these members with an int code by exact value after a cast, so each number
        /// must equal what the component reports. A code not listed here still casts without error
        /// and matches no member, which axis_OnError then ignores.
        /// </summary>
        AMP_E_ALREADY_CONNECTED = -2147220992,
        AMP_E_DX9_CLASS = -2147220991,
        /// <summary>
        /// This member and AMP_E_NO_MORE_STREAM are the only two codes axis_OnError acts on. For
        /// them it calls Stop on the parser and swallows any exception from that call.
        /// </summary>
        AMP_E_NET_PROBLEMS = -2147220990,
        AMP_E_NO_MORE_STREAM = -2147220989,
        AMP_E_NO_VIDEO_STREAM_STARTED = -2147220988,
        AMP_E_NO_CONFIG_CHANGED = -2147220987,
        AMP_E_NOT_CONNECTED = -2147220986,
        AMP_E_ACCESSDENIED = -2147220985,
        AMP_E_SERVICE_UNAVAILABLE = -2147220984,
        AMP_E_INVALID_SAFEARRAY = -2147220983,
        AMP_E_NOT_STARTED = -2147220976,
        AMP_E_ALREADY_STARTED = -2147220975,
        AMP_E_NO_VIDEO = -2147220974,
        AMP_E_NO_AUDIO = -2147220973,
        AMP_E_INVALID_PROPERTY = -2147220972,
        AMP_E_CONNECT_SOURCE = -2147220971,
        AMP_E_RTP_SF_OLD_VERSION = -2147220736,
        AMP_E_RTP_SF_NOT_INSTALLED = -2147220735,
        AMP_E_MJPEG_SF_NOT_INSTALLED = -2147220734,
        AMP_E_MJPEG_SF_OLD_VERSION = -2147220733,
        AMP_E_FAIL_ADD_CALLBACK = -2147220480,
        AMP_E_BUILD_DIRECTSHOW_GRAPH = -2147220479,
        AMP_E_CONTENT_TYPE = -2147220478,
        AMP_E_OPERATION_CANCELLED = -2147220477,
        AMP_E_FAIL = -2147220224,
        AMP_E_RECONNECT_REQUIRED = -2147219456,
        AMP_E_END_OF_STREAM = -2147219455
    }

    /// <summary>
    /// Has the same shape as the OnError members below and as axis_OnError(int) in the capture
    /// class, which receives the raw code.
    /// </summary>
    public delegate void IAxisMediaParserEvents_OnErrorEventHandler([In] int ErrorCode);

    /// <summary>
    /// Mirrors OnVideoSample, where UnmanagedType.Struct marshals SampleArray as a VARIANT that
    /// arrives as a plain object. The capture handler forwards SampleFlags, StartTime, StopTime and
    /// SampleArray to the viewer and drops CookieID and SampleType.
    /// </summary>
    public delegate void IAxisMediaParserEvents_OnVideoSampleEventHandler([In] int CookieID, 
                                                                         [In] int SampleType, 
                                                                         [In] int SampleFlags, 
                                                                         [In] ulong StartTime, 
                                                                         [In] ulong StopTime, 
                                                                         [In, MarshalAs(UnmanagedType.Struct)] object SampleArray);

	//------------------------------------------------------------------------------
    //           Interface: _IAxisMediaParserEvents
    //------------------------------------------------------------------------------
    
    [TypeLibType((short) (TypeLibTypeFlags.FDispatchable))]
    [Guid("951BE58F-1EF5-4ECF-9556-4A350EADE8A8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IAxisMediaParserEvents
    {
        /// <summary>
        /// Events arrive through IDispatch by id, so 0x7D0 and 0x7D2 must be the component's own
        /// ids. The sibling interface IAxisMediaParserEvents repeats the same ids.
        /// </summary>
        [DispId(0x7D0)]
        void OnVideoSample([In] int CookieID, 
                           [In] int SampleType, 
                           [In] int SampleFlags, 
                           [In] ulong StartTime, 
                           [In] ulong StopTime, 
                           [In, MarshalAs(UnmanagedType.Struct)] object SampleArray);
        [DispId(0x7D2)]
        void OnError([In] int ErrorCode);
    }


    /// <summary>
    /// With ComImport and CoClass, C# lets code write new AxisMediaParser(), which creates
    /// AxisMediaParserClass and casts it to this interface. The Guid equals IAxisMediaParser's, so
    /// that cast asks the object for its method interface.
    /// </summary>
    [ComImport()]
    [CoClass(typeof(AxisMediaParserClass))]
    [Guid("083F47E3-8835-4423-890C-44DE11E4F1E9")]
    public interface AxisMediaParser : _IAxisMediaParserEvents, IAxisMediaParser
    {}

    /// <summary>
    /// Has the same members and ids as _IAxisMediaParserEvents under another Guid. The coclass
    /// lists only _IAxisMediaParserEvents in ComSourceInterfaces, so managed events are generated
    /// from that one.
    /// </summary>
    [TypeLibType((short) (TypeLibTypeFlags.FDispatchable))]
    [Guid("3E752E3F-5ED4-4F4A-B032-6187A8583923")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAxisMediaParserEvents
    {
        [DispId(0x7D0)]
        void OnVideoSample([In] int CookieID, 
                           [In] int SampleType, 
                           [In] int SampleFlags, 
                           [In] ulong StartTime, 
                           [In] ulong StopTime, 
                           [In, MarshalAs(UnmanagedType.Struct)] object SampleArray);
        [DispId(0x7D2)]
        void OnError([In] int ErrorCode);
    }

    [TypeLibType((short) (TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FAppObject))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(_IAxisMediaParserEvents))]
    [Guid("890F8B8F-7790-43BD-BFEA-13291639F33E")]
    public partial class AxisMediaParserClass { }

    //------------------------------------------------------------------------------
    //           Interface: IAxisMediaParser
    //------------------------------------------------------------------------------
    
    [TypeLibType((short) (TypeLibTypeFlags.FDispatchable))]
    [Guid("083F47E3-8835-4423-890C-44DE11E4F1E9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAxisMediaParser
    {
        /// <summary>
        /// DispIds must match the component's, because the calls go through IDispatch.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DispId(1)]
        bool Connect([In] object Url);
        [SuppressUnmanagedCodeSecurity, DispId(2)]
        void Disconnect();
        [SuppressUnmanagedCodeSecurity, DispId(3)]
        void Start();
        [SuppressUnmanagedCodeSecurity, DispId(4)]
        void Stop();
        [SuppressUnmanagedCodeSecurity, DispId(5)]
        void Pause();
        [SuppressUnmanagedCodeSecurity, DispId(6)]
        void TakeConfigChanged();
        [SuppressUnmanagedCodeSecurity, DispId(7)]
        void SetBufferSize([In] int iMilliSec);
        [SuppressUnmanagedCodeSecurity, DispId(8)]
        void SetConnectTimeOut([In] ulong TimeInMilliseconds);
        [SuppressUnmanagedCodeSecurity, DispId(9)]
        void SetSendTimeOut([In] ulong TimeInMilliseconds);
        [SuppressUnmanagedCodeSecurity, DispId(10)]
        void SetRecvTimeOut([In] ulong TimeInMilliseconds);
        [SuppressUnmanagedCodeSecurity, DispId(11)]
        void SetProbingTime([In] int iMilliSec);
        [SuppressUnmanagedCodeSecurity, DispId(12)]
        void AddCallback(
           [In, MarshalAs(UnmanagedType.IUnknown)]object In,
           [MarshalAs(UnmanagedType.IUnknown)]out object CookieID);
        [SuppressUnmanagedCodeSecurity, DispId(13)]
        void RemoveCallback(
            [In, MarshalAs(UnmanagedType.IUnknown)]object In);
        [DispId(14)]
        bool LicenseError();
    }


}

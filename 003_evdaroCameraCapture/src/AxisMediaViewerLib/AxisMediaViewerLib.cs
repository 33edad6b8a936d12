/*
 * Declares the COM interop surface of a decoder component that turns parser samples into images.
 * AxisH264CameraCapture passes each parser sample to RenderVideoSample, and the component reports
 * the decoded frame through OnDecodedImage. The capture handler pins that SampleArray as a byte
 * array and reads the width at byte offset 4 and the height at offset 8. Its BitmapSource path
 * skips a 40-byte header before the pixels.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security;
using System.Windows;
using System.Security.Permissions;

namespace AxisMediaViewerLib
{	
    /// <summary>
    /// Matches the OnDecodedImage members and axisViewer_OnDecodedImage(UInt64, short, object);
    /// Int16 and short are the same type.
    /// </summary>
    public delegate void IAxisMediaViewerEvents_OnDecodedImageEventHandler([In] ulong StartTime,
                                                                          [In] Int16 ColorSpace,
                                                                          [In, MarshalAs(UnmanagedType.Struct)] object SampleArray);

	//------------------------------------------------------------------------------
    //           Interface: _IAxisMediaViewerEvents
    //------------------------------------------------------------------------------
    
    [TypeLibType((short) (TypeLibTypeFlags.FDispatchable))]
    [Guid("01A2A597-F0B3-4519-A79D-E82C7302F74D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IAxisMediaViewerEvents
    {
        [DispId(1)]
        void OnDecodedImage([In] ulong StartTime,
                            [In] Int16 ColorSpace,
                            [In, MarshalAs(UnmanagedType.Struct)] object SampleArray);
    }


    /// <summary>
    /// As with the parser, CoClass lets new AxisMediaViewer() create AxisMediaViewerClass. The
    /// shared Guid points the cast at IAxisMediaViewerVideo.
    /// </summary>
    [ComImport()]
    [CoClass(typeof(AxisMediaViewerClass))]
    [Guid("4CD25BE5-E670-4046-BD4C-9F65FEDA3522")]
    public interface AxisMediaViewer : _IAxisMediaViewerEvents, IAxisMediaViewerVideo
    {}

    [TypeLibType((short) (TypeLibTypeFlags.FDispatchable))]
    [Guid("F6A698FA-9E65-4757-B01C-F17674D37707")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAxisMediaViewerEvents
    {
        [DispId(1)]
        void OnDecodedImage([In] ulong StartTime,
                            [In] Int16 ColorSpace,
                            [In, MarshalAs(UnmanagedType.Struct)] object SampleArray);
    }

    [ComVisible(false)]
    [TypeLibType((short) (TypeLibTypeFlags.FDispatchable))]
    [Guid("4CD25BE5-E670-4046-BD4C-9F65FEDA3522")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAxisMediaViewerVideo
    {
        /// <summary>
        /// Each get_/put_ pair shares one DispId because IDispatch addresses a property's getter
        /// and setter with the same id. The invoke flags tell the two apart.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DispId(3)]
        int get_DecodedWidth();
        [SuppressUnmanagedCodeSecurity, DispId(3)]
        void put_DecodedWidth([In] int pRetVal);
        [SuppressUnmanagedCodeSecurity, DispId(4)]
        int get_DecodedHeight();
        [SuppressUnmanagedCodeSecurity, DispId(4)]
        void put_DecodedHeight([In] int pRetVal);
        [SuppressUnmanagedCodeSecurity, DispId(5)]
        void SaveCurrentFrame([In, MarshalAs(UnmanagedType.BStr)]string FileName);
        [SuppressUnmanagedCodeSecurity, DispId(7)]
        void SaveCurrentFrameToMemBitmap();
        [SuppressUnmanagedCodeSecurity, DispId(8)]
        void SaveCurrentFrameToMemBuffer();
        /// <summary>
        /// The capture class forwards the parser's flags, times and sample array here and catches
        /// every exception this call throws, so a failed call skips only that sample.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DispId(10)]
        void RenderVideoSample([In] int SampleFlags, 
                               [In] ulong StartTime, 
                               [In] ulong StopTime, 
                               [In, MarshalAs(UnmanagedType.Struct)] object SampleArray);
        [SuppressUnmanagedCodeSecurity, DispId(11)]
        void PasteBMPFile([In, MarshalAs(UnmanagedType.BStr)]string FileName);
        [SuppressUnmanagedCodeSecurity, DispId(13)]
        int get_MediaStreamCount();
        [SuppressUnmanagedCodeSecurity, DispId(13)]
        void put_MediaStreamCount([In] int pRetVal);
        [SuppressUnmanagedCodeSecurity, DispId(14)]
        int get_MediaStreamIndex();
        [SuppressUnmanagedCodeSecurity, DispId(14)]
        void put_MediaStreamIndex([In] int pRetVal);
    }

    [TypeLibType((short) (TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FAppObject))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(_IAxisMediaViewerEvents))]
    [Guid("D8FA5298-A6CD-4D86-B4B7-6223A0659EBD")]
    public partial class AxisMediaViewerClass { }
}

/*
 * Opens the OLE property frame for a DirectShow filter or pin, using the page class IDs the object
 * reports through ISpecifyPropertyPages; any failing HRESULT is turned into an exception by
 * DsError.
 */
using DirectShowLib;
using System;
using System.Runtime.InteropServices;

namespace evdaro.CameraCapture
{
    public class PropertyPage
    {
        public static void Show(IBaseFilter filter, IntPtr handle)
        {
            ISpecifyPropertyPages pPropPages = filter as ISpecifyPropertyPages;
            FilterInfo filterInfo;
            // The filter's name becomes the frame caption.
            DsError.ThrowExceptionForHR(filter.QueryFilterInfo(out filterInfo));
            DsCAUUID caGUID;
            DsError.ThrowExceptionForHR(pPropPages.GetPages(out caGUID));
            object filterObject = filter;
            DsError.ThrowExceptionForHR(OleCreatePropertyFrame(handle, 0, 0, filterInfo.achName, 1, ref filterObject, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero));
        }

        public static void Show(IPin pin, IntPtr handle)
        {
            DsCAUUID caGUID;
            // The pin is cast directly, so a pin without property pages throws
            // InvalidCastException.
            DsError.ThrowExceptionForHR(((ISpecifyPropertyPages)pin).GetPages(out caGUID));
            object pinObject = pin;
            DsError.ThrowExceptionForHR(OleCreatePropertyFrame(handle, 0, 0, "", 1, ref pinObject, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero));
        }

        /// <summary>
        /// Returns the raw HRESULT, which the Show methods pass to DsError.ThrowExceptionForHR; the
        /// position and reserved arguments are passed as zero.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, SetLastError = false, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int OleCreatePropertyFrame(
    [In] IntPtr hwndOwner,
    [In] int x,
    [In] int y,
    [In] string lpszCaption,
    [In] int cObjects,
    [In, MarshalAs(UnmanagedType.Interface, ArraySubType = UnmanagedType.IUnknown)] ref object ppUnk,
    [In] int cPages,
    [In] IntPtr pPageClsID,
    [In] int lcid,
    [In] int dwReserved,
    [In] IntPtr pvReserved);
    }
}

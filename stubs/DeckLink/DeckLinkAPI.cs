// Stand-in for Blackmagic's DeckLink API (the DeckLinkAPI COM interop), written from what
// evdaroCameraCapture calls. No DeckLink card is installed here: the discovery reports no device.
// The video conversion does its work on frames it is given (8-bit YUV 4:2:2 or BGRA to BGRA).
using System;
using System.Runtime.InteropServices;

namespace DeckLinkAPI
{
    [Flags]
    public enum _BMDFrameFlags { bmdFrameFlagDefault = 0, bmdFrameFlagFlipVertical = 1, bmdFrameHasNoInputSource = unchecked((int)0x80000000) }

    public enum _BMDPixelFormat
    {
        bmdFormat8BitYUV = 0x32767579,   // '2vuy'
        bmdFormat10BitYUV = 0x76323130,  // 'v210'
        bmdFormat8BitBGRA = 0x42475241,  // 'BGRA'
        bmdFormat10BitRGB = 0x72323130,  // 'r210'
    }

    [Flags]
    public enum _BMDVideoInputFlags { bmdVideoInputFlagDefault = 0, bmdVideoInputEnableFormatDetection = 1 }

    public enum _BMDDisplayMode
    {
        bmdModeNTSC = 0x6e747363,
        bmdModePAL = 0x70616c20,
        bmdModeHD720p50 = 0x68703530,
        bmdModeHD720p5994 = 0x68703539,
        bmdModeHD1080i50 = 0x48693530,
        bmdModeHD1080i5994 = 0x48693539,
        bmdModeHD1080p25 = 0x48703235,
        bmdModeHD1080p2997 = 0x48703239,
        bmdModeHD1080p30 = 0x48703330,
        bmdModeHD1080p50 = 0x48703530,
        bmdModeHD1080p5994 = 0x48703539,
        bmdModeHD1080p6000 = 0x48703630,
    }

    [Flags]
    public enum _BMDDetectedVideoInputFormatFlags { bmdDetectedVideoInputYCbCr422 = 1, bmdDetectedVideoInputRGB444 = 2 }

    [Flags]
    public enum _BMDVideoInputFormatChangedEvents { bmdVideoInputDisplayModeChanged = 1, bmdVideoInputFieldDominanceChanged = 2, bmdVideoInputColorspaceChanged = 4 }

    public enum _BMDTimecodeFormat { bmdTimecodeRP188VITC1 = 0x72707631, bmdTimecodeVITC = 0x76697463 }

    public enum _BMDDeckLinkAttributeID { BMDDeckLinkSupportsInputFormatDetection = 0x696e6664 }

    public interface IDeckLinkVideoFrameAncillary { }

    public interface IDeckLinkTimecode { }

    public interface IDeckLinkAudioInputPacket { }

    public interface IDeckLinkVideoFrame
    {
        int GetWidth();
        int GetHeight();
        int GetRowBytes();
        void GetBytes(out IntPtr buffer);
        _BMDFrameFlags GetFlags();
        _BMDPixelFormat GetPixelFormat();
        void GetAncillaryData(out IDeckLinkVideoFrameAncillary ancillary);
        void GetTimecode(_BMDTimecodeFormat format, out IDeckLinkTimecode timecode);
    }

    public interface IDeckLinkVideoInputFrame : IDeckLinkVideoFrame { }

    public interface IDeckLinkDisplayMode
    {
        void GetName(out string name);
        _BMDDisplayMode GetDisplayMode();
    }

    public interface IDeckLinkDisplayModeIterator
    {
        void Next(out IDeckLinkDisplayMode deckLinkDisplayMode);
    }

    public interface IDeckLinkInputCallback
    {
        void VideoInputFormatChanged(_BMDVideoInputFormatChangedEvents notificationEvents, IDeckLinkDisplayMode newDisplayMode, _BMDDetectedVideoInputFormatFlags detectedSignalFlags);
        void VideoInputFrameArrived(IDeckLinkVideoInputFrame videoFrame, IDeckLinkAudioInputPacket audioPacket);
    }

    public interface IDeckLinkInput
    {
        void GetDisplayModeIterator(out IDeckLinkDisplayModeIterator iterator);
        void SetCallback(IDeckLinkInputCallback theCallback);
        void EnableVideoInput(_BMDDisplayMode displayMode, _BMDPixelFormat pixelFormat, _BMDVideoInputFlags flags);
        void StartStreams();
        void StopStreams();
    }

    public interface IDeckLinkProfileAttributes
    {
        void GetFlag(_BMDDeckLinkAttributeID cfgID, out int value);
    }

    public interface IDeckLink
    {
        void GetModelName(out string modelName);
        void GetDisplayName(out string displayName);
    }

    public interface IDeckLinkDeviceNotificationCallback
    {
        void DeckLinkDeviceArrived(IDeckLink deckLinkDevice);
        void DeckLinkDeviceRemoved(IDeckLink deckLinkDevice);
    }

    public interface CDeckLinkDiscovery
    {
        void InstallDeviceNotifications(IDeckLinkDeviceNotificationCallback deviceNotificationCallback);
        void UninstallDeviceNotifications();
    }

    /// <summary>The card discovery: no DeckLink card is installed, so no device arrives.</summary>
    public class CDeckLinkDiscoveryClass : CDeckLinkDiscovery
    {
        private IDeckLinkDeviceNotificationCallback callback;

        public void InstallDeviceNotifications(IDeckLinkDeviceNotificationCallback deviceNotificationCallback)
        {
            callback = deviceNotificationCallback;
        }

        public void UninstallDeviceNotifications()
        {
            callback = null;
        }
    }

    public interface IDeckLinkVideoConversion
    {
        void ConvertFrame(IDeckLinkVideoFrame srcFrame, IDeckLinkVideoFrame dstFrame);
    }

    /// <summary>
    /// Converts 8-bit YUV 4:2:2 (Cb Y0 Cr Y1, BT.709) or BGRA frames into a BGRA frame of the
    /// same size.
    /// </summary>
    public class CDeckLinkVideoConversionClass : IDeckLinkVideoConversion
    {
        public void ConvertFrame(IDeckLinkVideoFrame srcFrame, IDeckLinkVideoFrame dstFrame)
        {
            int width = srcFrame.GetWidth(), height = srcFrame.GetHeight();
            srcFrame.GetBytes(out IntPtr src);
            dstFrame.GetBytes(out IntPtr dst);
            var srcRow = new byte[srcFrame.GetRowBytes()];
            var dstRow = new byte[dstFrame.GetRowBytes()];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(src + y * srcRow.Length, srcRow, 0, srcRow.Length);
                if (srcFrame.GetPixelFormat() == _BMDPixelFormat.bmdFormat8BitBGRA)
                    Array.Copy(srcRow, dstRow, Math.Min(srcRow.Length, dstRow.Length));
                else if (srcFrame.GetPixelFormat() == _BMDPixelFormat.bmdFormat8BitYUV)
                    for (int x = 0; x < width; x++)
                    {
                        int pair = x / 2 * 4;
                        Yuv(srcRow[pair + 1 + (x % 2) * 2], srcRow[pair], srcRow[pair + 2], dstRow, x * 4);
                    }
                else
                    throw new NotSupportedException("Conversion from " + srcFrame.GetPixelFormat());
                Marshal.Copy(dstRow, 0, dst + y * dstRow.Length, dstRow.Length);
            }
        }

        private static void Yuv(byte y, byte cb, byte cr, byte[] bgra, int at)
        {
            double l = 1.164 * (y - 16), u = cb - 128, v = cr - 128;
            bgra[at] = Clamp(l + 2.112 * u);
            bgra[at + 1] = Clamp(l - 0.213 * u - 0.533 * v);
            bgra[at + 2] = Clamp(l + 1.793 * v);
            bgra[at + 3] = 255;
        }

        private static byte Clamp(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}

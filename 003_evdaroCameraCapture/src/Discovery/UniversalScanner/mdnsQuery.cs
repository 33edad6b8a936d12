using System.Net;
using System.Runtime.InteropServices;

namespace evdaro.CameraCapture.Discovery.UniversalScanner
{
    /// <summary>
    /// Interface a scanner uses to report devices it finds and to format protocol names.
    /// </summary>
    public interface ScannerViewer
    {
        void deviceFound(string protocol, int version, IPAddress deviceIP, string deviceType, string serial);
        event scan scanEvent;
        void formatProtocol(string protocol, int color);
    }

    // https://datatracker.ietf.org/doc/html/rfc6762
    // Multicast DNS / Bonjour

    public struct mDNSAnswer
    {
        public mDNSType Type;
        public mDNSAnswerData data;
    }

    /// <summary>
    /// All fields except typeSRV share offset 0, so only the field that matches mDNSAnswer.Type may be read.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct mDNSAnswerData
    {
        [FieldOffset(0)] public IPAddress typeA;        // TYPE_A 
        [FieldOffset(0)] public string typePTR;         // TYPE_PTR resource 
        [FieldOffset(0)] public string[] typeTXT;       // TYPE_TXT resource
        [FieldOffset(0)] public IPAddress typeAAAA;     // TYPE_AAAA (IPv6) 
        [FieldOffset(8)] public mDNSAnswerDataSRV typeSRV; // TYPE_SRV 
    }

    public struct mDNSAnswerDataSRV
    {
        public ushort priority;
        public ushort weight;
        public ushort port;
        public string domain;
    }

    /// <summary>
    /// Values are the DNS record type numbers used on the wire, so they must not be renumbered.
    /// </summary>
    public enum mDNSType : ushort
    {
        TYPE_A = 1,
        TYPE_PTR = 12,
        TYPE_TXT = 16,
        TYPE_AAAA = 28,
        TYPE_SRV = 33,
        TYPE_ANY = 255
    }
}

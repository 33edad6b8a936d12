// Stand-in for the NDI SDK's .NET wrapper (NewTek.NDIlib and NewTek.NDI), written from what
// evdaroCameraCapture calls. No NDI runtime and no NDI source is on this machine: a finder finds
// no source, and a receiver connects to nothing, so every capture call waits its timeout and
// reports that no frame came.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace NewTek
{
    public static class NDIlib
    {
        public enum frame_type_e { frame_type_none = 0, frame_type_video = 1, frame_type_audio = 2, frame_type_metadata = 3, frame_type_error = 4, frame_type_status_change = 100 }

        public enum recv_color_format_e { recv_color_format_e_BGRX_BGRA = 0, recv_color_format_e_UYVY_BGRA = 1, recv_color_format_e_RGBX_RGBA = 2, recv_color_format_e_UYVY_RGBA = 3 }

        public enum recv_bandwidth_e { recv_bandwidth_metadata_only = -10, recv_bandwidth_audio_only = 10, recv_bandwidth_lowest = 0, recv_bandwidth_highest = 100 }

        [StructLayout(LayoutKind.Sequential)]
        public struct source_t
        {
            public IntPtr p_ndi_name;
            public IntPtr p_url_address;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct recv_create_v3_t
        {
            public source_t source_to_connect_to;
            public recv_color_format_e color_format;
            public recv_bandwidth_e bandwidth;
            [MarshalAs(UnmanagedType.U1)] public bool allow_video_fields;
            public IntPtr p_ndi_recv_name;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct video_frame_v2_t
        {
            public int xres;
            public int yres;
            public float picture_aspect_ratio;
            public IntPtr p_data;
            public int line_stride_in_bytes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct audio_frame_v2_t
        {
            public int sample_rate;
            public int no_channels;
            public int no_samples;
            public IntPtr p_data;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct metadata_frame_t
        {
            public int length;
            public IntPtr p_data;
        }

        private static readonly HashSet<IntPtr> receivers = new HashSet<IntPtr>();
        private static int nextReceiver;

        /// <summary>A receiver for the source; it gets nothing, as no source answers here.</summary>
        public static IntPtr recv_create_v3(ref recv_create_v3_t create)
        {
            lock (receivers)
            {
                var receiver = new IntPtr(++nextReceiver);
                receivers.Add(receiver);
                return receiver;
            }
        }

        public static void recv_destroy(IntPtr receiver)
        {
            lock (receivers)
                receivers.Remove(receiver);
        }

        public static frame_type_e recv_capture_v2(IntPtr receiver, ref video_frame_v2_t video, ref audio_frame_v2_t audio, ref metadata_frame_t metadata, uint timeoutMs)
        {
            lock (receivers)
                if (!receivers.Contains(receiver))
                    return frame_type_e.frame_type_error;
            Thread.Sleep((int)timeoutMs);
            return frame_type_e.frame_type_none;
        }

        public static void recv_free_video_v2(IntPtr receiver, ref video_frame_v2_t video) { }

        public static void recv_free_audio_v2(IntPtr receiver, ref audio_frame_v2_t audio) { }

        public static void recv_free_metadata(IntPtr receiver, ref metadata_frame_t metadata) { }
    }
}

namespace NewTek
{
    /// <summary>Finds the NDI sources on the network: none answers here.</summary>
    public class Finder : IDisposable
    {
        public ObservableCollection<NDI.Source> Sources { get; } = new ObservableCollection<NDI.Source>();

        public Finder(bool showLocalSources = false, string[] groups = null, string[] extraIps = null)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace NewTek.NDI
{
    public static class UTF
    {
        /// <summary>The text as zero-terminated UTF-8 in unmanaged memory (freed with FreeHGlobal).</summary>
        public static IntPtr StringToUtf8(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            var memory = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, memory, bytes.Length);
            Marshal.WriteByte(memory, bytes.Length, 0);
            return memory;
        }
    }

    /// <summary>An NDI source name, "COMPUTER (SOURCE)".</summary>
    public class Source
    {
        public string Name { get; }
        public string ComputerName { get; }
        public string SourceName { get; }

        public Source(string name)
        {
            Name = name ?? "";
            int open = Name.IndexOf(" (", StringComparison.Ordinal);
            if (open >= 0 && Name.EndsWith(")"))
            {
                ComputerName = Name.Substring(0, open);
                SourceName = Name.Substring(open + 2, Name.Length - open - 3);
            }
            else
            {
                ComputerName = Name;
                SourceName = "";
            }
        }
    }
}

// Stand-in for Unosquare.FFME, the FFmpeg-based video player for WPF: only the place of the
// FFmpeg binaries is kept; the layouts' videos play in WPF's own MediaElement.
namespace Unosquare.FFME
{
    public static class Library
    {
        public static string FFmpegDirectory { get; set; }
    }
}

/*
 * Copies a VisioForge capture device and its formats into plain objects that carry display text,
 * pixel counts and an ordering that prefers MJPEG.
 */
using System.Text.Json.Serialization;
using VisioForge.Core.Types.X.Sources;

namespace evdaro.CameraCapture;

public class WebcamCaptureDevice
{
    public string InternalName { get; set; }
    public string DisplayName { get; set; }
    public List<WebcamCaptureFormat> Formats { get; }

    public WebcamCaptureDevice(VideoCaptureDeviceInfo d)
    {
        InternalName = d.Name;
        // A null device name becomes an empty display name, while InternalName stays null.
        DisplayName = d.Name ?? "";

        // MJPEG formats are preferred, and all formats are used only when the device offers no
        // MJPEG ones.
        Formats = d.VideoFormats
            .Where(a => a.Format == "MJPEG")
            .Select(a => new WebcamCaptureFormat(a))
            .ToList();

        if (!Formats.Any())
        {
            Formats = d.VideoFormats
                .Select(a => new WebcamCaptureFormat(a))
                .ToList();
        }

        // WebcamCaptureDeviceViewModel repeats the same filtering and ordering on these formats.
        Formats = Formats
            .OrderBy(a => a.Format)
            .ThenByDescending(a => a.Pixels)
            .ToList();
    }
}

public class WebcamCaptureFormat
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Format { get; set; }
    public int Pixels { get; set; }

    public WebcamCaptureFormat(VideoCaptureDeviceFormatInfo d)
    {
        Name = d.Name;
        // Shows the highest entry of the frame rate list, or just the name if the list is empty.
        DisplayName = d.FrameRateList.Any()
            ? $"{d.Name} ({(int)d.FrameRateList.Max(r => r.Value)} FPS)"
            : d.Name;
        Format = d.Format;
        // The pixel count orders formats by resolution, so 1280x720 gives 921600.
        Pixels = d.Width * d.Height;
    }
}

/*
 * Wraps WebcamCaptureSettings for binding and exposes the devices from
 * VisioForgeCameraCaptureBase.Devices along with their formats. The view models do not store
 * selections themselves. Device and format getters look up the names saved in the shared settings,
 * and the setters write names back.
 */
namespace evdaro.CameraCapture.Webcam;

public class WebcamCaptureSettingsViewModel
{
    public WebcamCaptureSettings Settings { get; set; }

    public List<WebcamCaptureDeviceViewModel> Devices { get; set; }

    public WebcamCaptureDeviceViewModel SelectedDevice
    {
        // Returns null when no listed device has the saved name, and Settings must be assigned
        // before this is read.
        get => Devices.FirstOrDefault(d => d.InternalName == Settings.Device);
        set => Settings.Device = value?.InternalName;
    }

    public WebcamCaptureSettingsViewModel()
    {
        Devices = VisioForgeCameraCaptureBase.Devices.Select(d => new WebcamCaptureDeviceViewModel(this, d)).ToList();
    }
}

public class WebcamCaptureDeviceViewModel
{
    /// <summary>
    /// Back-reference to the owner, so every device reads and writes the single Format name held in
    /// the shared settings.
    /// </summary>
    public WebcamCaptureSettingsViewModel _viewModel;
    public string InternalName { get; set; }
    public string DisplayName { get; set; }
    public List<WebcamCaptureFormatViewModel> Formats { get; }
    public WebcamCaptureFormatViewModel SelectedFormat
    {
        get => Formats.FirstOrDefault(a => a.Name == _viewModel.Settings.Format);
        set => _viewModel.Settings.Format = value?.Name;
    }

    public WebcamCaptureDeviceViewModel(WebcamCaptureSettingsViewModel viewModel, WebcamCaptureDevice device)
    {
        _viewModel = viewModel;
        InternalName = device.InternalName;
        DisplayName = device.DisplayName;

        // Keeps only MJPEG formats when any exist and otherwise keeps all of them. It then sorts
        // by format name with the largest resolution first, so 1920x1080 (2073600 pixels) comes
        // before 640x480 (307200).
        Formats = device.Formats.Where(a => a.Format == "MJPEG").Select(a => new WebcamCaptureFormatViewModel(a)).ToList();

        if (!Formats.Any())
        {
            Formats = device.Formats.Select(a => new WebcamCaptureFormatViewModel(a)).ToList();
        }

        Formats = Formats.OrderBy(a => a.Format).ThenByDescending(a => a.Pixels).ToList();
    }
}

public class WebcamCaptureFormatViewModel
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Format { get; set; }
    public int Pixels { get; set; }
        
    public WebcamCaptureFormatViewModel(WebcamCaptureFormat c)
    {
        Name = c.Name;
        DisplayName = c.DisplayName;
        Format = c.Format;
        Pixels = c.Pixels;
    }
}

/*
 * Holds the ONVIF connection details that OnvifCamera reads. Only StreamUrl raises a change
 * notification, and only when the new value differs from the old one.
 */
using evdaro.Wpf;

namespace evdaro.CameraCapture.Onvif;

[Serializable]
public class OnvifCameraSettings : NotifyPropertyChanged,ICameraCaptureSettings
{
    private string _streamUrl;
    public string StreamUrl
    {
        get => _streamUrl;
        set
        {
            if (value == _streamUrl) return;
            _streamUrl = value;
            OnPropertyChanged();
        }
    }

    public string Password { get; set; }
    public string Username { get; set; }
    public OnvifEncodingTypes EncodingType { get; set; }
}

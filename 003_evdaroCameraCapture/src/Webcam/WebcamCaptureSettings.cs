/*
 * Stores the names of the webcam device and format the user chose. Setting Device raises
 * PropertyChanged every time, even when the value is unchanged, while Format raises nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace evdaro.CameraCapture.Webcam;

[Serializable]
public class WebcamCaptureSettings : ICameraCaptureSettings, INotifyPropertyChanged
{
    private string _device;
    public string Device
    {
        get => _device;
        set
        {
            _device = value;
            OnPropertyChanged();
        }
    }

    public string Format { get; set; }

    /// <summary>
    /// Keeps event subscribers out of binary serialization of the settings.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

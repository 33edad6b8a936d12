/*
 * Holds the chosen NDI source as a computer name and a source name, raising a change for each, and
 * offers a combined Name that the capture passes to the NDI receiver when it connects.
 */
using System.Text.Json.Serialization;
using evdaro.CameraCapture;
using evdaro.Wpf;

namespace evdaro.CameraCapture.Ndi;

[System.Serializable]
public class NdiCaptureSettings : NotifyPropertyChanged, ICameraCaptureSettings
{
    private string _computerName = "";

    public string ComputerName
    {
        get => _computerName;
        set
        {
            _computerName = value;
            OnPropertyChanged("ComputerName");
        }
    }

    private string _sourceName = "";

    public string SourceName
    {
        get => _sourceName;
        set
        {
            _sourceName = value;
            OnPropertyChanged("SourceName");
        }
    }

    /// <summary>
    /// Name is derived, so JSON skips it and stores only the two parts; assigning it lets
    /// NewTek.NDI.Source split a full NDI name back into them.
    /// </summary>
    [JsonIgnore]
    public string Name
    {
        get => ComputerName + " (" + SourceName + ")";
        set
        {
            var source = new NewTek.NDI.Source(value);
            ComputerName = source.ComputerName;
            SourceName = source.SourceName;
        }
    }
}

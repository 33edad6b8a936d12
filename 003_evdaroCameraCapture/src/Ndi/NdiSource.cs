/*
 * Describes one discovered NDI source by computer and source name; Name joins them as "computer
 * (source)" and assigning it splits them again, while ToString shows "source @ computer".
 */
namespace evdaro.CameraCapture.Ndi;

[System.Serializable]
public class NdiSource
{
    public string ComputerName { get; set; }
    public string SourceName { get; set; }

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

    public override string ToString()
    {
        return SourceName + " @ " + ComputerName;
    }
}

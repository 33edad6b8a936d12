/*
 * Connects the NDI settings to the shared list of discovered sources, finding and storing the
 * selection through the settings' computer and source names.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace evdaro.CameraCapture.Ndi;

public class NdiCaptureSettingsViewModel
{
    public NdiCaptureSettings Settings { get; set; }

    public NdiSource SelectedSource {
        get
        {
            // Each read searches again, ignoring case on both names, and yields null when no
            // discovered source matches the stored names.
            return NdiCapture.Sources.FirstOrDefault(s => s.ComputerName.Equals(Settings.ComputerName, StringComparison.CurrentCultureIgnoreCase) && s.SourceName.Equals(Settings.SourceName, StringComparison.CurrentCultureIgnoreCase));
        }
        set
        {
            // A null selection is ignored, so the stored names are kept.
            if (value == null)
                return;

            Settings.ComputerName = value?.ComputerName ?? "";
            Settings.SourceName = value?.SourceName ?? "";
        }
    }

    public ObservableCollection<NdiSource> AvailableSources { get; } = NdiCapture.Sources;
}

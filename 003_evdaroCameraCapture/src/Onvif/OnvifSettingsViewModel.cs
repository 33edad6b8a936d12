/*
 * Drives ONVIF camera setup in two steps: discovery fills AvailableSources with camera addresses,
 * then connecting to the chosen address with the settings' username and password lists the
 * camera's profiles and the video URL of each. Choosing a profile writes its URL into the
 * settings' StreamUrl. The profile-to-URL map is filled only by RefreshProfilesAsync, so profiles
 * have to be loaded before one is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using evdaro.Wpf;
using VisioForge.Core.ONVIFX;
using VisioForge.Core.VideoCapture;

namespace evdaro.CameraCapture.Onvif;

public class OnvifSettingsViewModel : NotifyPropertyChanged
{
    List<Uri> _availableSources;
    private ONVIFDeviceX? _onvifSourceInformation = null;
    private List<ONVIFProfileX> _availableProfiles;

    /// <summary>
    /// Keyed by profile object; a later refresh overwrites entries with equal keys, and this class
    /// never removes any.
    /// </summary>
    private Dictionary<ONVIFProfileX, string> _profileUrls = [];
    private ONVIFProfileX _selectedProfile;
    private OnvifCameraSettings? _settings;
    private string? _selectedSource;

    public OnvifCameraSettings? Settings
    {
        get => _settings;
        set => _settings = value;
    }

    public List<Uri> AvailableSources
    {
        get => _availableSources;
        set
        {
            // Equals on lists compares references, so only a different list instance raises the
            // change.
            if (Equals(value, _availableSources)) return;
            _availableSources = value;
            OnPropertyChanged("AvailableSources");
        }
    }
    
    public string? SelectedSource
    {
        get => _selectedSource;
        set => _selectedSource = value;
    }

    public async Task RefreshSourcesAsync()
    {
        using var core = new VideoCaptureCore(true);
        // Discovery waits one second for replies, using a capture core made just for this call and
        // disposed when it returns.
        var sources = await core.IP_Camera_ONVIF_ListSourcesAsync(TimeSpan.FromSeconds(1));
        AvailableSources = sources.ToList();
    }

    public List<ONVIFProfileX> AvailableProfiles
    {
        get => _availableProfiles;
        set
        {
            if (Equals(value, _availableProfiles)) return;
            _availableProfiles = value;
            OnPropertyChanged("AvailableProfiles");
        }
    }
    
    public async Task RefreshProfilesAsync()
    {
        using var onvifDevice = new ONVIFDeviceX();
        // SelectedSource must hold the device address and Settings the credentials; when the
        // connect fails a message is shown and the earlier profiles stay.
        if (await onvifDevice.ConnectAsync(SelectedSource, Settings.Username, Settings.Password))
        {
            OnvifSourceInformation = onvifDevice;
            var profiles = await onvifDevice.GetProfilesAsync();
            
            // Profiles and URLs are paired by position: the first profile gets the URL for index
            // 0, the second the URL for index 1, and so on.
            var index = 0;
            foreach (var profile in profiles)
            {
                var url = await onvifDevice.GetVideoURLAsync(index++);
                _profileUrls[profile] = url;
            }

            AvailableProfiles = profiles.ToList();
        }
        else
        {
            System.Windows.MessageBox.Show("Unable to connect. Please make sure that username and password are correct and ONVIF users are setup correctly in the camera.");
        }
        
    }

    public ONVIFProfileX SelectedProfile
    {
        get => _selectedProfile;
        set
        {
            if (Equals(value, _selectedProfile)) return;
            _selectedProfile = value;
            OnPropertyChanged("SelectedProfile");
            // The URL is read from the map filled by RefreshProfilesAsync; the change notification
            // goes out before the settings are updated.
            Settings.StreamUrl = _profileUrls[value];
        }
    }

    public ONVIFDeviceX? OnvifSourceInformation
    {
        get => _onvifSourceInformation;
        set
        {
            if (Equals(value, _onvifSourceInformation)) return;
            _onvifSourceInformation = value;
            OnPropertyChanged("OnvifSourceInformation");
        }
    }
}

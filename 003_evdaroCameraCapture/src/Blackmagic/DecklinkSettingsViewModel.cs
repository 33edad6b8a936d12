/*
 * Exposes DecklinkCaptureSettings to the settings control as a selected device and display mode,
 * storing both as integers in the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.CameraCapture.Blackmagic;

public class DecklinkSettingsViewModel
{
    public DecklinkCaptureSettings Settings
    {
        get => this._settings;
        set => this._settings = value;
    }

    private DecklinkCaptureSettings _settings;

    public DecklinkDevice? SelectedDevice
    {
        get
        {
            if (Settings.DeviceIndex < 0)
                return null;

            return AvailableDevices.Skip(Settings.DeviceIndex).FirstOrDefault();
        }
        set
        {
            // A device not in the list stores -1, which the getter reads back as no selection.
            Settings.DeviceIndex = AvailableDevices.Contains(value) ? AvailableDevices.IndexOf(value) : -1;
        }
    }

    public List<DecklinkDevice> AvailableDevices
    {
        get
        {
            try
            {
                // Returns the discovery's live list; if Instance is null, the resulting exception
                // yields an empty list.
                return DecklinkDeviceDiscovery.Instance.Devices;
            }
            catch (Exception e)
            {

                return new();
            }
        }
    }

    public DecklinkDisplayMode? SelectedDisplayMode
    {
        get
        {
            if (Settings.DisplayMode < 0)
                return null;

            return AvailableDisplayModes.FirstOrDefault(a => (int)a.DisplayMode == Settings.DisplayMode);
        }
        // Stores the mode's enum value as an integer, or 0 when cleared.
        set { Settings.DisplayMode = (int)(value?.DisplayMode ?? 0); }
    }

    /// <summary>
    /// Every enum mode, captured once per view model.
    /// </summary>
    private readonly List<DecklinkDisplayMode> _displayModes = DecklinkDeviceDiscovery.DisplayModes;

    public List<DecklinkDisplayMode> AvailableDisplayModes
    {
        get { return _displayModes; }
    }
}

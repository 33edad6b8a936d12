/*
 * Keeps one shared list of DeckLink devices in step with hardware notifications. Start installs
 * this object as the notification callback. Each arrival wraps the card in a DecklinkDevice,
 * appends it and raises DeviceAdded on the WPF dispatcher; each removal drops the matching wrapper
 * and raises DeviceRemoved. The event arguments carry the same list object that Devices returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DeckLinkAPI;

namespace evdaro.CameraCapture.Blackmagic;

public class DecklinkDeviceDiscovery : IDeckLinkDeviceNotificationCallback
{
    public List<DecklinkDevice> Devices
    {
        get => _deckLinkDevices;
        set => _deckLinkDevices = value;
    }
    private List<DecklinkDevice> _deckLinkDevices = new();
    private CDeckLinkDiscovery _discovery;
    
    private DecklinkDeviceDiscovery()
    {
        _discovery = new CDeckLinkDiscoveryClass();
    }

    private static DecklinkDeviceDiscovery _instance = null;

    /// <summary>
    /// The instance is created lazily on first access, without locking; if construction throws,
    /// null is returned and the next access tries again.
    /// </summary>
    public static DecklinkDeviceDiscovery Instance
    {
        get
        {
            try
            {
                if (_instance == null)
                {
                    _instance = new DecklinkDeviceDiscovery();
                }

                return _instance;
            }
            catch (Exception ex)
            {

                return null;
            }
        }
    }
    
    private bool _isStarted;

    public bool IsStarted
    {
        get => _isStarted;
        set => _isStarted = value;
    }


    /// <summary>
    /// Built fresh on each call from every value of the _BMDDisplayMode enum, independent of any
    /// device.
    /// </summary>
    public static List<DecklinkDisplayMode> DisplayModes
    {
        get
        {
            var displayModes = new List<DecklinkDisplayMode>();

            foreach (_BMDDisplayMode mode in Enum.GetValues(typeof(_BMDDisplayMode)))
                displayModes.Add(new DecklinkDisplayMode(mode));

            return displayModes;
        }
    }

    public void Start()
    {
        // IsStarted is set once notifications are installed, so a repeated call does nothing.
        if (IsStarted)
            return;

        _discovery.InstallDeviceNotifications(this);
        IsStarted = true;
    }

    public void Stop()
    {
        if (!IsStarted)
            return;

        _discovery.UninstallDeviceNotifications();
        IsStarted = false;
    }

    public event EventHandler<DeviceChangedEventArgs>? DeviceAdded;

    public void DeckLinkDeviceArrived(IDeckLink deckLinkDevice)
    {
        // The index is the list count at arrival, so it equals the list position only while no
        // earlier device has been removed.
        var device = new DecklinkDevice(Devices.Count, deckLinkDevice);
        Devices.Add(device);

        // Invoke blocks the notifying thread until the handlers finish on the UI thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            DeviceAdded?.Invoke(this, new DeviceChangedEventArgs() { Device = device, Devices = Devices });
        });
    }

    public event EventHandler<DeviceChangedEventArgs>? DeviceRemoved;

    public void DeckLinkDeviceRemoved(IDeckLink deckLinkDevice)
    {
        // The match is by reference to the IDeckLink object passed on arrival; an unknown device
        // is ignored.
        var device = Devices.FirstOrDefault((a) => a._device == deckLinkDevice);

        if (device == null)
            return;
        
        Devices.Remove(device);
        Application.Current.Dispatcher.Invoke(() =>
        {
            DeviceRemoved?.Invoke(this, new DeviceChangedEventArgs() { Device = device, Devices = Devices });
        });
    }
}

public class DeviceChangedEventArgs : EventArgs
{
    private DecklinkDevice _device;

    public DecklinkDevice Device
    {
        get => _device;
        set => _device = value;
    }

    public List<DecklinkDevice> Devices
    {
        get => _devices;
        set => _devices = value;
    }

    private List<DecklinkDevice> _devices;
}

/*
 * Drives capture from one DeckLink device chosen by DecklinkCaptureSettings and feeds the
 * converted frames into the CameraCaptureBase pipeline. StartAsync first stops any running
 * capture, then picks the device at DeviceIndex from the shared discovery list and the mode whose
 * integer equals DisplayMode. It subscribes to FrameArrived and starts capture inside an
 * MTAAction. Each arriving frame is wrapped in a MemoryCameraFrame, passed to OnFrameReceived and
 * then released. The constructor also subscribes to device arrivals, so capture is attempted again
 * whenever a device appears while capture is not started.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using evdaro.CameraCapture;
using evdaro.Communication;
using ConnectionState = evdaro.Communication.enumConnectionState;

namespace evdaro.CameraCapture.Blackmagic;

public class DecklinkCapture : CameraCaptureBase
{
    public DecklinkCaptureSettings DecklinkSettings => Settings as DecklinkCaptureSettings;

    private DecklinkDevice? _device;

    public DecklinkCapture(DecklinkCaptureSettings settings)
    {
        Settings = settings;

        try
        {
            evdaro.CameraCapture.Blackmagic.DecklinkThreading.Initialize();
            DecklinkDeviceDiscovery.Instance.DeviceAdded += Instance_DeviceAdded;
        }
        catch (System.Exception)
        {
            
        }
    }

    private void Instance_DeviceAdded(object? sender, DeviceChangedEventArgs e)
    {
        // IsStarted keeps a running capture from being restarted when another device is plugged
        // in.
        if (IsStarted)
            return;
        
        StartAsync();
    }

    public override async Task StartAsync()
    {
        StopAsync();

        OnConnectionStateChanged(ConnectionState.Connecting);
        // Skip with a negative count skips nothing, so the default DeviceIndex of -1 selects the
        // first device.
        _device = DecklinkDeviceDiscovery.Instance.Devices.Skip(DecklinkSettings.DeviceIndex).FirstOrDefault();

        if (_device == null)
            return;

        var mode = _device.DisplayModes.FirstOrDefault(a => (int)a.DisplayMode == DecklinkSettings.DisplayMode);

        if (mode == null)
            return;

        _device.FrameArrived += Device_FrameArrived;

        new MTAAction(() =>
        {
            OnConnectionStateChanged(ConnectionState.Connected);
            _device.StartCapture(mode);
        });

        await base.StartAsync();
    }

    private void Device_FrameArrived(object? sender, FrameArrivedEventArgs e)
    {
        var width = ((DeckLinkAPI.IDeckLinkVideoFrame)e.Frame).GetWidth();
        var height = ((DeckLinkAPI.IDeckLinkVideoFrame)e.Frame).GetHeight();
        var rowBytes = ((DeckLinkAPI.IDeckLinkVideoFrame)e.Frame).GetRowBytes();

        // Buffer length in bytes; for example, 1080 rows of 7680 bytes give 8,294,400.
        var size = height * rowBytes;
        TotalReceivedFramesCounter++;

        ((DeckLinkAPI.IDeckLinkVideoFrame)e.Frame).GetBytes(out var ptr);

        var frame = new MemoryCameraFrame(size, ptr, width, height, rowBytes, 32)
        {
            FrameNumber = TotalReceivedFramesCounter
        };
        
        OnFrameReceived(frame);

        // The frame is released only after OnFrameReceived has returned with ptr.
        e.Frame.Release();
    }

    public override async Task StopAsync()
    {
        OnConnectionStateChanged(ConnectionState.Disconnected);

        if (IsStarted)
        {
            _device!.FrameArrived -= Device_FrameArrived;
            new MTAAction(() => _device!.StopCapture());
        }
        await base.StopAsync();
    }
}

/*
 * Wraps one DeckLink card: it reads the card's name, its display modes and whether it supports
 * format detection, and it acts as the input callback that receives the card's frames.
 * StartCapture registers this object as the callback, enables 8-bit YUV input and starts the
 * streams; StopCapture reverses those steps. Each callback frame that has an input signal is
 * counted toward a per-second rate, converted to BGRA32 and raised through FrameArrived. When
 * format detection reports a change, input is re-enabled in the new mode with a 10-bit pixel
 * format.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DeckLinkAPI;

namespace evdaro.CameraCapture.Blackmagic;

public class DecklinkDevice : IDeckLinkInputCallback
{
    public int DeviceIndex => _index;

    private readonly int _index;
    internal IDeckLink _device;
    private IDeckLinkInput? _deckLinkInput;
    readonly bool _supportsFormatDetection;
    private string _description;
    private bool _isCapturing;
    private int _currentFps = 0;
    private int _frameCount = 0;
    private bool _hasInputSignal = false;
    private DateTime _lastDateTime = DateTime.MinValue;

    public DecklinkDevice(int deviceIndex, IDeckLink deckLinkDevice)
    {
        _index = deviceIndex;
        _device = deckLinkDevice;

        _device.GetDisplayName(out var displayName);
        _device.GetModelName(out var modelName);
        DisplayName = displayName + " (" + modelName + ")";

        // A card that is not an input device fails this cast; the constructor then returns with no
        // display modes, SupportsCapture false and format detection off.
        try
        {
            _deckLinkInput = (IDeckLinkInput)deckLinkDevice;

            _deckLinkInput.GetDisplayModeIterator(
                out var iterator
            );

            // The iterator hands out modes until Next yields null.
            while (true)
            {
                iterator.Next(out var mode);

                if (mode == null) 
                    break;

                this.DisplayModes.Add(new DecklinkDisplayMode(mode));
            }
        }
        catch (InvalidCastException)
        {
            return;
        }

        ((IDeckLinkProfileAttributes)deckLinkDevice).GetFlag(_BMDDeckLinkAttributeID.BMDDeckLinkSupportsInputFormatDetection,
            out var flag);

        _supportsFormatDetection = flag != 0;
    }

    public bool SupportsFormatDetection => _supportsFormatDetection;

    public void StartCapture(
        DecklinkDisplayMode displayMode
    )
    {
        if (IsCapturing)
            return;

        HasInputSignal = false;

        var videoInputFlags = _BMDVideoInputFlags.bmdVideoInputFlagDefault;
        
        if (SupportsFormatDetection)
            videoInputFlags |= _BMDVideoInputFlags.bmdVideoInputEnableFormatDetection;
    
        // The callback is set before StartStreams so that frames from the very start reach this
        // object.
        _deckLinkInput.SetCallback(this);
        _deckLinkInput.EnableVideoInput(displayMode.DisplayMode,
            _BMDPixelFormat.bmdFormat8BitYUV,
            videoInputFlags
        );
        _deckLinkInput.StartStreams();

        this.IsCapturing = true;
    }

    public void StopCapture()
    {
        if (!IsCapturing)
            return;

        _deckLinkInput.StopStreams();
        _deckLinkInput.SetCallback(null);

        HasInputSignal = false;
        this.IsCapturing = false;
    }

    public List<DecklinkDisplayMode> DisplayModes { get; set; } = new();

    public bool SupportsCapture => _deckLinkInput != null;

    public string DisplayName
    {
        get => _description;
        set => _description = value;
    }

    public bool IsCapturing
    {
        get => _isCapturing;
        set => _isCapturing = value;
    }

    public int CurrentFps
    {
        get => _currentFps;
        private set => _currentFps = value;
    }

    public void VideoInputFormatChanged(_BMDVideoInputFormatChangedEvents notificationEvents,
        IDeckLinkDisplayMode newDisplayMode,
        _BMDDetectedVideoInputFormatFlags detectedSignalFlags
    )
    {
        if (IsCapturing == false)
            return;

        // The pixel format is 10-bit YUV unless the detected signal is RGB 4:4:4, in which case it
        // is 10-bit RGB.
        var pixelFormat = _BMDPixelFormat.bmdFormat10BitYUV;

        if (detectedSignalFlags.HasFlag(_BMDDetectedVideoInputFormatFlags.bmdDetectedVideoInputRGB444))
            pixelFormat = _BMDPixelFormat.bmdFormat10BitRGB;

        _deckLinkInput.StopStreams();

        _deckLinkInput.EnableVideoInput(newDisplayMode.GetDisplayMode(), pixelFormat,
            _BMDVideoInputFlags.bmdVideoInputEnableFormatDetection);

        _deckLinkInput.StartStreams();
    }

    public bool HasInputSignal
    {
        get => _hasInputSignal;
        set => _hasInputSignal = value;
    }

    public void VideoInputFrameArrived(IDeckLinkVideoInputFrame? videoFrame, IDeckLinkAudioInputPacket audioPacket)
    {
        if (videoFrame != null)
        {
            // A frame flagged as having no input source counts as no signal; such frames update
            // HasInputSignal but are not raised.
            var hasInputSignal = !videoFrame.GetFlags().HasFlag(_BMDFrameFlags.bmdFrameHasNoInputSource);

            if (hasInputSignal != HasInputSignal)
                HasInputSignal = hasInputSignal;

            if (hasInputSignal)
                OnFrameArrived(videoFrame, audioPacket);
        }

        // The frame is released after any FrameArrived handlers have returned.
        Marshal.ReleaseComObject(videoFrame);
    }

    public event EventHandler<FrameArrivedEventArgs>? FrameArrived;

    private void OnFrameArrived(
        IDeckLinkVideoInputFrame videoFrame,
        IDeckLinkAudioInputPacket audioPacket)
    {
        this._frameCount++;

        var now = DateTime.Now;

        // _lastDateTime starts at MinValue, so the first frame sets CurrentFps to 1; after that
        // the count is published once at least a second has passed, so 25 frames in a second give
        // 25.
        if (now.Subtract(_lastDateTime).TotalSeconds >= 1.0)
        {
            this.CurrentFps = this._frameCount;
            _lastDateTime = now;
            _frameCount = 0;
        }

        // The converter's result is cast to Bgra32VideoFrame, which is the type
        // FrameArrivedEventArgs takes.
        var bgra32Frame = (Bgra32VideoFrame)Bgra32FrameConverter.Instance.ConvertFrame(videoFrame);

        FrameArrived?.Invoke(this, new FrameArrivedEventArgs(bgra32Frame) { FramesPerSeconds = CurrentFps });
    }
}

/// <summary>
/// Carries a converted frame together with the device's last measured frame rate.
/// </summary>
public class FrameArrivedEventArgs : EventArgs
{
    private Bgra32VideoFrame _frame;
    private int _framesPerSeconds;

    public FrameArrivedEventArgs(Bgra32VideoFrame bgra32Frame)
    {
        Frame = bgra32Frame;
    }

    public Bgra32VideoFrame Frame
    {
        get => _frame;
        set => _frame = value;
    }

    public int FramesPerSeconds
    {
        get => _framesPerSeconds;
        internal set => _framesPerSeconds = value;
    }
}

/*
 * Serializable DeckLink device index and display mode value, both defaulting to -1.
 */
using System;

namespace evdaro.CameraCapture.Blackmagic;

[Serializable]
public class DecklinkCaptureSettings : ICameraCaptureSettings
{
    public int DeviceIndex
    {
        get;
        set;
    } = -1;

    public int DisplayMode
    {
        get;
        set;
    } = -1;
}
